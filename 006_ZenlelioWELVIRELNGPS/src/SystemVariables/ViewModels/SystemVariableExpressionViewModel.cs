/*
 * Drives a system-variable expression editor: a SystemVariableExpressionEditor holds the text, the
 * caret selection and the parsed tree, and this view model relays its changes to the view.
 * Expression changes are throttled, then reparsed on the dispatcher. Selection changes are
 * throttled, then mapped to a variable in a filtered, grouped list with one entry per distinct
 * variable name. In single-variable mode, picking a variable rewrites the expression. In
 * expression mode, the function node at the caret can be live-edited through its variable, with
 * the edited range highlighted. NodeHighlighter collects keyed highlight ranges for the editor;
 * CategoryManager keeps one category view model per name.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Data;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
	public class SystemVariableExpressionViewModel : ViewModelBase
	{
		#region private classes

		/// <summary>
		/// Used as the grouping converter, so each category name maps to one cached
		/// SystemVariableCategoryViewModel across regroupings. It also records each category's
		/// expanded state.
		/// </summary>
		private class CategoryManager : IValueConverter
		{
			/// <summary>
			/// Setter only. Turning it on expands every known category. Turning it off restores
			/// each category to its last recorded state, or collapsed if none was recorded. The
			/// handler is detached around each change, so these changes neither overwrite the
			/// recorded states nor collapse the other categories.
			/// </summary>
			public bool ExpandAll
			{
				set
				{
					if (_ExpandAll != value)
					{
						_ExpandAll = value;
						foreach (var category in _Categories.Values)
						{
							category.PropertyChanged -= CategoryOnPropertyChanged;
							// && binds tighter than ||, so this reads as _ExpandAll || (recorded
							// && isExpanded).
							category.IsExpanded = _ExpandAll || _ExpandedCategories.TryGetValue(category, out var isExpanded) && isExpanded;
							category.PropertyChanged += CategoryOnPropertyChanged;
						}
					}
				}
			}

			/// <summary>
			/// Names not yet seen by Convert are ignored. Expanding fires
			/// CategoryOnPropertyChanged, which collapses every other category.
			/// </summary>
			public void ExpandCategoryByName(string name)
			{
				if (_Categories.TryGetValue(name, out var category))
					category.IsExpanded = true;
			}

			/// <summary>
			/// Keeps one category open at a time. Collapsing the others re-enters this handler once
			/// per category with IsExpanded false, and that call only records false.
			/// </summary>
			private void CategoryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(SystemVariableCategoryViewModel.IsExpanded))
				{
					SystemVariableCategoryViewModel category = (SystemVariableCategoryViewModel)sender;
					_ExpandedCategories[category] = category.IsExpanded;
					if (category.IsExpanded)
					{
						foreach (var otherCategory in _Categories.Values.Where(c => !ReferenceEquals(c, category)))
							otherCategory.IsExpanded = false;
					}
				}
			}

			/// <summary>
			/// A non-string group value yields a null group. A new category is subscribed before it
			/// is cached, so its first expand or collapse is already tracked.
			/// </summary>
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (value is string name)
				{
					if (!_Categories.TryGetValue(name, out var categoryViewModel))
					{
						categoryViewModel = new SystemVariableCategoryViewModel(name);
						categoryViewModel.PropertyChanged += CategoryOnPropertyChanged;
						_Categories[name] = categoryViewModel;
					}

					return categoryViewModel;
				}

				return null;
			}

			/// <summary>
			/// One-way converter; grouping never converts back.
			/// </summary>
			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return null;
			}

			private readonly IDictionary<string, SystemVariableCategoryViewModel> _Categories =
				new Dictionary<string, SystemVariableCategoryViewModel>();

			/// <summary>
			/// Last expanded state per category; used to restore the view after ExpandAll is
			/// switched off.
			/// </summary>
			private readonly IDictionary<SystemVariableCategoryViewModel, bool> _ExpandedCategories =
				new Dictionary<SystemVariableCategoryViewModel, bool>();

			private bool _ExpandAll;
		}

		/// <summary>
		/// Holds at most one highlight range per key: marker, squiggle, two brackets and live edit.
		/// Every set or clear replaces or removes its key and raises Changed, so the editor can
		/// redraw from GenerateRanges.
		/// </summary>
		private class NodeHighlighter : IDocumentRangeHighlighter
		{
			private const string REGION_MARKER_RANGE = "Marker";
			private const string REGION_SQUIGGLE_RANGE = "Squiggle";
			private const string REGION_BRACKET1_RANGE = "Bracket1";
			private const string REGION_BRACKET2_RANGE = "Bracket2";
			private const string REGION_LIVE_EDIT_RANGE = "LiveEdit";

			#region Private methods

			/// <summary>
			/// A null range removes the key. Changed is raised even when nothing was stored under
			/// that key.
			/// </summary>
			private void UpdateRange(string id, DocumentHighlightRange range)
			{
				if (range == null)
				{
					_Ranges.Remove(id);
				}
				else
				{
					_Ranges[id] = range;
				}

				Changed?.Invoke(this, EventArgs.Empty);
			}

			#endregion

			#region IDocumentRangeHighlighter implementation

			public event EventHandler Changed;

			public void SetMarkerRange(Range range)
			{
				UpdateRange(REGION_MARKER_RANGE, new DocumentHighlightRange
				{
					Start = range.Start,
					Length = range.Length,
					Border = CommonColors.SearchHighlightColor
				});
			}

			public void ClearMarkerRange()
			{
				UpdateRange(REGION_MARKER_RANGE, null);
			}

			public void SetSquiggleRange(Range range, string toolTip = null)
			{
				UpdateRange(REGION_SQUIGGLE_RANGE, new DocumentHighlightRange
				{
					Start = range.Start,
					Length = range.Length,
					IsSquigglyUnderlined = true,
					ToolTip = toolTip
				});
			}

			public void ClearSquiggleRange()
			{
				UpdateRange(REGION_SQUIGGLE_RANGE, null);
			}

			/// <summary>
			/// An index of -1 or less leaves whatever range is already stored under that bracket's
			/// key.
			/// </summary>
			public void SetMatchingBrackets(int index1, int index2)
			{
				if (index1 > -1)
				{
					UpdateRange(REGION_BRACKET1_RANGE, new DocumentHighlightRange() { Start = index1, Length = 1, IsBold = true });
				}

				if (index2 > -1)
				{
					UpdateRange(REGION_BRACKET2_RANGE, new DocumentHighlightRange() { Start = index2, Length = 1, IsBold = true });
				}
			}

			public void ClearMatchingBrackets()
			{
				UpdateRange(REGION_BRACKET1_RANGE, null);
				UpdateRange(REGION_BRACKET2_RANGE, null);
			}

			public void SetLiveEditRange(Range range)
			{
				UpdateRange(REGION_LIVE_EDIT_RANGE, new DocumentHighlightRange
				{
					Start = range.Start,
					Length = range.Length,
					Border = CommonColors.SearchHighlightColor
				});
			}

			public void ClearLiveEditRange()
			{
				UpdateRange(REGION_LIVE_EDIT_RANGE, null);
			}

			/// <summary>
			/// Returns the dictionary's value collection itself, so it reflects later updates.
			/// </summary>
			public IEnumerable<DocumentHighlightRange> GenerateRanges()
			{
				return _Ranges.Values;
			}

			#endregion

			private readonly IDictionary<string, DocumentHighlightRange> _Ranges = new Dictionary<string, DocumentHighlightRange>();
		}

		/// <summary>
		/// Orders view models by their PrimaryVariable's CompareTo. The non-generic overload throws
		/// ArgumentException for items of any other type. The generic overload sorts nulls after
		/// non-null items.
		/// </summary>
		private class SystemVariablePreviewComparer : IComparer, IComparer<SystemVariableViewModel>
		{
			public int Compare(object x, object y)
			{
				if (!(x is SystemVariableViewModel xViewModel))
					throw new ArgumentException(null, nameof(x));

				if (!(y is SystemVariableViewModel yViewModel))
					throw new ArgumentException(null, nameof(y));

				return xViewModel.PrimaryVariable.CompareTo(yViewModel.PrimaryVariable);
			}

			public int Compare(SystemVariableViewModel x, SystemVariableViewModel y)
			{
				if (x == null)
				{
					// Example: Compare(null, vm) returns 1 and Compare(null, null) returns 0.
					return y == null ? 0 : 1;
				}

				if (y == null)
					return -1;

				return x.PrimaryVariable.CompareTo(y.PrimaryVariable);
			}
		}

		#endregion

		#region constructors

		/// <summary>
		/// Only systemVarProvider is required. userData and formatInformation feed preview
		/// evaluation and the variable view models. _Editor is created by its field initializer, so
		/// the subscriptions below can attach to it.
		/// </summary>
		public SystemVariableExpressionViewModel(ISystemVarCollectionProvider systemVarProvider, object userData = null, FormatInformations formatInformation = null)
		{
			PatternStrategy = new PatternStringMatchStrategy();
			_SystemVarProvider = systemVarProvider ?? throw new ArgumentNullException(nameof(systemVarProvider));
			_UserData = userData;
			_FormatInformation = formatInformation;

			ScrollToSelectedVariableCommmand = new Command(ExecuteScrollToSelectedVariable);
			SelectVariableCommand = new Command<SystemVariableViewModel>(ExecuteSelectVariable);
			InsertVariableCommand = new Command<SystemVariableViewModel>(ExecuteInsertVariable);
			InsertVariableWithReplaceCommand = new Command<SystemVariableViewModel>(ExecuteInsertVariableWithReplace, CanExecuteInsertVariableWithReplace);
			InsertVariableWithWrapCommand = new Command<SystemVariableViewModel>(ExecuteInsertVariableWithWrap, CanExecuteInsertVariableWithWrap);
			CopyToClipboardCommmand = new Command(ExecuteCopyToClipboard);
			PasteFromClipboardCommand = new Command(ExecutePasteFromClipboard, CanExecutePasteFromClipboard);
			ToggleEditSelectedVariableCommand = new Command(ExecuteToggleEditSelectedVariable, CanExecuteToggleEditSelectedVariable);
			SelectRangeCommand = new Command<Range?>(ExecuteSelectRange);
			CloseCommand = new Command(ExecuteClose);

			// The first stream re-raises the editor's Expression and Selection changes as this
			// object's own notifications, because those properties delegate to the editor. The
			// next two streams keep HasNodeSelected and HasTree in step with the editor. The last
			// two streams act only after a quiet period: 500 ms for text, then a reparse, and 100
			// ms for the caret. ObserveOnDispatcher brings the timer callbacks back to the UI
			// thread before they touch bound state.
			_ReactiveSubscriptions = new CompositeDisposable
			{
				Observable.FromEventPattern<PropertyChangedEventArgs>(_Editor, nameof(_Editor.PropertyChanged))
					.Select(p => p.EventArgs.PropertyName)
					.Where(n => n == nameof(_Editor.Expression) || n == nameof(_Editor.Selection))
					.Subscribe(RaisePropertyChanged),

				Observable.FromEventPattern<PropertyChangedEventArgs>(_Editor, nameof(_Editor.PropertyChanged))
					.Select(p => p.EventArgs.PropertyName)
					.Where(n => n == nameof(_Editor.SelectedNode) || n == nameof(_Editor.IsEmptyFunction))
					.Subscribe(_ => HasNodeSelected = _Editor.SelectedNode != null && !_Editor.IsEmptyFunction),

				Observable.FromEventPattern<PropertyChangedEventArgs>(_Editor, nameof(_Editor.PropertyChanged))
					.Select(p => p.EventArgs.PropertyName)
					.Where(n => n == nameof(_Editor.Tree))
					.Subscribe(_ => HasTree = _Editor.Tree != null),

				Observable.FromEventPattern<PropertyChangedEventArgs>(this, nameof(PropertyChanged))
					.Where(p => p.EventArgs.PropertyName == nameof(Expression))
					.Throttle(TimeSpan.FromMilliseconds(500))
					.ObserveOnDispatcher()
					.Subscribe(_ => OnExpressionChanged()),

				Observable.FromEventPattern<PropertyChangedEventArgs>(this, nameof(PropertyChanged))
					.Where(p => p.EventArgs.PropertyName == nameof(Selection))
					.Throttle(TimeSpan.FromMilliseconds(100))
					.ObserveOnDispatcher()
					.Subscribe(_ => OnSelectionChanged())
			};

			HighlightingDefinition = new SystemVariableHighlightingDefinition(_SystemVarProvider.SystemVariables, LabelElement.HighlightingColors, null);
			AutoCompletionGenerator = new SystemVariableAutoCompletionGenerator(_SystemVarProvider.SystemVariables);

			// Loads the variables before the collection view wraps _AvailableVariables.
			InitializeVariables();

			// Filtering combines the writable-only flag with the text filter. Groups are nested:
			// first by category, where the converter turns the name into a category view model,
			// then by subcategory. Live filtering and grouping re-evaluate an item when its
			// properties change.
			Variables = new ListCollectionView(_AvailableVariables)
			{
				Filter = Filter,
				IsDataInGroupOrder = true,
				IsLiveFiltering = true,
				IsLiveGrouping = true,
				GroupDescriptions =
				{
					new PropertyGroupDescription
					{
						PropertyName = nameof(SystemVariableViewModel.Category),
						Converter = _CategoryManager
					},
					new PropertyGroupDescription
					{
						PropertyName = nameof(SystemVariableViewModel.SubCategory)
					}
				}
			};

			PreviewTree = new ExpressionPreviewTreeViewModel(_SystemVarProvider.SystemVariables, _UserData, formatInformation);
		}

		#endregion

		#region private commands

		private void ExecuteCopyToClipboard()
		{
			ClipboardSecure.SetText(Expression);
		}

		private void ExecutePasteFromClipboard()
		{
			Expression = ClipboardSecure.GetText();
		}

		private static bool CanExecutePasteFromClipboard()
		{
			return ClipboardSecure.ContainsText();
		}

		/// <summary>
		/// Picking the entry whose PrimaryVariable is the same instance as the current one does
		/// nothing. Any other pick selects with replace=true.
		/// </summary>
		private void ExecuteSelectVariable(SystemVariableViewModel variable)
		{
			if (ReferenceEquals(SelectedVariable?.PrimaryVariable, variable?.PrimaryVariable))
				return;

			SelectVariable(variable, true);
		}

		/// <summary>
		/// Ends live editing on the previous variable. In single-variable mode, the variable can
		/// replace the whole expression; the text is then reparsed at once, without waiting for the
		/// throttle, and live update is enabled. In expression mode, only SelectedVariable changes.
		/// Its setter resets the previous variable's parameters.
		/// </summary>
		private void SelectVariable(SystemVariableViewModel variable, bool replace)
		{
			if (SelectedVariable != null)
			{
				SelectedVariable.IsLiveUpdateEnabled = false;
				_RangeHighlighter.ClearLiveEditRange();
			}

			if (variable != null && !IsExpressionMode)
			{
				if (replace)
					variable.ReplaceAllInExpressionCommand.Execute();

				_Editor.Parse();

				variable.IsLiveUpdateEnabled = true;
			}

			SelectedVariable = variable;
		}

		/// <summary>
		/// Enabled only when the function node at the caret names an available variable.
		/// </summary>
		private bool CanExecuteToggleEditSelectedVariable()
		{
			string name = (_Editor.SelectedFunctionNode?.GetChild(0) as AcceptingIdNode)?.Text;
			return _AvailableVariables.Any(v => v.PrimaryVariable.Name == name);
		}

		/// <summary>
		/// The variable's own command edits the text. Parse runs immediately so the next steps see
		/// the new tree. Then the first selectable node is detected, and live editing starts on its
		/// function node.
		/// </summary>
		private void ExecuteInsertVariable(SystemVariableViewModel variable)
		{
			if (variable == null)
				return;

			variable.InsertInExpressionCommand.Execute();
			_Editor.Parse();

			_Editor.DetectFirstSelectableNode();
			UpdateSelectedVariable(_Editor.SelectedFunctionNode, true);
		}

		private void ExecuteInsertVariableWithReplace(SystemVariableViewModel variable)
		{
			if (variable == null)
				return;

			variable.InsertWithReplaceInExpressionCommand.Execute();
			_Editor.Parse();

			_Editor.DetectFirstSelectableNode();
			UpdateSelectedVariable(_Editor.SelectedFunctionNode, true);
		}

		private void ExecuteInsertVariableWithWrap(SystemVariableViewModel variable)
		{
			if (variable == null)
				return;

			variable.InsertWithWrapInExpressionCommand.Execute();
			_Editor.Parse();

			_Editor.DetectFirstSelectableNode();
			UpdateSelectedVariable(_Editor.SelectedFunctionNode, true);
		}

		/// <summary>
		/// Replacing needs a selected node in the tree.
		/// </summary>
		private bool CanExecuteInsertVariableWithReplace(SystemVariableViewModel variable)
		{
			return _Editor.SelectedNode != null && variable != null;
		}

		/// <summary>
		/// Wrapping also needs the variable to declare at least one parameter.
		/// </summary>
		private bool CanExecuteInsertVariableWithWrap(SystemVariableViewModel variable)
		{
			return _Editor.SelectedNode != null && variable != null && variable.Parameters.Length != 0;
		}

		private void ExecuteScrollToSelectedVariable()
		{
			ScrollToSelectedVariable();
		}

		/// <summary>
		/// With keepCurrentExpressionMode false (the first expression), the variable counts only if
		/// every argument is a primitive literal of its parameter's type. With true (switching to
		/// single-variable mode), any arguments are accepted. On a match, the selection moves to
		/// the function node and the variable is selected without rewriting the text. With no
		/// match, switching clears the selection. On first load, anything but empty or plain text
		/// switches to expression mode.
		/// </summary>
		private void DetermineModeFromExpression(bool keepCurrentExpressionMode = false)
		{
			if (_Editor.Tree == null)
				return;

			if (TryGetSimpleVariable(!keepCurrentExpressionMode, out var newSelectedVariable, out var functionNode))
			{
				if (ExpressionTreeHelper.TryNodeToRange(functionNode, out var range))
				{
					Selection = range;
					UpdateSelectedNode();
				}

				SelectVariable(newSelectedVariable, false);
				ScrollToSelectedVariable();
			}
			else if (keepCurrentExpressionMode)
			{
				SelectVariable(null, false);
			}
			else
			{
				if (!IsPlainText())
					IsExpressionMode = true;
			}
		}

		private void ScrollToSelectedVariable()
		{
			if (_SelectedVariable == null)
				return;

			_CategoryManager.ExpandCategoryByName(_SelectedVariable.Category);
			Messenger.Send(new ScrollIntoViewMessage(_SelectedVariable));
		}

		/// <summary>
		/// True for an empty root (no children) or a root whose single child is a string node.
		/// Anything containing a function call is false.
		/// </summary>
		private bool IsPlainText()
		{
			return _Editor.Tree is AcceptingRootChunksNode rootNode
			       && (rootNode.ChildCount == 0 || rootNode.ChildCount == 1
			           && rootNode.GetChild(0) is AcceptingStringNode);
		}

		/// <summary>
		/// Looks at the editor's first selectable function node. Its first child gives the name and
		/// its second child the argument list. An empty or absent argument list always qualifies.
		/// Example: for a variable with 2 parameters and a call with 3 arguments, i reaches 2,
		/// which is at least Parameters.Length, so the result is false.
		/// </summary>
		private bool TryGetSimpleVariable(bool checkForSimpleParameters, out SystemVariableViewModel variable, out AcceptingFunctionNode functionNode)
		{
			_Editor.DetectFirstSelectableNode();
			variable = null;
			functionNode = _Editor.SelectedFunctionNode;

			if (functionNode == null)
				return false;

			string name = (functionNode.GetChild(0) as AcceptingIdNode)?.Text;
			variable = _AvailableVariables.FirstOrDefault(v => v.PrimaryVariable.Name == name);

			if (variable == null)
				return false;

			if (functionNode.GetChild(1) is AcceptingParameterListNode parameterNode && parameterNode.ChildCount != 0)
			{
				if (!checkForSimpleParameters)
					return true;

				for (int i = 0; i < parameterNode.ChildCount; i++)
				{
					if (i >= variable.Parameters.Length)
						return false;

					if (!ExpressionTreeHelper.TryGetPrimitiveValue(parameterNode.GetChild(i) as CommonAcceptingNode, variable.Parameters[i].DataType, out var _))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// In single-variable mode this only scrolls the list. In expression mode it toggles: an
		/// active live edit is stopped, its highlight cleared, and SelectedVariable is reassigned
		/// to the list entry that shares its PrimaryVariable. Otherwise live editing starts on the
		/// function node at the caret.
		/// </summary>
		private void ExecuteToggleEditSelectedVariable()
		{
			if (!IsExpressionMode)
			{
				ScrollToSelectedVariable();
				return;
			}

			if (_SelectedVariable != null && _SelectedVariable.IsLiveUpdateEnabled)
			{
				_SelectedVariable.IsLiveUpdateEnabled = false;
				SelectedVariable = _AvailableVariables.FirstOrDefault(v => ReferenceEquals(v.PrimaryVariable, _SelectedVariable.PrimaryVariable));
				_RangeHighlighter.ClearLiveEditRange();
			}
			else
			{
				UpdateSelectedVariable(_Editor.SelectedFunctionNode, true);
			}
		}

		/// <summary>
		/// A null range is ignored. Otherwise the range becomes the caret selection and the view is
		/// asked to focus the editor.
		/// </summary>
		private void ExecuteSelectRange(Range? range)
		{
			if (range == null)
				return;

			Selection = range.Value;
			Messenger.Send(new RequestFocusMessage());
		}

		/// <summary>
		/// After this, editor and property changes no longer trigger reparsing or reselection.
		/// </summary>
		private void ExecuteClose()
		{
			_ReactiveSubscriptions.Dispose();
		}

		#endregion

		#region private methods

		/// <summary>
		/// A false result from Parse marks the expression invalid. An error range shows as a
		/// squiggle with the error text as its tooltip. The preview tree receives the new tree and
		/// is re-evaluated. IsUpdating is cleared last, which lets UpdateSelectedNode act again.
		/// </summary>
		private void ParseExpression()
		{
			HasInvalidExpression = !_Editor.Parse();

			if (_Editor.ErrorRange is Range errorRange)
				_RangeHighlighter.SetSquiggleRange(errorRange, _Editor.ErrorText);
			else
				_RangeHighlighter.ClearSquiggleRange();

			PreviewTree.Tree = _Editor.Tree;
			PreviewTree.EvaluateCommand.Execute(!_ShowPreview);

			// Set only when the writable-only list is shown and the expression's first encountered
			// variable is not writable.
			ExpectedWritableVariable = _ShowOnlyWritableVariables && !IsRootVariableWritable();

			IsUpdating = false;
		}

		private void OnExpressionChanged()
		{
			// Parse must run first. It clears IsUpdating and refreshes the tree; otherwise
			// UpdateSelectedNode would return early or work on a stale tree.
			ParseExpression();
			UpdateSelectedNode();
		}

		private void OnSelectionChanged()
		{
			UpdateSelectedNode();
		}

		private void UpdateSelectedNode()
		{
			// Skipped between a text change and its throttled parse, while the tree still belongs
			// to the old text.
			if (IsUpdating)
				return;

			_Editor.DetectFirstSelectableNode();
			UpdateSelectedVariable(_Editor.SelectedFunctionNode);
		}

		/// <summary>
		/// In single-variable mode, the list selection follows the name at the caret without
		/// rewriting the text. An unchanged name returns early. In expression mode, moving to a
		/// different name, or having no active live edit, ends the previous live edit. A new
		/// variable is chosen only if live update is requested and the name resolves to registered
		/// variables. The live-edit highlight then tracks the selected function node.
		/// </summary>
		private void UpdateSelectedVariable(AcceptingFunctionNode functionNode, bool startLiveUpdate = false)
		{
			string name = (functionNode?.GetChild(0) as AcceptingIdNode)?.Text;

			if (!IsExpressionMode)
			{
				_RangeHighlighter.ClearLiveEditRange();

				if (name == _SelectedVariable?.PrimaryVariable.Name)
					return;

				var newSelected = _AvailableVariables.FirstOrDefault(v => v.PrimaryVariable.Name == name);

				SelectVariable(newSelected, false);
				ScrollToSelectedVariable();
			}
			else
			{
				// Are we editing another node than the selected variable?
				if (name != _SelectedVariable?.PrimaryVariable.Name
					|| _SelectedVariable?.IsLiveUpdateEnabled != true)
				{
					if (_SelectedVariable != null)
					{
						// Carries an active live edit forward. Example: while editing A, the caret
						// moves into a call to B, so B is selected and live-edited without a
						// toggle.
						startLiveUpdate |= _SelectedVariable.IsLiveUpdateEnabled;
						_SelectedVariable.IsLiveUpdateEnabled = false;
					}

					// When GetVariables returns null, the lifted comparison null > 0 is false, so
					// nothing is selected.
					if (name != null && _SystemVarProvider.SystemVariables.GetVariables(name)?.Count > 0 && startLiveUpdate)
					{
						SelectedVariable = _AvailableVariables.FirstOrDefault(v => v.PrimaryVariable.Name == name);

						if (SelectedVariable != null)
							SelectedVariable.IsLiveUpdateEnabled = SelectedVariable.Parameters.Length != 0;
					}
				}

				if (startLiveUpdate)
					ScrollToSelectedVariable();

				if (_SelectedVariable?.IsLiveUpdateEnabled == true
				    && ExpressionTreeHelper.TryNodeToRange(_Editor.SelectedFunctionNode, out var range))
				{
					_RangeHighlighter.SetLiveEditRange(range);
				}
				else
				{
					_RangeHighlighter.ClearLiveEditRange();
				}
			}
		}

		/// <summary>
		/// Internal and legacy variables are excluded. Entries sharing a name form one view model.
		/// LINQ OrderBy is stable, so entries the comparer ranks equal keep the descending logical
		/// name order from the first sort. A null collection leaves the list empty.
		/// </summary>
		private void InitializeVariables()
		{
			if (_SystemVarProvider.SystemVariables != null)
			{
				_SystemVars = _SystemVarProvider.SystemVariables;

				var systemVarsGroupedByName = _SystemVars
					.Where(v => !v.Internal && !v.IsLegacySystemVar)
					.GroupBy(v => v.Name)
					.OrderByDescending(g => g.Key, StringLogicalComparer.Default)
					.Select(g => g.ToArray())
					.Select(group => new SystemVariableViewModel(group, _SystemVarProvider, _FormatInformation, _Editor, Messenger))
					.OrderBy(v => v, new SystemVariablePreviewComparer());

				foreach (var vm in systemVarsGroupedByName)
					_AvailableVariables.Add(vm);
			}

			if (QdbConfiguration.Configuration.AutoCalculatePreviewOfVariableDialog)
			{
				// Preview generation starts for every variable without being awaited; the empty
				// continuation only attaches to each task.
				_AvailableVariables.ForEach(m => m.GeneratePreviewAsync().ContinueWith(_ => { }));
			}
		}

		private bool Filter(object item)
		{
			// Items come only from _AvailableVariables, so the cast holds.
			var vm = (SystemVariableViewModel)item;

			// The writable-only check runs before the text filter.
			if (_ShowOnlyWritableVariables && !(vm.PrimaryVariable is IWritableSystemVar))
				return false;

			if (_SystemVarFilter == null)
				return true;

			return _SystemVarFilter(vm);
		}

		private bool FilterMatches(string text)
		{
			return PatternStrategy.FindMatches(text, null).Any();
		}

		/// <summary>
		/// A non-empty filter text matches on the title, name or preview. It also matches an option
		/// preview, or the text of an option that has a name. ExpandAll keeps every group open
		/// while filtering. Refresh re-runs Filter over all items. Clearing the filter scrolls back
		/// to the selection.
		/// </summary>
		private void UpdateSystemVarFilter()
		{
			if (!string.IsNullOrEmpty(FilterText))
			{
				_SystemVarFilter = v =>
				{
					if (FilterMatches(v.PrimaryVariable.Title)
					    || FilterMatches(v.PrimaryVariable.Name)
					    || v.Preview != null && FilterMatches(v.Preview))
					{
						return true;
					}

					return v.Parameters.SelectMany(p => p.Options)
						.Any(su => su.Preview != null && FilterMatches(su.Preview)
						           || su.Name != null && FilterMatches(su.Text));
				};
			}
			else
			{
				_SystemVarFilter = null;
			}

			_CategoryManager.ExpandAll = _SystemVarFilter != null;

			Variables.Refresh(); // Calls Filter

			if (_SystemVarFilter == null)
				ScrollToSelectedVariable();
		}

		/// <summary>
		/// Evaluates the whole tree in a fresh context. Only the first encountered system variable
		/// decides the result. Any exception makes the result false, so an expression that fails to
		/// evaluate counts as not writable.
		/// </summary>
		private bool IsRootVariableWritable()
		{
			try
			{
				if (_Editor.Tree == null)
					return false;

				TreeEvaluator evaluator = new TreeEvaluator(new EvaluationContext(
					                               _SystemVarProvider.SystemVariables, _UserData,
					                               new FormatInformations(null, null),
					                               "",
					                               null));
				evaluator.DispatchCall(_Editor.Tree);

				return evaluator.EncounteredSystemVars?.FirstOrDefault() is IWritableSystemVar;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		#region public properties

		public ICommand SelectVariableCommand { get; }
		public ICommand InsertVariableCommand { get; }
		public ICommand InsertVariableWithReplaceCommand { get; }
		public ICommand InsertVariableWithWrapCommand { get; }
		public ICommand ToggleEditSelectedVariableCommand { get; }
		public ICommand SelectRangeCommand { get; }
		public ICommand ScrollToSelectedVariableCommmand { get; }
		public ICommand PasteFromClipboardCommand { get; }
		public ICommand CopyToClipboardCommmand { get; }
		public ICommand CloseCommand { get; }

		/// <summary>
		/// The inverse of the editor's single-variable flag. The setter acts only when the flag
		/// equals value, meaning the mode really changes. Entering single-variable mode ends live
		/// editing and tries to reduce the text to one variable. Entering expression mode
		/// re-derives the selection from the caret.
		/// </summary>
		public bool IsExpressionMode
		{
			get => !_Editor.IsSingleVariableMode;
			set
			{
				if (_Editor.IsSingleVariableMode == value)
				{
					_Editor.IsSingleVariableMode = !value;

					if (_Editor.IsSingleVariableMode)
					{
						if (_SelectedVariable != null)
							_SelectedVariable.IsLiveUpdateEnabled = false;

						DetermineModeFromExpression(true);
					}
					else
					{
						UpdateSelectedNode();
						ScrollToSelectedVariable();
					}

					RaisePropertyChanged(nameof(IsExpressionMode));
				}
			}
		}

		public bool IsUpdating
		{
			get => _IsUpdating;
			private set => Set(ref _IsUpdating, value);
		}

		public bool HasTree
		{
			get => _HasTree;
			private set => Set(ref _HasTree, value);
		}

		public PatternStringMatchStrategy PatternStrategy { get; }

		public bool ShowOnlyWritableVariables
		{
			get => _ShowOnlyWritableVariables;
			set
			{
				if (Set(ref _ShowOnlyWritableVariables, value))
				{
					// Update variable list after change of writable only flag
					UpdateSystemVarFilter();
				}
			}
		}

		public string Expression
		{
			get => _Editor.Expression;
			set
			{
				// Null is stored as an empty string.
				if (Set(() => _Editor.Expression, value ?? string.Empty))
				{
					// Marks the tree as stale until the throttled parse runs. Only the first
					// assignment parses at once and picks the initial mode.
					IsUpdating = true;
					HasNodeSelected = false;

					if (!_IsInitialized)
					{
						_IsInitialized = true;
						ParseExpression();
						DetermineModeFromExpression();
					}
				}
			}
		}

		public string FilterText
		{
			get => _FilterText;
			set
			{
				if (Set(ref _FilterText, value))
				{
					PatternStrategy.Expression = _FilterText;
					UpdateSystemVarFilter();
				}
			}
		}

		public bool ShowPreview
		{
			get => _ShowPreview;
			set
			{
				if (Set(ref _ShowPreview, value))
				{
					// Re-evaluates the preview with the negated flag, the same argument
					// ParseExpression passes.
					PreviewTree.EvaluateCommand.Execute(!_ShowPreview);
				}
			}
		}

		public bool ShowPreviewValues
		{
			get => _ShowPreviewValues;
			set => Set(ref _ShowPreviewValues, value);
		}

		public bool ShowVariables
		{
			get => _ShowVariables;
			set
			{
				// Hiding the variable panel ends any live edit and removes its highlight.
				if (Set(ref _ShowVariables, value) && !_ShowVariables)
				{
					if (_SelectedVariable?.IsLiveUpdateEnabled == true)
					{
						_SelectedVariable.IsLiveUpdateEnabled = false;
						SelectedVariable = _AvailableVariables.FirstOrDefault(v => ReferenceEquals(v.PrimaryVariable, _SelectedVariable.PrimaryVariable));
						_RangeHighlighter.ClearLiveEditRange();
					}
				}
			}
		}

		public ExpressionPreviewTreeViewModel PreviewTree { get; }

		public SystemVariableViewModel SelectedVariable
		{
			get => _SelectedVariable;
			private set
			{
				var oldVariable = _SelectedVariable;

				// On a real change, the previous variable's parameters are reset.
				if (Set(ref _SelectedVariable, value))
				{
					oldVariable?.ResetVariableParameters();
				}
			}
		}

		public IHighlightingDefinition HighlightingDefinition { get; }

		public IAutoCompletionGenerator AutoCompletionGenerator { get; }

		public IDocumentRangeHighlighter RangeHighlighter => _RangeHighlighter;

		public ListCollectionView Variables { get; }

		public IMessenger Messenger => MessengerInstance;

		public Range Selection
		{
			get => _Editor.Selection;
			set
			{
				if (Set(() => _Editor.Selection, value))
				{
					// Looks for the bracket matching the character at the caret start. When one is
					// found, both positions are bolded; otherwise both bracket highlights are
					// removed.
					int index = ExpressionTreeHelper.FindMatchingBracket(_Editor.Expression, _Editor.Selection.Start);

					if (index > -1)
					{
						_RangeHighlighter.SetMatchingBrackets(_Editor.Selection.Start, index);
					}
					else
					{
						_RangeHighlighter.ClearMatchingBrackets();
					}
				}
			}
		}

		public Range? SelectedNodeRange
		{
			get
			{
				// Prefers the selected node and falls back to its function node. The result is
				// null for an empty function.
				if (!_Editor.IsEmptyFunction && _Editor.SelectedNode != null)
					return ExpressionTreeHelper.NodeToRange(_Editor.SelectedNode);
				else if (!_Editor.IsEmptyFunction && _Editor.SelectedFunctionNode != null)
					return ExpressionTreeHelper.NodeToRange(_Editor.SelectedFunctionNode);
				else return null;
			}
		}

		public Range? MarkedRange
		{
			get => _MarkedRange;
			set
			{
				if (Set(ref _MarkedRange, value))
				{
					if (_MarkedRange.HasValue)
						_RangeHighlighter.SetMarkerRange(_MarkedRange.Value);
					else
						_RangeHighlighter.ClearMarkerRange();
				}
			}
		}

		public bool HasInvalidExpression
		{
			get => _HasInvalidExpression;
			private set => Set(ref _HasInvalidExpression, value);
		}

		public bool ExpectedWritableVariable
		{
			get => _ExpectedWritableVariable;
			private set => Set(ref _ExpectedWritableVariable, value);
		}

		public bool HasNodeSelected
		{
			get => _HasNodeSelected;
			private set
			{
				if (Set(ref _HasNodeSelected, value))
				{
					// The toggle command's availability and SelectedNodeRange both depend on the
					// selected node, so both are refreshed here.
					ToggleEditSelectedVariableCommand.Refresh();
					RaisePropertyChanged(nameof(SelectedNodeRange));
				}
			}
		}

		#region Persistent properties

		/// <summary>
		/// Both widths are static, so every instance shares the last values set within the process.
		/// </summary>
		public double VariablePanelWidth { get => _VariablePanelWidth; set => Set(ref _VariablePanelWidth, value); }
		private static double _VariablePanelWidth = 350;

		public double PreviewPanelWidth { get => _PreviewPanelWidth; set => Set(ref _PreviewPanelWidth, value); }
		private static double _PreviewPanelWidth = 250;

		#endregion

		#endregion

		#region private fields

		private readonly NodeHighlighter _RangeHighlighter = new NodeHighlighter();
		/// <summary>
		/// Created at declaration so it exists before the constructor subscribes to it.
		/// </summary>
		private readonly SystemVariableExpressionEditor _Editor = new SystemVariableExpressionEditor();
		private readonly IDisposable _ReactiveSubscriptions;
		private readonly ObservableCollection<SystemVariableViewModel> _AvailableVariables = new ObservableCollection<SystemVariableViewModel>();
		private readonly ISystemVarCollectionProvider _SystemVarProvider;
		private readonly CategoryManager _CategoryManager = new CategoryManager();
		private readonly object _UserData;
		private readonly FormatInformations _FormatInformation;

		private string _FilterText;
		private SystemVariableViewModel _SelectedVariable;
		private bool _ShowVariables = true;
		/// <summary>
		/// Null means no text filter; only the writable-only check then applies.
		/// </summary>
		private Func<SystemVariableViewModel, bool> _SystemVarFilter;
		private ISystemVarCollection _SystemVars;
		private bool _ShowOnlyWritableVariables;
		private bool _IsUpdating;
		private bool _HasInvalidExpression;
		private bool _HasNodeSelected;
		private bool _ShowPreview;
		private bool _ShowPreviewValues;
		private bool _ExpectedWritableVariable;
		private bool _HasTree;
		private Range? _MarkedRange;
		/// <summary>
		/// Set by the first Expression change, which parses immediately instead of waiting for the
		/// throttle.
		/// </summary>
		private bool _IsInitialized;

		#endregion
	}
}
