/*
 * Presents one system-variable function, as a group of overloads, to an expression editor, edits
 * its parameters and shows a computed preview of its result. The constructor sorts the overloads
 * by parameter count and builds parameter view models from the longest one. It then picks a
 * default overload and resets the parameters to it. With live update on, the view model follows
 * the editor's selected call, loads that call's arguments and writes parameter edits back into the
 * expression text. With live update off, parameters are only edited locally. Preview runs go
 * through one background task, and each new run first cancels the one before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using ResourceHelper = Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
	[DebuggerDisplay("{Title}")]
	public class SystemVariableViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// Shared editor that every command reads from or writes into; its selection and parse tree
		/// change under this view model.
		/// </summary>
		private readonly SystemVariableExpressionEditor mEditor;
		private readonly ISystemVarCollectionProvider mSystemVarProvider;
		private readonly FormatInformations mFormatInformation;
		private readonly BackgroundTask<string> mPreviewTask;
		private bool mIsLiveUpdateEnabled;
		private string mPreview = string.Empty;

		#endregion

		#region ctors

		public SystemVariableViewModel(IEnumerable<SystemVar> variables,
			ISystemVarCollectionProvider systemVarProvider,
			FormatInformations formatInformation,
			SystemVariableExpressionEditor editor,
			IMessenger messenger)
			: base(messenger ?? throw new ArgumentNullException(nameof(messenger)))
		{
			if (variables == null)
			{
				throw new ArgumentNullException(nameof(variables));
			}

			mEditor = editor ?? throw new ArgumentNullException(nameof(editor));
			mSystemVarProvider = systemVarProvider ?? throw new ArgumentNullException(nameof(systemVarProvider));
			// A null argument is replaced by an instance with null culture and formatter; this
			// field is used only for the final string conversion of the preview value.
			mFormatInformation = formatInformation ?? new FormatInformations(null, null);

			InsertInExpressionCommand = new Command(ExecuteInsertInExpression);
			InsertWithReplaceInExpressionCommand = new Command(ExecuteInsertWithReplaceInExpression, CanExecuteInsertWithReplaceInExpression);
			InsertWithWrapInExpressionCommand = new Command(ExecuteInsertWithWrapInExpression, CanExecuteInsertWithWrapInExpression);
			ReplaceAllInExpressionCommand = new Command(ExecuteReplaceAllInExpression);
			SelectParameterInExpressionCommand = new Command<SystemVariableParameterViewModel>(ExecuteSelectParameterInExpression, CanExecuteSelectParameterInExpression);
			InsertParameterCommand = new Command<SystemVariableParameterViewModel>(ExecuteInsertParameter);
			ResetParameterCommand = new Command<SystemVariableParameterViewModel>(ExecuteResetParameter);
			RemoveParameterCommand = new Command<SystemVariableParameterViewModel>(ExecuteRemoveParameter);
			mPreviewTask = new BackgroundTask<string>((n, ct) =>
			{
				return this.CalculatePreview();
			}, false);

			// Sorted ascending, so Last is the longest overload and First the shortest; an empty
			// sequence makes Last throw.
			Variables = variables.OrderBy(v => v.ParameterInfos.Length).ToArray();
			PrimaryVariable = Variables.Last();
			Title = PrimaryVariable.Title;
			Category = PrimaryVariable.Category.Name;
			SubCategory = PrimaryVariable.SubCategory?.Name ?? string.Empty;
			// Order matters: CreateParameters needs PrimaryVariable and Variables,
			// GetDefaultVariable reads Parameters, and ResetVariableParameters needs
			// DefaultOverloadVariable.
			Parameters = CreateParameters();
			Description = CreateDescription();
			DefaultOverloadVariable = GetDefaultVariable();
			ResetVariableParameters();
		}

		#endregion

		#region Commands

		public ICommand InsertInExpressionCommand { get; }

		public ICommand InsertWithReplaceInExpressionCommand { get; }

		public ICommand InsertWithWrapInExpressionCommand { get; }

		public ICommand ReplaceAllInExpressionCommand { get; }

		public ICommand SelectParameterInExpressionCommand { get; }

		public ICommand InsertParameterCommand { get; }

		public ICommand ResetParameterCommand { get; }

		public ICommand RemoveParameterCommand { get; }

		#endregion

		#region Properties

		public bool IsLiveUpdateEnabled
		{
			get { return mIsLiveUpdateEnabled; }
			set
			{
				// Detach first on every change, so that the handler is never subscribed twice.
				if (Set(ref mIsLiveUpdateEnabled, value))
				{
					mEditor.PropertyChanged -= this.EditorOnPropertyChanged;
					if (value)
					{
						mEditor.PropertyChanged += this.EditorOnPropertyChanged;
						// Enabling pulls the argument values of the call currently selected in the
						// editor; disabling returns to the default overload's state.
						UpdateVariableFromSelectedFunction();
					}
					else
					{
						ResetVariableParameters();
					}
				}
			}
		}

		public string Title { get; }

		public IReadOnlyList<SystemVar> Variables { get; }

		public SystemVar PrimaryVariable { get; }

		public SystemVar DefaultOverloadVariable { get; }

		public string Category { get; }

		public string SubCategory { get; }

		public string Preview
		{
			get => mPreview;
			private set => Set(ref mPreview, value);
		}

		public string Description { get; }

		public SystemVariableParameterViewModel[] Parameters { get; }

		#endregion

		#region Command Handler

		/// <summary>
		/// Selecting all text first makes the inserted call replace the whole expression.
		/// </summary>
		private void ExecuteReplaceAllInExpression()
		{
			mEditor.SelectAll();
			var parameterValues = this.GetEffectiveParameters().Select(p => p.ValueOrDefaultValue);
			mEditor.InsertVariableWithReplace(this.PrimaryVariable.Name, parameterValues, false);
		}

		private void ExecuteInsertInExpression()
		{
			var parameterValues = this.GetEffectiveParameters().Select(p => p.ValueOrDefaultValue);
			this.mEditor.InsertVariable(this.PrimaryVariable.Name, parameterValues);
			if (!mEditor.IsSingleVariableMode)
			{
				this.MessengerInstance.Send(new RequestFocusMessage());
			}
		}

		private void ExecuteInsertWithReplaceInExpression()
		{
			var effectiveParameters = this.GetEffectiveParameters();
			var functionNode = mEditor.SelectedFunctionNode;
			// Child 0 of a function node is its name and child 1 its argument list; existing
			// arguments that convert to the parameter type are kept in place of panel values.
			var parametersNode = functionNode?.GetChild(1) as AcceptingParameterListNode;
			mEditor.InsertVariableWithReplace(this.PrimaryVariable.Name, MergeParameterValues(effectiveParameters, parametersNode), false);

			if (!mEditor.IsSingleVariableMode)
			{
				this.MessengerInstance.Send(new RequestFocusMessage());
			}
		}

		private void ExecuteInsertWithWrapInExpression()
		{
			var parameterValues = this.GetEffectiveParameters().Select(p => p.ValueOrDefaultValue);
			this.mEditor.InsertVariableWithWrap(this.PrimaryVariable.Name, parameterValues);
			if (!mEditor.IsSingleVariableMode)
			{
				this.MessengerInstance.Send(new RequestFocusMessage());
			}
		}

		private bool CanExecuteInsertWithReplaceInExpression()
		{
			return mEditor.SelectedNode != null;
		}

		private bool CanExecuteInsertWithWrapInExpression()
		{
			// Wrapping puts the selected text into a call, so the variable needs at least one
			// parameter to receive it.
			return mEditor.SelectedNode != null && this.Parameters.Length > 0;
		}

		private bool CanExecuteSelectParameterInExpression(SystemVariableParameterViewModel parameter)
		{
			return mIsLiveUpdateEnabled && !mEditor.IsSingleVariableMode;
		}

		private void EditorOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedFunctionNode")
			{
				UpdateVariableFromSelectedFunction();
			}
		}

		/// <summary>
		/// Handlers are detached before loading, because LoadParameterValuesFromFunction assigns
		/// Value and would otherwise rewrite the expression it is reading. When the selected call
		/// belongs to another variable, the handlers stay detached, so edits are not written into
		/// that call.
		/// </summary>
		private async void UpdateVariableFromSelectedFunction()
		{
			var selectedFunction = mEditor.SelectedFunctionNode;
			if (selectedFunction == null)
			{
				return;
			}

			foreach (var parameter in Parameters)
			{
				parameter.PropertyChanged -= this.ParameterOnPropertyChanged;
			}

			var idNode = selectedFunction.GetChild(0) as AcceptingIdNode;
			if (idNode?.Text != this.PrimaryVariable.Name)
			{
				return;
			}

			LoadParameterValuesFromFunction(selectedFunction);
			foreach (var parameter in Parameters)
			{
				parameter.PropertyChanged += this.ParameterOnPropertyChanged;
			}

			await GeneratePreviewAsync();
		}

		/// <summary>
		/// Detaching before and reattaching after each assignment keeps the Value change from
		/// writing into the expression and keeps the handler subscribed once. Availability follows
		/// the default overload; for example, with a default of 2 parameters and 4 parameters in
		/// total, indices 0 and 1 become available and 2 and 3 do not.
		/// </summary>
		public async void ResetVariableParameters()
		{
			for (var i = 0; i < Parameters.Length; i++)
			{
				var parameter = Parameters[i];
				var model = parameter.Model;
				parameter.PropertyChanged -= this.ParameterOnPropertyChanged;
				parameter.Value = model.HasCustomDefaultValue
					? model.GetDefaultLiteral(CultureInfo.InvariantCulture)
					: null;
				parameter.CalculatedDataType = parameter.DataType;
				parameter.IsAvailable = i < this.DefaultOverloadVariable.ParameterInfos.Length;
				parameter.PropertyChanged += ParameterOnPropertyChanged;
			}

			await GeneratePreviewAsync();
		}

		private void LoadParameterValuesFromFunction(CommonAcceptingNode functionNode)
		{
			var parametersNode = functionNode?.GetChild(1) as AcceptingParameterListNode;
			for (var i = 0; i < Parameters.Length; i++)
			{
				var parameter = Parameters[i];
				var paramNode = parametersNode?.GetChild(i) as CommonAcceptingNode;
				if (paramNode != null)
				{
					// The node's own type is needed for parameters typed SystemVar, which accept
					// any expression.
					var paramNodeDataType = ExpressionTreeHelper.GetTypeFromNode(paramNode);
					if (ExpressionTreeHelper.TryGetPrimitiveValue(paramNode, parameter.DataType, out var primitiveValue))
					{
						parameter.CalculatedDataType = parameter.DataType;
						parameter.Value = primitiveValue;
					}
					else if (parameter.DataType == SystemVarDataTypeId.SystemVar &&
					         paramNodeDataType != SystemVarDataTypeId.SystemVar &&
					         ExpressionTreeHelper.TryGetPrimitiveValue(paramNode, paramNodeDataType, out primitiveValue))

					{
						parameter.CalculatedDataType = paramNodeDataType;
						parameter.Value = primitiveValue;
					}
					else
					{
						// The argument is no plain literal of any tried type, so it is shown as an
						// expression; primitiveValue holds whatever the last TryGetPrimitiveValue
						// call produced.
						parameter.CalculatedDataType = SystemVarDataTypeId.SystemVar;
						parameter.Value = primitiveValue;
					}

					parameter.IsAvailable = true;
				}
				else
				{
					// A missing argument means the call uses a shorter overload, so the parameter
					// is marked unavailable.
					parameter.Value = parameter.DefaultValue;
					parameter.CalculatedDataType = parameter.DataType;
					parameter.IsAvailable = false;
				}
			}
		}

		/// <summary>
		/// A live edit rewrites the call, then re-parses to find it again; if no function node is
		/// found, the method returns without updating the preview.
		/// </summary>
		private async void ParameterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				if (IsLiveUpdateEnabled)
				{
					var parameter = (SystemVariableParameterViewModel)sender;
					UpdateParameterInExpression(parameter);
					if (!RefreshSelectedNode())
					{
						return;
					}

					if (!mEditor.IsSingleVariableMode)
					{
						SelectParameterInExpression(parameter);
					}
				}

				await GeneratePreviewAsync();
			}
		}

		/// <summary>
		/// Rewriting text makes the old parse tree stale, so the node must be found again after a
		/// fresh parse.
		/// </summary>
		private bool RefreshSelectedNode()
		{
			mEditor.Parse();
			mEditor.DetectFirstSelectableNode();
			return mEditor.SelectedFunctionNode != null;
		}

		private void ExecuteSelectParameterInExpression(SystemVariableParameterViewModel parameter)
		{
			SelectParameterInExpression(parameter);

			if (!mEditor.IsSingleVariableMode)
			{
				this.MessengerInstance.Send(new RequestFocusMessage());
			}
		}

		private void ExecuteInsertParameter(SystemVariableParameterViewModel parameter)
		{
			if (IsLiveUpdateEnabled)
			{
				SelectParameterInExpression(parameter);

				if (!mEditor.IsSingleVariableMode)
				{
					this.MessengerInstance.Send(new RequestFocusMessage());
				}
			}
			else
			{
				// Arguments are positional, so making a parameter available also fills every
				// earlier unavailable one with its default; for example, index 2 turns on indices
				// 0 to 2.
				var index = Parameters.IndexOf(p => parameter == p);
				if (index == -1)
				{
					return;
				}

				for (var i = 0; i <= index; i++)
				{
					var p = Parameters[i];
					if (!p.IsAvailable)
					{
						p.Value = p.DefaultValue;
						p.CalculatedDataType = p.DataType;
						p.IsAvailable = true;
					}
				}
			}
		}

		private void ExecuteResetParameter(SystemVariableParameterViewModel parameter)
		{
			// Value is assigned last because its change event drives the expression update and the
			// preview, and those should see the new calculated type.
			parameter.CalculatedDataType = SystemVarDataTypeId.SystemVar;
			parameter.Value = parameter.DefaultValue;

			if (!mEditor.IsSingleVariableMode)
			{
				this.MessengerInstance.Send(new RequestFocusMessage());
			}
		}

		private void ExecuteRemoveParameter(SystemVariableParameterViewModel parameter)
		{
			if (parameter == null)
			{
				return;
			}

			// Only available optional parameters can be removed; required ones define the shortest
			// valid call.
			if (!parameter.IsAvailable)
			{
				return;
			}

			if (!parameter.IsOptional)
			{
				return;
			}

			var idx = Parameters.IndexOf(p => p == parameter);
			if (!IsLiveUpdateEnabled)
			{
				// Removing from the end down to idx also drops every later argument, since a call
				// cannot skip positions; for example, removing index 1 of 4 clears 1, 2 and 3.
				for (var i = Parameters.Length - 1; i >= idx; i--)
				{
					var p = Parameters[i];
					p.Value = p.DefaultValue;
					p.CalculatedDataType = p.DataType;
					p.IsAvailable = false;
				}
			}
			else
			{
				mEditor.RemoveParameter(idx);
				mEditor.Parse();

				if (!mEditor.IsSingleVariableMode)
				{
					this.MessengerInstance.Send(new RequestFocusMessage());
				}
			}
		}

		private void UpdateParameterInExpression(SystemVariableParameterViewModel parameter)
		{
			if (mEditor.SelectedFunctionNode == null || parameter == null)
			{
				return;
			}

			var parameterIndex = Parameters.IndexOf(p => parameter == p);
			var parametersNode = mEditor.SelectedFunctionNode.GetChild(1) as AcceptingParameterListNode;
			// Writes at least up to the edited index and keeps as many arguments as the call has,
			// capped at the parameter count; with 4 parameters, index 2 edited and a call holding
			// 1 argument, min(4, max(3, 1)) gives 3 values.
			var parameterCount = Math.Min(Parameters.Length, Math.Max(parameterIndex + 1, parametersNode?.ChildCount ?? 0));

			var values = MergeParameterValues(Parameters.Take(parameterCount).ToList(), parametersNode).ToList();
			// The merge may prefer the existing argument text, so the edited value is forced into
			// its own slot afterwards.
			values[parameterIndex] = parameter.ValueOrDefaultValue;
			mEditor.InsertVariableWithReplace(this.PrimaryVariable.Name, values, true);
		}

		private void SelectParameterInExpression(SystemVariableParameterViewModel parameter)
		{
			var parameterIndex = Parameters.IndexOf(p => parameter == p);
			if (parameterIndex == -1)
			{
				return;
			}

			if (mEditor.SelectedFunctionNode == null)
			{
				return;
			}

			var parameterNode = (mEditor.SelectedFunctionNode.GetChild(1) as AcceptingParameterListNode)?.GetChild(parameterIndex) as CommonAcceptingNode;
			// If the call has no argument at that position yet, it is written first and the tree
			// re-parsed so a node exists to select.
			if (parameterNode == null)
			{
				UpdateParameterInExpression(parameter);
				if (!RefreshSelectedNode())
				{
					return;
				}

				parameterNode = (mEditor.SelectedFunctionNode?.GetChild(1) as AcceptingParameterListNode)?.GetChild(parameterIndex) as CommonAcceptingNode;
			}

			if (parameterNode != null)
			{
				var first = parameterNode.TokenList[parameterNode.TokenStartIndex];
				var last = parameterNode.TokenList[parameterNode.TokenStopIndex];
				// Token stop indices are inclusive, hence the +1; tokens spanning 10 to 14 give a
				// range starting at 10 with length 5.
				mEditor.Selection = new Range(first.StartIndex, last.StopIndex - first.StartIndex + 1);
				mEditor.DetectFirstSelectableNode();
			}
		}

		#endregion

		#region local functions

		/// <summary>
		/// Values are yielded lazily by position; an argument node at the same index that converts
		/// to the parameter's type replaces the panel value, and missing nodes fall back to
		/// ValueOrDefaultValue.
		/// </summary>
		private static IEnumerable<string> MergeParameterValues(IList<SystemVariableParameterViewModel> parameters,
			AcceptingParameterListNode parametersNode)
		{
			for (var i = 0; i < parameters.Count; i++)
			{
				var p = parameters[i];
				var value = p.ValueOrDefaultValue;
				if (ExpressionTreeHelper.TryConvertNode(parametersNode?.GetChild(i) as CommonAcceptingNode, p.DataType, out var formattedValue))
				{
					value = formattedValue;
				}

				yield return value;
			}
		}

		/// <summary>
		/// Scanning from the end drops trailing unavailable parameters but keeps any unavailable
		/// ones before the last available one; availability [yes, no, yes, no] gives the first
		/// three.
		/// </summary>
		private IList<SystemVariableParameterViewModel> GetEffectiveParameters()
		{
			var effectiveParameters = new List<SystemVariableParameterViewModel>();
			for (var i = this.Parameters.Length - 1; i >= 0; i--)
			{
				var parameter = this.Parameters[i];
				if (parameter.IsAvailable || effectiveParameters.Count > 0)
				{
					effectiveParameters.Insert(0, parameter);
				}
			}

			return effectiveParameters;
		}

		private SystemVar GetDefaultVariable()
		{
			if (this.Variables.Count == 1)
			{
				return this.PrimaryVariable;
			}

			var defaultOverloadVariable = this.Variables.FirstOrDefault(v => v.IsDefaultOverload);
			if (defaultOverloadVariable != null)
			{
				return defaultOverloadVariable;
			}

			// Without a flagged default, the call length is the index after the last parameter
			// that is required or has a value but no default. For example, [required, optional,
			// optional] with empty values gives 1. If none qualifies, the count stays 0, and the
			// primary variable is the fallback when no overload matches.
			var defaultOverloadParameterCount = 0;
			for (var i = this.Parameters.Length; i > 0; i--)
			{
				var p = Parameters[i - 1];
				if (!p.IsOptional || !string.IsNullOrEmpty(p.Value) && !p.HasDefaultValue)
				{
					defaultOverloadParameterCount = i;
					break;
				}
			}

			return this.Variables.FirstOrDefault(v => v.ParameterInfos.Length == defaultOverloadParameterCount) ?? this.PrimaryVariable;
		}

		private SystemVariableParameterViewModel[] CreateParameters()
		{
			var parameters = new List<SystemVariableParameterViewModel>();
			foreach (var parameterInfo in this.PrimaryVariable.ParameterInfos)
			{
				var sampleValues = GetSampleValues(parameters.Count);
				// Checked before Add, so this tells whether some overload ends right before this
				// parameter, meaning it can be left out; for overloads of 1 and 3 parameters,
				// index 1 gets true.
				var inOptionalVariable = this.Variables.Any(v => v.ParameterInfos.Length == parameters.Count);
				parameters.Add(new SystemVariableParameterViewModel(parameterInfo, this, sampleValues, inOptionalVariable));
			}

			return parameters.ToArray();
		}

		/// <summary>
		/// Samples come from the shortest overload, and any exception yields null instead of
		/// failing construction.
		/// </summary>
		private SystemVarSampleValue[] GetSampleValues(int parameterIndex)
		{
			try
			{
				var mainVariable = this.Variables.First();
				return mainVariable.CreateSampleSystemVariables(mSystemVarProvider.UserData, parameterIndex);
			}
			catch
			{
				return null;
			}
		}

		private string CreateDescription()
		{
			// Builds a signature such as "Name( a, [b] )", with optional parameters bracketed,
			// followed by a blank line and the title.
			var stringBuilder = new StringBuilder(this.PrimaryVariable.Name);
			if (this.Parameters.Length != 0)
			{
				stringBuilder.Append("( ");
				for (var i = 0; i < this.Parameters.Length; i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(", ");
					}

					var parameter = this.Parameters[i];
					if (parameter.IsOptional)
					{
						stringBuilder.Append("[");
					}

					stringBuilder.Append(parameter.Name);
					if (parameter.IsOptional)
					{
						stringBuilder.Append("]");
					}
				}

				stringBuilder.Append(" )");
			}

			stringBuilder.AppendLine();
			stringBuilder.AppendLine();
			stringBuilder.Append(this.PrimaryVariable.Title);

			return stringBuilder.ToString();
		}

		public async Task GeneratePreviewAsync()
		{
			try
			{
				// A failing cancel is ignored so that a fresh run still starts.
				await mPreviewTask.CancelAsync().ConfigureAwait(false);
			}
			catch (Exception) { }

			try
			{
				// With ConfigureAwait(false), Preview may be assigned on a thread-pool thread.
				var preview = await mPreviewTask.RunAsync().ConfigureAwait(false);
				this.Preview = preview;
			}
			catch (OperationCanceledException)
			{
				// ignore
			}
			catch (VariableNotFoundException ex)
			{
				// A missing variable gets a localized hint appended under the message.
				this.Preview = ex.GetBaseException().Message
				               + Environment.NewLine
				               + ResourceHelper.Get<SystemVariableViewModel>("MissingQuotes");
			}
			catch (Exception ex)
			{
				this.Preview = ex.GetBaseException().Message;
			}
		}

		private string CalculatePreview()
		{
			var parameterValues = this.GetEffectiveParameters().Select(p => p.ValueOrDefaultValue).ToList();
			// Only an overload whose parameter count equals the effective argument count is
			// evaluated. No match yields an empty preview. Two overloads with the same count make
			// SingleOrDefault throw, and that message becomes the preview.
			var matchingVariable = this.Variables.SingleOrDefault(v => v.ParameterInfos.Length == parameterValues.Count);
			var generateCallExpression = matchingVariable != null
				? SystemExpressionEngine.GenerateCallExpression(matchingVariable, parameterValues)
				: string.Empty;
			if (string.IsNullOrEmpty(generateCallExpression))
			{
				return string.Empty;
			}

			var formatter = (this.mSystemVarProvider.UserData as ILabelElement)?.Formatter as IDisplayTextFormater;
			var formatInformation = new FormatInformations(CultureInfo.CurrentCulture, formatter);
			var value = SystemExpressionEngine.ThreadInstance.ParseAndEval(mSystemVarProvider.SystemVariables,
				mSystemVarProvider.UserData, generateCallExpression, formatInformation);
			// Unless a float formatter handles precision, floating results are rounded to 6
			// decimals before conversion to text.
			if (!(formatter is FloatLabelDataFormatter))
			{
				if (value is float f0)
				{
					value = Math.Round(f0, 6);
				}
				else if (value is double d0)
				{
					value = Math.Round(d0, 6);
				}
			}

			var result =
				(string)TypeTools.ConvertValue(value, SystemVarDataType.String, this.mFormatInformation);
			if (!string.IsNullOrEmpty(result))
			{
				// Trailing newline characters are removed so the preview does not end with blank
				// lines.
				result = result.TrimEnd(Environment.NewLine.ToCharArray());
			}

			return result;
		}

		#endregion
	}
}
