/*
 * Backs the property-grid editing of one label data condition: a grouped, sorted list of condition
 * types, one formula editor per numeric or string argument, and style editors that switch
 * individual target-format properties on or off. Argument and style editors use connectors that
 * read from every condition in base.Model.Values and write the same value back to each. Choosing a
 * condition type clears the other choices and asks ConditionEntry to replace the condition with an
 * instance of that type.
 */
using Antlr.Runtime.Tree;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class LabelDataConditionViewModel : PropertyViewModelBase<LabelDataCondition>
	{
		/// <summary>
		/// Wraps a style editor with an IsEnabled flag that adds or removes the mapped property
		/// name in the Properties of every target format behind the connector.
		/// </summary>
		public class SelectableEditorViewModel : EditorViewModel
		{
			/// <summary>
			/// Maps editor invariant names to the names kept in ConditionTargetFormat.Properties;
			/// the constructor indexes it directly, so any other editor name throws
			/// KeyNotFoundException.
			/// </summary>
			private static readonly IDictionary<string, string> TranslationMap = new Dictionary<string, string>
			{
				{ "ResultingFont", "Font" },
				{ "ResultingBackground", "BackgroundBrush" },
				{ "ResultingBackgroundStyle", "BackgroundStyle" }
			};

			private readonly IPropertyConnector<ConditionTargetFormat> _TargetFormatConnector;

			private readonly string _Property;

			private bool _IsEnabled;

			public bool IsEnabled
			{
				get
				{
					return _IsEnabled;
				}
				set
				{
					// Set returns false for an unchanged value, so repeated assignments raise no
					// connector notifications.
					if (Set(ref _IsEnabled, value, "IsEnabled"))
					{
						// Every format's Properties is changed between FirePropertyChanging and
						// FirePropertyChanged, with NotifyBase called before the changed event.
						_TargetFormatConnector.FirePropertyChanging();
						foreach (ConditionTargetFormat item in _TargetFormatConnector.Values)
						{
							if (_IsEnabled)
							{
								item.Properties.Add(_Property);
							}
							else
							{
								item.Properties.Remove(_Property);
							}
						}
						_TargetFormatConnector.NotifyBase();
						_TargetFormatConnector.FirePropertyChanged();
					}
				}
			}

			public SelectableEditorViewModel(EditorDescriptor editorDescriptor, IPropertyConnector<ConditionTargetFormat> targetFormatConnector)
				: base(editorDescriptor)
			{
				_TargetFormatConnector = targetFormatConnector;
				_Property = TranslationMap[base.Model.InvariantName];
				// Starts enabled only if every format already contains the property, so a mixed
				// multi-selection starts disabled; with no formats at all, All returns true.
				_IsEnabled = _TargetFormatConnector.Values.All((ConditionTargetFormat format) => format.Properties.Contains(_Property));
				editorDescriptor.Model.PropertyChanged += ModelOnPropertyChanged;
			}

			/// <summary>
			/// Any edit to the wrapped editor's model turns the style on, so changing a value also
			/// marks it as applied.
			/// </summary>
			private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				IsEnabled = true;
			}
		}

		public ICommand ApplyToAllCommand { get; }

		public ICommand RemoveCommand { get; }

		public ConditionalLabelDataFormatterViewModel.LabelDataConditionEntry ConditionEntry { get; }

		public IReadOnlyList<IEnumItemViewModel> AvailableConditionTypes { get; }

		public IReadOnlyList<EditorViewModel> ArgumentEditors { get; }

		public bool IsCommon => ConditionEntry.IsCommon;

		public string Name { get; }

		public IReadOnlyList<EditorViewModel> StyleEditors { get; }

		/// <summary>
		/// Checks only text the expression parser treats as plain; such text must parse with the
		/// invariant culture, so "1.5" fails here but passes ValidateDouble, while a formula is
		/// accepted as is.
		/// </summary>
		private static Predicate<string> ValidateInteger => delegate(string value)
		{
			if (IsPlainText(value))
			{
				int result;
				return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
			}
			return true;
		};

		private static Predicate<string> ValidateDouble => delegate(string value)
		{
			if (IsPlainText(value))
			{
				double result;
				return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			}
			return true;
		};

		public LabelDataConditionViewModel(ConditionalLabelDataFormatterViewModel.LabelDataConditionEntry conditionEntry)
			: base(conditionEntry.Connector)
		{
			ConditionEntry = conditionEntry;
			RemoveCommand = new RelayCommand(conditionEntry.Remove, false);
			ApplyToAllCommand = new RelayCommand(ExecuteApplyToAll, false);
			// The first wrapped object, or null if it is not an Element, gives the context for
			// display names.
			Zenlelio.WELVIREL.NGPS.Element.Element element = base.Model.GetWrappedObjects(-1).FirstOrDefault() as Zenlelio.WELVIREL.NGPS.Element.Element;
			Name = base.Model.Value.GetDisplayName(element);
			AvailableConditionTypes = CreateConditionTypes(element).ToList();
			ArgumentEditors = CreateArgumentEditors();
			StyleEditors = CreateStyleEditors();
		}

		private IReadOnlyList<EditorViewModel> CreateArgumentEditors()
		{
			List<EditorViewModel> list = new List<EditorViewModel>(2);
			SystemVarDataType[] array = base.Model.Value.ArgumentTypes.ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				SystemVarDataType systemVarDataType = array[i];
				EditorViewModel item;
				switch (systemVarDataType.TypeId)
				{
				// Real and Int share one editor; the double validator is used only when the type
				// equals SystemVarDataType.Double, otherwise the integer one.
				case SystemVarDataTypeId.Real:
				case SystemVarDataTypeId.Int:
				{
					FormulaPropertyViewModel model = new FormulaPropertyViewModel(ConnectToArgument<string>(i), new FormulaPropertyMetadata
					{
						CommitBehavior = CommitBehavior.OnFocusLost,
						HasMultilineSupport = true,
						AutoGrow = true,
						Validator = ((systemVarDataType == SystemVarDataType.Double) ? ValidateDouble : ValidateInteger),
						FallbackValue = "0"
					});
					item = new EditorViewModel(model, "Argument", "Argument");
					break;
				}
				case SystemVarDataTypeId.String:
				{
					FormulaPropertyViewModel model = new FormulaPropertyViewModel(ConnectToArgument<string>(i), new FormulaPropertyMetadata
					{
						HasMultilineSupport = true,
						AutoGrow = true
					});
					item = new EditorViewModel(model, "Argument", "Argument");
					break;
				}
				// Other argument types get no editor, but ConnectToArgument still receives the
				// original index i, so each editor stays bound to its own argument.
				default:
					continue;
				}
				list.Add(item);
			}
			return list;
		}

		private IReadOnlyList<EditorViewModel> CreateStyleEditors()
		{
			// Reads each condition's TargetFormat and, when set, gives every condition the same
			// value.
			UniversalPropertyConnector<ConditionTargetFormat, LabelDataCondition> targetFormatConnector = new UniversalPropertyConnector<ConditionTargetFormat, LabelDataCondition>((IPropertyConnector<LabelDataCondition> _) => from condition in base.Model.Values
				select condition.TargetFormat, delegate(IPropertyConnector<LabelDataCondition> _, ConditionTargetFormat value)
			{
				base.Model.Values.ForEach(delegate(LabelDataCondition condition)
				{
					condition.TargetFormat = value;
				});
			}, base.Model);
			// Each descriptor produced from the target format's properties is wrapped in a
			// SelectableEditorViewModel that shares this one connector.
			return new EditorSet(DefaultPropertyParser.MakeEditorsFromProperties(targetFormatConnector), EditorSet.Options.FirstOnly, (EditorDescriptor descriptor, EditorViewModel _) => new SelectableEditorViewModel(descriptor, targetFormatConnector));
		}

		private void ExecuteApplyToAll()
		{
			ConditionEntry.ApplyToAllFormatters();
		}

		/// <summary>
		/// IsCommon is computed from ConditionEntry, so it is raised after the refresh that may
		/// change it.
		/// </summary>
		public void RefreshCondition()
		{
			ConditionEntry.Refresh();
			RaisePropertyChanged("IsCommon");
		}

		/// <summary>
		/// Treats an expression as plain text when it parses to no children or only to quote and
		/// string nodes; a parse exception also counts as plain, so the numeric validators then
		/// reject malformed text through TryParse.
		/// </summary>
		private static bool IsPlainText(string expression)
		{
			try
			{
				CommonAcceptingNode commonAcceptingNode = SystemExpressionEngine.ThreadInstance.Parse(expression, true);
				return commonAcceptingNode.Children == null || commonAcceptingNode.ChildCount == 0 || commonAcceptingNode.Children.All((ITree child) => child is AcceptingFreeQuoteNode || child is AcceptingStringNode);
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Reads the argument at argumentIndex from each condition cast to T, which throws if an
		/// argument is not a T; the setter writes to every condition and then calls NotifyBase.
		/// </summary>
		private UniversalPropertyConnector<T, LabelDataCondition> ConnectToArgument<T>(int argumentIndex)
		{
			return new UniversalPropertyConnector<T, LabelDataCondition>((IPropertyConnector<LabelDataCondition> _) => from condition in base.Model.Values
				select (T)condition.Arguments[argumentIndex], delegate(IPropertyConnector<LabelDataCondition> _, T value)
			{
				base.Model.Values.ForEach(delegate(LabelDataCondition condition)
				{
					condition.Arguments[argumentIndex] = value;
				});
				base.Model.NotifyBase();
			}, base.Model, true);
		}

		/// <summary>
		/// Lazy iterator; the constructor materialises it with ToList, so each item is created and
		/// subscribed once and selection handling works on that same list.
		/// </summary>
		private IEnumerable<IEnumItemViewModel> CreateConditionTypes(Zenlelio.WELVIREL.NGPS.Element.Element element)
		{
			Type selectedValue = base.Model.Value.GetType();
			// Groups are ordered by category value, items within a group by display name using the
			// current culture.
			foreach (IGrouping<LabelDataConditionCategory, LabelDataCondition> item in ConditionEntry.AvailableConditions.GroupBy(delegate(LabelDataCondition c)
			{
				return c.Category;
			}).OrderBy(delegate(IGrouping<LabelDataConditionCategory, LabelDataCondition> g)
			{
				return g.Key;
			}))
			{
				// The group label is the localized resource for the category's enum name.
				string group = ResourceHelper.Get<LabelDataConditionCategory>(item.Key.ToString());

				foreach (LabelDataCondition item2 in item.OrderBy(delegate(LabelDataCondition c)
				{
					return c.GetDisplayName(element);
				}, StringComparer.CurrentCulture))
				{
					// Only the item whose type matches the current condition starts selected.
					EnumItemViewModel enumItemViewModel = new EnumItemViewModel(item2.GetType(), item2.GetDisplayName(element), null, null, group, selectedValue == item2.GetType());
					enumItemViewModel.PropertyChanged += ConditionTypeItem_OnPropertyChanged;
					yield return enumItemViewModel;
				}
			}
		}

		private void ConditionTypeItem_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsSelected changes are handled; other property changes are ignored.
			if (!(e.PropertyName != "IsSelected"))
			{
				IEnumItemViewModel item = (IEnumItemViewModel)sender;
				if (item.IsSelected)
				{
					// Deselecting the others raises their IsSelected events with false, which the
					// check above ignores, so this does not recurse.
					AvailableConditionTypes.Where((IEnumItemViewModel entry) => entry != item).ForEach(delegate(IEnumItemViewModel entry)
					{
						entry.IsSelected = false;
					});
					// Item.Model holds the condition type passed to EnumItemViewModel, which
					// ConditionEntry uses to replace the condition.
					ConditionEntry.Replace((Type)item.Model);
				}
			}
		}
	}
}
