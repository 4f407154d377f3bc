/*
 * A modal WinForms dialog lets the user choose how characteristics and measurements are sorted for
 * one or more data binding sources. Initialize fills the combo boxes from the inspection plan
 * configuration and reads the first source's current comparers to preselect options. It also
 * builds the entity list used for custom ordering. Combo selections check their matching radio
 * button, and radio changes rerun UpdateUI to enable or disable dependent controls. When the form
 * closes with OK, OnClosed builds new comparers from the controls and passes a cloned binding for
 * each source to the caller's handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;
using Common;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using TabControl = Zenlelio.WELVIREL.Controls.TabControl;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	public class AdvancedComparerDialog : Form
	{
		#region Members

		/// <summary>
		/// Only the first entry is read to preselect options, but every entry receives the new
		/// comparers on OK.
		/// </summary>
		private IReadOnlyList<IDataBindingSource> _Sources;
		private RadioButton _ToleranceUsageRadioButton;
		private RadioButton _NoSorting_RadioButton;
		private RadioButton _Descending_RadioButton;
		private RadioButton _Ascending_RadioButton;
		private ImageComboBox _StatisticalValueComboBox;
		private CheckBox _LastMeasurementOnly_Checkbox;
		private ImageComboBox _CharacteristicAttributeComboBox;
		private RadioButton _ChAttributeRadioButton;
		private System.ComponentModel.IContainer components;
		private Button _CancelFilterButton;
		private Button _ApplyFilterButton;
		private Panel panel1;
		private TabControl _TabControl;
		private TabPage _CharacteristicComparer_TabPage;
		private TabPage _MeasurementComparer_TabPage;
		private RadioButton _DefaultSortingRadioButton;
		private RadioButton _MeasurementAttributeRadioButton;
		private ImageComboBox _MeasurementAttributeComboBox;
		private Panel panel2;
		private RadioButton _AscendingMeas_RadioButton;
		private RadioButton _DescendingMeas_RadioButton;
		private ImageList _ImageList;
		private RadioButton _MeasToleranceUsageRadioButton;
		private RadioButton _MeasurementValueAttributeRadioButton;
		private RadioButton _ChMeasurementValueAttributeRadioButton;
		private ImageComboBox _CharacteristicMeasurementValueAttributeComboBox;
		private ImageComboBox _MeasurementValueAttributeComboBox;
		private Button _SelectCustomSortOrder;
		private RadioButton _CustomOrderRadioButton;
		private RadioButton _StatisticalValueRadioButton;
		private ToolTip _ToolTip;
		/// <summary>
		/// Entities in the order used for custom sorting: built in Initialize, replaced by the
		/// custom order dialog, and turned into paths by GetCharacteristicComparer.
		/// </summary>
		private IList<IInspectionPlanEntity> _OrderedEntityList;
		private RadioButton _OutOfLimitRadioButton;
		private ImageComboBox _OutOfLimitComboBox;
		private DataProvider _Provider;
		private IInstanceResolver _InstanceResolver;
		/// <summary>
		/// May be null, in which case ChangeDataBinding does nothing.
		/// </summary>
		private Action<IDataBindingSource, DataBinding.DataBinding> _ChangeDataBindingHandler;

		#endregion

		public AdvancedComparerDialog()
		{
			InitializeComponent();
			this.ApplyDefaultControlFont();
		}

		/// <summary>
		/// Provider, resolver and sources must be non-null, and sources must hold at least one
		/// entry because _Sources[0] is read unguarded; the handler may be null.
		/// </summary>
		public void Initialize(DataProvider provider, IInstanceResolver instanceResolver, IReadOnlyList<IDataBindingSource> sources, Action<IDataBindingSource, DataBinding.DataBinding> changeDataBindingHandler)
		{
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
			_Provider = provider ?? throw new ArgumentNullException(nameof(provider));
			_Sources = sources ?? throw new ArgumentNullException(nameof(sources));
			_ChangeDataBindingHandler = changeDataBindingHandler;

			_CharacteristicAttributeComboBox.Items.Clear();
			// Attribute items are added only while the service is connected; otherwise the combo
			// stays empty and GetCharacteristicComparer skips the attribute option because
			// SelectedValue is null.
			if (provider.InspectionPlanService.IsConnected)
			{
				foreach (var attribute in provider.InspectionPlanService.Configuration.CharacteristicAttributes.OrderBy(a => a.Description))
				{
					_CharacteristicAttributeComboBox.Items.Add(new ImageComboBoxItem(attribute.Description, (int)attribute.Key));
				}

				// The handler is detached while the default is chosen, so preselecting an item
				// does not check the attribute radio button; it is reattached right after.
				_CharacteristicAttributeComboBox.SelectedIndexChanged -= CharacteristicAttributeComboBox_SelectedIndexChanged;
				// Key 2001 is preselected when the configuration knows it; otherwise the first
				// item is.
				if (provider.InspectionPlanService.Configuration.IsCharacteristicKey((ushort)2001))
				{
					_CharacteristicAttributeComboBox.SelectedValue = 2001;
				}
				else
				{
					_CharacteristicAttributeComboBox.SelectedIndex = 0;
				}
				_CharacteristicAttributeComboBox.SelectedIndexChanged += CharacteristicAttributeComboBox_SelectedIndexChanged;
			}

			var items = new List<ImageComboBoxItem>();
			// Each enum value is shown with its localized text, while the stored value stays the
			// enum itself so GetCharacteristicComparer can cast SelectedValue back to
			// StatisticsFunctionKey.
			var converter = new LocalizableEnumConverter(typeof(StatisticsFunctionKey));
			foreach (StatisticsFunctionKey key in Enum.GetValues(typeof(StatisticsFunctionKey)))
			{
				items.Add(new ImageComboBoxItem(converter.ConvertToString(key), key));
			}
			_StatisticalValueComboBox.Items.AddRange(items.ToArray());
			// The handler stays attached here; the radio states set further down from the current
			// comparer come after this assignment.
			_StatisticalValueComboBox.SelectedValue = default(StatisticsFunctionKey);

			_MeasurementAttributeComboBox.Items.Clear();
			if (provider.InspectionPlanService.IsConnected)
			{
				foreach (var attribute in provider.InspectionPlanService.Configuration.MeasurementAttributes.OrderBy(a => a.Description))
				{
					_MeasurementAttributeComboBox.Items.Add(new ImageComboBoxItem(attribute.Description, (int)attribute.Key));
				}
				_MeasurementAttributeComboBox.SelectedIndexChanged -= MeasurementAttributeComboBox_SelectedIndexChanged;
				// Key 4 is preselected when the configuration knows it; otherwise the first item
				// is.
				if (provider.InspectionPlanService.Configuration.IsMeasurementKey((ushort)4))
				{
					_MeasurementAttributeComboBox.SelectedValue = 4;
				}
				else
				{
					_MeasurementAttributeComboBox.SelectedIndex = 0;
				}
				_MeasurementAttributeComboBox.SelectedIndexChanged += MeasurementAttributeComboBox_SelectedIndexChanged;
			}

			_MeasurementValueAttributeComboBox.Items.Clear();
			_CharacteristicMeasurementValueAttributeComboBox.Items.Clear();
			if (provider.InspectionPlanService.IsConnected)
			{
				// Both value attribute combos get identical items, one for the characteristic sort
				// and one for the measurement sort.
				foreach (var attribute in provider.InspectionPlanService.Configuration.ValueAttributes.OrderBy(a => a.Description))
				{
					_MeasurementValueAttributeComboBox.Items.Add(new ImageComboBoxItem(attribute.Description, (int)attribute.Key));
					_CharacteristicMeasurementValueAttributeComboBox.Items.Add(new ImageComboBoxItem(attribute.Description, (int)attribute.Key));
				}

				_MeasurementValueAttributeComboBox.SelectedIndexChanged -= MeasurementValueAttributeComboBox_SelectedIndexChanged;
				_MeasurementValueAttributeComboBox.SelectedIndex = 0;
				_MeasurementValueAttributeComboBox.SelectedIndexChanged += MeasurementValueAttributeComboBox_SelectedIndexChanged;

				_CharacteristicMeasurementValueAttributeComboBox.SelectedIndexChanged -= CharacteristicMeasurementValueAttributeComboBox_SelectedIndexChanged;
				_CharacteristicMeasurementValueAttributeComboBox.SelectedIndex = 0;
				_CharacteristicMeasurementValueAttributeComboBox.SelectedIndexChanged += CharacteristicMeasurementValueAttributeComboBox_SelectedIndexChanged;
			}

			_OutOfLimitComboBox.Items.Clear();
			// These comparers exist only to supply a description and a Limit value per item; the
			// combo stores the WellKnownToleranceLimits value, and GetCharacteristicComparer
			// builds a fresh comparer from it.
			var outOfLimitComparers = new[]
			{
				new OutOfToleranceLimitCharacteristicComparer(_Provider.SettingsService).Setup(WellKnownToleranceLimits.UpperAndLowerSpecification),
				new OutOfToleranceLimitCharacteristicComparer(_Provider.SettingsService).Setup(WellKnownToleranceLimits.LowerSpecification),
				new OutOfToleranceLimitCharacteristicComparer(_Provider.SettingsService).Setup(WellKnownToleranceLimits.LowerControl),
				new OutOfToleranceLimitCharacteristicComparer(_Provider.SettingsService).Setup(WellKnownToleranceLimits.UpperControl)
			};
			_OutOfLimitComboBox.Items.AddRange(outOfLimitComparers
				.Select(f => new ImageComboBoxItem(f.GetLimitDescription(), f.Limit))
				.ToArray());

			// Only the first source's binding drives the preselection.
			if (_Sources[0].DataBinding.CharacteristicComparer != null)
			{
				switch (_Sources[0].DataBinding.CharacteristicComparer)
				{
					// For a custom order, the saved paths are resolved to entities and passed
					// through FilterNull before use.
					case CustomCharacteristicComparer comparer:
						_CustomOrderRadioButton.Checked = true;
						_OrderedEntityList = comparer.OrderedPaths
							.Select(s => provider.InspectionPlanService.GetEntity(s))
							.FilterNull()
							.ToList();
						break;
					case ToleranceUsageMultiCharacteristicComparer _:
						_ToleranceUsageRadioButton.Checked = true;
						break;
					case StatisticalValueMultiCharacteristicComparer comparer:
						_StatisticalValueRadioButton.Checked = true;
						_StatisticalValueComboBox.SelectedValue = comparer.Function;
						break;
					case CharacteristicAttributeCharacteristicComparer comparer:
						_ChAttributeRadioButton.Checked = true;
						_CharacteristicAttributeComboBox.SelectedValue = comparer.Key;
						break;
					case MeasurementValueAttributeCharacteristicsComparer comparer:
						_ChMeasurementValueAttributeRadioButton.Checked = true;
						_CharacteristicMeasurementValueAttributeComboBox.SelectedValue = comparer.Key;
						break;
					case OutOfToleranceLimitCharacteristicComparer comparer:
						_OutOfLimitRadioButton.Checked = true;
						_OutOfLimitComboBox.SelectedValue = comparer.Limit;
						break;
				}
				// Direction and data source are restored for whichever comparer is present, even
				// one matched by no case above.
				_Ascending_RadioButton.Checked = _Sources[0].DataBinding.CharacteristicComparer.SortOrder == ListSortDirection.Ascending;
				_LastMeasurementOnly_Checkbox.Checked = _Sources[0].DataBinding.CharacteristicComparer.DataSource == DataSourceType.LastMeasurement;
			}
			else
			{
				_NoSorting_RadioButton.Checked = true;
			}

			// All entities of the first source, in the order given by
			// InspectionPlanEntityComparer.Default; this is the custom order's starting point.
			var allEntities = provider.DataBindingService.GetEntities(_Sources[0]).OrderBy(e => e, InspectionPlanEntityComparer.Default).ToList();
			// Without a saved custom order, the default order is used as is.
			if (_OrderedEntityList == null || _OrderedEntityList.Count == 0)
			{
				_OrderedEntityList = allEntities;
			}
			else
			{
				// Saved entities still present keep their saved order and are followed by new
				// entities in default order, while saved ones no longer present are dropped; saved
				// [C, A] with all [A, B, C, D] gives [C, A, B, D].
				var sortedEntities = _OrderedEntityList.Intersect(allEntities);
				var notSortedEntities = allEntities.Except(_OrderedEntityList);
				_OrderedEntityList = sortedEntities.Concat(notSortedEntities).ToList();
			}

			if (_Sources[0].DataBinding.MeasurementComparer != null)
			{
				switch (_Sources[0].DataBinding.MeasurementComparer)
				{
					case MeasurementAttributeComparer comparer:
						_MeasurementAttributeRadioButton.Checked = true;
						_MeasurementAttributeComboBox.SelectedValue = comparer.Key;
						break;
					case MeasurementValueAttributeComparer comparer:
						_MeasurementValueAttributeRadioButton.Checked = true;
						_MeasurementValueAttributeComboBox.SelectedValue = comparer.Key;
						break;
					case ToleranceUsageMeasurementComparer _:
						_MeasToleranceUsageRadioButton.Checked = true;
						break;
				}
				_AscendingMeas_RadioButton.Checked = _Sources[0].DataBinding.MeasurementComparer.SortOrder == ListSortDirection.Ascending;
			}
			else
			{
				_DefaultSortingRadioButton.Checked = true;
			}

			// Called explicitly because several radio buttons checked above have no CheckedChanged
			// handler.
			UpdateUI();

			// Opens on the measurement tab when an option other than default sorting is checked
			// there.
			if(!_DefaultSortingRadioButton.Checked)
				_TabControl.SelectedTab = _MeasurementComparer_TabPage;

		}

		/// <summary>
		/// Keeps dependent controls consistent with the checked options; reached from Initialize
		/// and from every wired radio change.
		/// </summary>
		private void UpdateUI()
		{
			_StatisticalValueComboBox.Enabled = _StatisticalValueRadioButton.Checked;
			// Direction and last-measurement controls only apply to comparer-based sorting, so
			// they are disabled for no sorting and custom order.
			_Descending_RadioButton.Enabled = _Ascending_RadioButton.Enabled = _LastMeasurementOnly_Checkbox.Enabled = !_NoSorting_RadioButton.Checked && !_CustomOrderRadioButton.Checked;
			if (_CustomOrderRadioButton.Checked)
			{
				// Custom order forces ascending, so GetCharacteristicComparer writes Ascending for
				// it.
				_Ascending_RadioButton.Checked = true;
				_Descending_RadioButton.Checked = false;
			}
			_DescendingMeas_RadioButton.Enabled = _AscendingMeas_RadioButton.Enabled = !_DefaultSortingRadioButton.Checked;
			// The custom order dialog needs at least one entity to arrange.
			_SelectCustomSortOrder.Enabled = _OrderedEntityList != null && _OrderedEntityList.Count > 0;
		}

		/// <summary>
		/// Builds a new comparer from the checked option, or returns null for no sorting or an
		/// attribute option with nothing selected; null leaves the binding without a characteristic
		/// sort.
		/// </summary>
		private MultiCharacteristicComparer GetCharacteristicComparer()
		{
			MultiCharacteristicComparer comparer = null;
			if (_CustomOrderRadioButton.Checked)
			{
				// The comparer keeps the entity paths in the current list order.
				comparer = CustomCharacteristicComparer.Create(_OrderedEntityList.Select(e => e.Path));
			}
			else if (_ToleranceUsageRadioButton.Checked)
			{
				comparer = new ToleranceUsageMultiCharacteristicComparer();
			}
			else if (_StatisticalValueRadioButton.Checked)
			{
				comparer = new StatisticalValueMultiCharacteristicComparer
				{
					Function = (StatisticsFunctionKey)_StatisticalValueComboBox.SelectedValue
				};
			}
			else if (_ChAttributeRadioButton.Checked && _CharacteristicAttributeComboBox.SelectedValue != null)
			{
				comparer = new CharacteristicAttributeCharacteristicComparer
				{
					Key = (int)_CharacteristicAttributeComboBox.SelectedValue
				};
			}
			else if (_ChMeasurementValueAttributeRadioButton.Checked && _CharacteristicMeasurementValueAttributeComboBox.SelectedValue != null)
			{
				comparer = new MeasurementValueAttributeCharacteristicsComparer
				{
					Key = (int)_CharacteristicMeasurementValueAttributeComboBox.SelectedValue
				};
			}
			else if (_OutOfLimitRadioButton.Checked && _OutOfLimitComboBox.SelectedValue != null)
			{
				comparer = new OutOfToleranceLimitCharacteristicComparer(_Provider.SettingsService)
					.Setup((WellKnownToleranceLimits)_OutOfLimitComboBox.SelectedValue);
			}

			if (comparer != null)
			{
				// Direction and data source are applied to whichever comparer was built.
				comparer.SortOrder = _Ascending_RadioButton.Checked ? ListSortDirection.Ascending : ListSortDirection.Descending;
				comparer.DataSource = _LastMeasurementOnly_Checkbox.Checked ? DataSourceType.LastMeasurement : DataSourceType.AllFetchedMeasurements;
			}
			return comparer;
		}

		/// <summary>
		/// Returns null for default sorting or an attribute option with nothing selected; the
		/// comparers receive the provider services they need.
		/// </summary>
		private MeasurementComparer GetMeasurementComparer()
		{
			MeasurementComparer comparer = null;
			if (_MeasurementAttributeRadioButton.Checked && _MeasurementAttributeComboBox.SelectedValue != null)
			{
				comparer = new MeasurementAttributeComparer(_Provider.InspectionPlanService)
				{
					Key = (int)_MeasurementAttributeComboBox.SelectedValue
				};
			}
			else if (_MeasurementValueAttributeRadioButton.Checked && _MeasurementValueAttributeComboBox.SelectedValue != null)
			{
				comparer = new MeasurementValueAttributeComparer(_Provider.DataBindingService)
				{
					Key = (int)_MeasurementValueAttributeComboBox.SelectedValue
				};
			}
			else if (_MeasToleranceUsageRadioButton.Checked)
			{
				comparer = new ToleranceUsageMeasurementComparer(_Provider.DataBindingService, _Provider.SettingsService);
			}

			if (comparer != null)
			{
				comparer.SortOrder = _AscendingMeas_RadioButton.Checked ? ListSortDirection.Ascending : ListSortDirection.Descending;
			}

			return comparer;
		}

		#region GUI-Events

		/// <summary>
		/// Wired to the radio buttons that have a CheckedChanged handler.
		/// </summary>
		private void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		/// <summary>
		/// Picking an item selects the option the combo belongs to.
		/// </summary>
		private void CharacteristicAttributeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_ChAttributeRadioButton.Checked = true;
		}

		private void CharacteristicMeasurementValueAttributeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_ChMeasurementValueAttributeRadioButton.Checked = true;
		}

		private void StatisticalValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_StatisticalValueRadioButton.Checked = true;
		}

		private void MeasurementAttributeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_MeasurementAttributeRadioButton.Checked = true;
		}

		private void MeasurementValueAttributeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_MeasurementValueAttributeRadioButton.Checked = true;
		}

		private void SelectCustomSortOrder_Click(object sender, EventArgs e)
		{
			// The view model receives the current order, so the dialog opens with the merged list
			// from Initialize or the last accepted result.
			var viewModel = new CustomCharacteristicSortOrderViewModel(_Provider.InspectionPlanService, _Provider.RawDataService, _OrderedEntityList);
			var dialog = new CustomCharacteristicSortOrderDialog
			{
				DataContext = viewModel
			};
			// Makes this WinForms form the owner of the WPF dialog, so the dialog stays tied to
			// it.
			new WindowInteropHelper(dialog).Owner = Handle;
			// ShowDialog returns a nullable bool, so only an explicit true counts as accepted;
			// cancelling keeps the previous order.
			if (dialog.ShowDialog() == true)
			{
				_OrderedEntityList = ((CustomCharacteristicSortOrderViewModel)dialog.DataContext).Result;
				_CustomOrderRadioButton.Checked = true;
			}

			// Runs whether or not the dialog was accepted.
			viewModel.Cleanup();
		}
		#endregion

		/// <summary>
		/// Applies the choice after the form closes; a dialog that was never initialized or was not
		/// closed with OK changes nothing.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (_Sources == null || DialogResult != DialogResult.OK)
			{
				return;
			}

			// Each source gets a clone of its own binding with both comparers replaced, built
			// fresh per source, and the clone goes to the handler.
			foreach (var source in _Sources)
			{
				var newDataBinding = source.DataBinding.Clone(_InstanceResolver);
				newDataBinding.CharacteristicComparer = GetCharacteristicComparer();
				newDataBinding.MeasurementComparer = GetMeasurementComparer();
				ChangeDataBinding(source, newDataBinding);
			}
		}

		/// <summary>
		/// With no handler the new binding is dropped.
		/// </summary>
		private void ChangeDataBinding(IDataBindingSource source, DataBinding.DataBinding newDataBindings)
		{
			_ChangeDataBindingHandler?.Invoke(source, newDataBindings);
		}
		
		#region Designer

		/// <summary>
		/// Radio buttons directly on a tab page form one exclusive group, while panel1 and panel2
		/// hold the direction buttons as separate groups. No sorting, descending, default sorting
		/// and descending measurement start checked until Initialize overrides them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedComparerDialog));
			this._CharacteristicAttributeComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._ChAttributeRadioButton = new System.Windows.Forms.RadioButton();
			this._LastMeasurementOnly_Checkbox = new System.Windows.Forms.CheckBox();
			this._StatisticalValueComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._StatisticalValueRadioButton = new System.Windows.Forms.RadioButton();
			this._ToleranceUsageRadioButton = new System.Windows.Forms.RadioButton();
			this._NoSorting_RadioButton = new System.Windows.Forms.RadioButton();
			this._Descending_RadioButton = new System.Windows.Forms.RadioButton();
			this._Ascending_RadioButton = new System.Windows.Forms.RadioButton();
			this._CancelFilterButton = new System.Windows.Forms.Button();
			this._ApplyFilterButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this._TabControl = new Zenlelio.WELVIREL.Controls.TabControl();
			this._CharacteristicComparer_TabPage = new System.Windows.Forms.TabPage();
			this._OutOfLimitRadioButton = new System.Windows.Forms.RadioButton();
			this._OutOfLimitComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._SelectCustomSortOrder = new System.Windows.Forms.Button();
			this._CustomOrderRadioButton = new System.Windows.Forms.RadioButton();
			this._ChMeasurementValueAttributeRadioButton = new System.Windows.Forms.RadioButton();
			this._CharacteristicMeasurementValueAttributeComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._MeasurementComparer_TabPage = new System.Windows.Forms.TabPage();
			this._MeasurementValueAttributeRadioButton = new System.Windows.Forms.RadioButton();
			this._MeasurementValueAttributeComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._MeasToleranceUsageRadioButton = new System.Windows.Forms.RadioButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this._AscendingMeas_RadioButton = new System.Windows.Forms.RadioButton();
			this._DescendingMeas_RadioButton = new System.Windows.Forms.RadioButton();
			this._DefaultSortingRadioButton = new System.Windows.Forms.RadioButton();
			this._MeasurementAttributeRadioButton = new System.Windows.Forms.RadioButton();
			this._MeasurementAttributeComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
			this._ImageList = new System.Windows.Forms.ImageList(this.components);
			this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panel1.SuspendLayout();
			this._TabControl.SuspendLayout();
			this._CharacteristicComparer_TabPage.SuspendLayout();
			this._MeasurementComparer_TabPage.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _CharacteristicAttributeComboBox
			// 
			resources.ApplyResources(this._CharacteristicAttributeComboBox, "_CharacteristicAttributeComboBox");
			this._CharacteristicAttributeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._CharacteristicAttributeComboBox.Name = "_CharacteristicAttributeComboBox";
			this._ToolTip.SetToolTip(this._CharacteristicAttributeComboBox, resources.GetString("_CharacteristicAttributeComboBox.ToolTip"));
			this._CharacteristicAttributeComboBox.SelectedIndexChanged += new System.EventHandler(this.CharacteristicAttributeComboBox_SelectedIndexChanged);
			// 
			// _ChAttributeRadioButton
			// 
			resources.ApplyResources(this._ChAttributeRadioButton, "_ChAttributeRadioButton");
			this._ChAttributeRadioButton.Name = "_ChAttributeRadioButton";
			this._ChAttributeRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._ChAttributeRadioButton, resources.GetString("_ChAttributeRadioButton.ToolTip"));
			this._ChAttributeRadioButton.UseVisualStyleBackColor = true;
			// 
			// _LastMeasurementOnly_Checkbox
			// 
			resources.ApplyResources(this._LastMeasurementOnly_Checkbox, "_LastMeasurementOnly_Checkbox");
			this._LastMeasurementOnly_Checkbox.Name = "_LastMeasurementOnly_Checkbox";
			this._ToolTip.SetToolTip(this._LastMeasurementOnly_Checkbox, resources.GetString("_LastMeasurementOnly_Checkbox.ToolTip"));
			this._LastMeasurementOnly_Checkbox.UseVisualStyleBackColor = true;
			// 
			// _StatisticalValueComboBox
			// 
			resources.ApplyResources(this._StatisticalValueComboBox, "_StatisticalValueComboBox");
			this._StatisticalValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._StatisticalValueComboBox.Name = "_StatisticalValueComboBox";
			this._ToolTip.SetToolTip(this._StatisticalValueComboBox, resources.GetString("_StatisticalValueComboBox.ToolTip"));
			this._StatisticalValueComboBox.SelectedIndexChanged += new System.EventHandler(this.StatisticalValueComboBox_SelectedIndexChanged);
			// 
			// _StatisticalValueRadioButton
			// 
			resources.ApplyResources(this._StatisticalValueRadioButton, "_StatisticalValueRadioButton");
			this._StatisticalValueRadioButton.Name = "_StatisticalValueRadioButton";
			this._StatisticalValueRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._StatisticalValueRadioButton, resources.GetString("_StatisticalValueRadioButton.ToolTip"));
			this._StatisticalValueRadioButton.UseVisualStyleBackColor = true;
			this._StatisticalValueRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _ToleranceUsageRadioButton
			// 
			resources.ApplyResources(this._ToleranceUsageRadioButton, "_ToleranceUsageRadioButton");
			this._ToleranceUsageRadioButton.Name = "_ToleranceUsageRadioButton";
			this._ToolTip.SetToolTip(this._ToleranceUsageRadioButton, resources.GetString("_ToleranceUsageRadioButton.ToolTip"));
			this._ToleranceUsageRadioButton.UseVisualStyleBackColor = true;
			this._ToleranceUsageRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _NoSorting_RadioButton
			// 
			resources.ApplyResources(this._NoSorting_RadioButton, "_NoSorting_RadioButton");
			this._NoSorting_RadioButton.Checked = true;
			this._NoSorting_RadioButton.Name = "_NoSorting_RadioButton";
			this._NoSorting_RadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._NoSorting_RadioButton, resources.GetString("_NoSorting_RadioButton.ToolTip"));
			this._NoSorting_RadioButton.UseVisualStyleBackColor = true;
			this._NoSorting_RadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _Descending_RadioButton
			// 
			resources.ApplyResources(this._Descending_RadioButton, "_Descending_RadioButton");
			this._Descending_RadioButton.Checked = true;
			this._Descending_RadioButton.Image = Icons16.arrow_down;
			this._Descending_RadioButton.Name = "_Descending_RadioButton";
			this._Descending_RadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._Descending_RadioButton, resources.GetString("_Descending_RadioButton.ToolTip"));
			this._Descending_RadioButton.UseVisualStyleBackColor = true;
			this._Descending_RadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _Ascending_RadioButton
			// 
			resources.ApplyResources(this._Ascending_RadioButton, "_Ascending_RadioButton");
			this._Ascending_RadioButton.Image = Icons16.arrow_up;
			this._Ascending_RadioButton.Name = "_Ascending_RadioButton";
			this._ToolTip.SetToolTip(this._Ascending_RadioButton, resources.GetString("_Ascending_RadioButton.ToolTip"));
			this._Ascending_RadioButton.UseVisualStyleBackColor = true;
			this._Ascending_RadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _CancelFilterButton
			// 
			resources.ApplyResources(this._CancelFilterButton, "_CancelFilterButton");
			this._CancelFilterButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._CancelFilterButton.Name = "_CancelFilterButton";
			this._ToolTip.SetToolTip(this._CancelFilterButton, resources.GetString("_CancelFilterButton.ToolTip"));
			this._CancelFilterButton.UseVisualStyleBackColor = true;
			// 
			// _ApplyFilterButton
			// 
			resources.ApplyResources(this._ApplyFilterButton, "_ApplyFilterButton");
			this._ApplyFilterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._ApplyFilterButton.Name = "_ApplyFilterButton";
			this._ToolTip.SetToolTip(this._ApplyFilterButton, resources.GetString("_ApplyFilterButton.ToolTip"));
			this._ApplyFilterButton.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this._Ascending_RadioButton);
			this.panel1.Controls.Add(this._Descending_RadioButton);
			this.panel1.Name = "panel1";
			this._ToolTip.SetToolTip(this.panel1, resources.GetString("panel1.ToolTip"));
			// 
			// _TabControl
			// 
			resources.ApplyResources(this._TabControl, "_TabControl");
			this._TabControl.Controls.Add(this._CharacteristicComparer_TabPage);
			this._TabControl.Controls.Add(this._MeasurementComparer_TabPage);
			this._TabControl.ImageList = this._ImageList;
			this._TabControl.Name = "_TabControl";
			this._TabControl.SelectedIndex = 0;
			this._ToolTip.SetToolTip(this._TabControl, resources.GetString("_TabControl.ToolTip"));
			// 
			// _CharacteristicComparer_TabPage
			// 
			resources.ApplyResources(this._CharacteristicComparer_TabPage, "_CharacteristicComparer_TabPage");
			this._CharacteristicComparer_TabPage.Controls.Add(this._OutOfLimitRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._OutOfLimitComboBox);
			this._CharacteristicComparer_TabPage.Controls.Add(this._SelectCustomSortOrder);
			this._CharacteristicComparer_TabPage.Controls.Add(this._CustomOrderRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._NoSorting_RadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._StatisticalValueRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._LastMeasurementOnly_Checkbox);
			this._CharacteristicComparer_TabPage.Controls.Add(this._ToleranceUsageRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._StatisticalValueComboBox);
			this._CharacteristicComparer_TabPage.Controls.Add(this._ChAttributeRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._CharacteristicAttributeComboBox);
			this._CharacteristicComparer_TabPage.Controls.Add(this.panel1);
			this._CharacteristicComparer_TabPage.Controls.Add(this._ChMeasurementValueAttributeRadioButton);
			this._CharacteristicComparer_TabPage.Controls.Add(this._CharacteristicMeasurementValueAttributeComboBox);
			this._CharacteristicComparer_TabPage.Name = "_CharacteristicComparer_TabPage";
			this._ToolTip.SetToolTip(this._CharacteristicComparer_TabPage, resources.GetString("_CharacteristicComparer_TabPage.ToolTip"));
			this._CharacteristicComparer_TabPage.UseVisualStyleBackColor = true;
			// 
			// _OutOfLimitRadioButton
			// 
			resources.ApplyResources(this._OutOfLimitRadioButton, "_OutOfLimitRadioButton");
			this._OutOfLimitRadioButton.Name = "_OutOfLimitRadioButton";
			this._OutOfLimitRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._OutOfLimitRadioButton, resources.GetString("_OutOfLimitRadioButton.ToolTip"));
			this._OutOfLimitRadioButton.UseVisualStyleBackColor = true;
			// 
			// _OutOfLimitComboBox
			// 
			resources.ApplyResources(this._OutOfLimitComboBox, "_OutOfLimitComboBox");
			this._OutOfLimitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._OutOfLimitComboBox.Name = "_OutOfLimitComboBox";
			this._ToolTip.SetToolTip(this._OutOfLimitComboBox, resources.GetString("_OutOfLimitComboBox.ToolTip"));
			// 
			// _SelectCustomSortOrder
			// 
			resources.ApplyResources(this._SelectCustomSortOrder, "_SelectCustomSortOrder");
			this._SelectCustomSortOrder.Name = "_SelectCustomSortOrder";
			this._ToolTip.SetToolTip(this._SelectCustomSortOrder, resources.GetString("_SelectCustomSortOrder.ToolTip"));
			this._SelectCustomSortOrder.UseVisualStyleBackColor = true;
			this._SelectCustomSortOrder.Click += new System.EventHandler(this.SelectCustomSortOrder_Click);
			// 
			// _CustomOrderRadioButton
			// 
			resources.ApplyResources(this._CustomOrderRadioButton, "_CustomOrderRadioButton");
			this._CustomOrderRadioButton.Name = "_CustomOrderRadioButton";
			this._ToolTip.SetToolTip(this._CustomOrderRadioButton, resources.GetString("_CustomOrderRadioButton.ToolTip"));
			this._CustomOrderRadioButton.UseVisualStyleBackColor = true;
			this._CustomOrderRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _ChMeasurementValueAttributeRadioButton
			// 
			resources.ApplyResources(this._ChMeasurementValueAttributeRadioButton, "_ChMeasurementValueAttributeRadioButton");
			this._ChMeasurementValueAttributeRadioButton.Name = "_ChMeasurementValueAttributeRadioButton";
			this._ChMeasurementValueAttributeRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._ChMeasurementValueAttributeRadioButton, resources.GetString("_ChMeasurementValueAttributeRadioButton.ToolTip"));
			this._ChMeasurementValueAttributeRadioButton.UseVisualStyleBackColor = true;
			// 
			// _CharacteristicMeasurementValueAttributeComboBox
			// 
			resources.ApplyResources(this._CharacteristicMeasurementValueAttributeComboBox, "_CharacteristicMeasurementValueAttributeComboBox");
			this._CharacteristicMeasurementValueAttributeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._CharacteristicMeasurementValueAttributeComboBox.Name = "_CharacteristicMeasurementValueAttributeComboBox";
			this._ToolTip.SetToolTip(this._CharacteristicMeasurementValueAttributeComboBox, resources.GetString("_CharacteristicMeasurementValueAttributeComboBox.ToolTip"));
			this._CharacteristicMeasurementValueAttributeComboBox.SelectedIndexChanged += new System.EventHandler(this.CharacteristicMeasurementValueAttributeComboBox_SelectedIndexChanged);
			// 
			// _MeasurementComparer_TabPage
			// 
			resources.ApplyResources(this._MeasurementComparer_TabPage, "_MeasurementComparer_TabPage");
			this._MeasurementComparer_TabPage.Controls.Add(this._MeasurementValueAttributeRadioButton);
			this._MeasurementComparer_TabPage.Controls.Add(this._MeasurementValueAttributeComboBox);
			this._MeasurementComparer_TabPage.Controls.Add(this._MeasToleranceUsageRadioButton);
			this._MeasurementComparer_TabPage.Controls.Add(this.panel2);
			this._MeasurementComparer_TabPage.Controls.Add(this._DefaultSortingRadioButton);
			this._MeasurementComparer_TabPage.Controls.Add(this._MeasurementAttributeRadioButton);
			this._MeasurementComparer_TabPage.Controls.Add(this._MeasurementAttributeComboBox);
			this._MeasurementComparer_TabPage.Name = "_MeasurementComparer_TabPage";
			this._ToolTip.SetToolTip(this._MeasurementComparer_TabPage, resources.GetString("_MeasurementComparer_TabPage.ToolTip"));
			this._MeasurementComparer_TabPage.UseVisualStyleBackColor = true;
			// 
			// _MeasurementValueAttributeRadioButton
			// 
			resources.ApplyResources(this._MeasurementValueAttributeRadioButton, "_MeasurementValueAttributeRadioButton");
			this._MeasurementValueAttributeRadioButton.Name = "_MeasurementValueAttributeRadioButton";
			this._MeasurementValueAttributeRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._MeasurementValueAttributeRadioButton, resources.GetString("_MeasurementValueAttributeRadioButton.ToolTip"));
			this._MeasurementValueAttributeRadioButton.UseVisualStyleBackColor = true;
			// 
			// _MeasurementValueAttributeComboBox
			// 
			resources.ApplyResources(this._MeasurementValueAttributeComboBox, "_MeasurementValueAttributeComboBox");
			this._MeasurementValueAttributeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._MeasurementValueAttributeComboBox.Name = "_MeasurementValueAttributeComboBox";
			this._ToolTip.SetToolTip(this._MeasurementValueAttributeComboBox, resources.GetString("_MeasurementValueAttributeComboBox.ToolTip"));
			this._MeasurementValueAttributeComboBox.SelectedIndexChanged += new System.EventHandler(this.MeasurementValueAttributeComboBox_SelectedIndexChanged);
			// 
			// _MeasToleranceUsageRadioButton
			// 
			resources.ApplyResources(this._MeasToleranceUsageRadioButton, "_MeasToleranceUsageRadioButton");
			this._MeasToleranceUsageRadioButton.Name = "_MeasToleranceUsageRadioButton";
			this._ToolTip.SetToolTip(this._MeasToleranceUsageRadioButton, resources.GetString("_MeasToleranceUsageRadioButton.ToolTip"));
			this._MeasToleranceUsageRadioButton.UseVisualStyleBackColor = true;
			this._MeasToleranceUsageRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this._AscendingMeas_RadioButton);
			this.panel2.Controls.Add(this._DescendingMeas_RadioButton);
			this.panel2.Name = "panel2";
			this._ToolTip.SetToolTip(this.panel2, resources.GetString("panel2.ToolTip"));
			// 
			// _AscendingMeas_RadioButton
			// 
			resources.ApplyResources(this._AscendingMeas_RadioButton, "_AscendingMeas_RadioButton");
			this._AscendingMeas_RadioButton.Image = Icons16.arrow_up;
			this._AscendingMeas_RadioButton.Name = "_AscendingMeas_RadioButton";
			this._ToolTip.SetToolTip(this._AscendingMeas_RadioButton, resources.GetString("_AscendingMeas_RadioButton.ToolTip"));
			this._AscendingMeas_RadioButton.UseVisualStyleBackColor = true;
			// 
			// _DescendingMeas_RadioButton
			// 
			resources.ApplyResources(this._DescendingMeas_RadioButton, "_DescendingMeas_RadioButton");
			this._DescendingMeas_RadioButton.Checked = true;
			this._DescendingMeas_RadioButton.Image = Icons16.arrow_down;
			this._DescendingMeas_RadioButton.Name = "_DescendingMeas_RadioButton";
			this._DescendingMeas_RadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._DescendingMeas_RadioButton, resources.GetString("_DescendingMeas_RadioButton.ToolTip"));
			this._DescendingMeas_RadioButton.UseVisualStyleBackColor = true;
			// 
			// _DefaultSortingRadioButton
			// 
			resources.ApplyResources(this._DefaultSortingRadioButton, "_DefaultSortingRadioButton");
			this._DefaultSortingRadioButton.Checked = true;
			this._DefaultSortingRadioButton.Name = "_DefaultSortingRadioButton";
			this._DefaultSortingRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._DefaultSortingRadioButton, resources.GetString("_DefaultSortingRadioButton.ToolTip"));
			this._DefaultSortingRadioButton.UseVisualStyleBackColor = true;
			this._DefaultSortingRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _MeasurementAttributeRadioButton
			// 
			resources.ApplyResources(this._MeasurementAttributeRadioButton, "_MeasurementAttributeRadioButton");
			this._MeasurementAttributeRadioButton.Name = "_MeasurementAttributeRadioButton";
			this._MeasurementAttributeRadioButton.TabStop = true;
			this._ToolTip.SetToolTip(this._MeasurementAttributeRadioButton, resources.GetString("_MeasurementAttributeRadioButton.ToolTip"));
			this._MeasurementAttributeRadioButton.UseVisualStyleBackColor = true;
			this._MeasurementAttributeRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
			// 
			// _MeasurementAttributeComboBox
			// 
			resources.ApplyResources(this._MeasurementAttributeComboBox, "_MeasurementAttributeComboBox");
			this._MeasurementAttributeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._MeasurementAttributeComboBox.Name = "_MeasurementAttributeComboBox";
			this._ToolTip.SetToolTip(this._MeasurementAttributeComboBox, resources.GetString("_MeasurementAttributeComboBox.ToolTip"));
			this._MeasurementAttributeComboBox.SelectedIndexChanged += new System.EventHandler(this.MeasurementAttributeComboBox_SelectedIndexChanged);
			// 
			// _ImageList
			// 
			this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
			this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._ImageList.Images.SetKeyName(0, "documents.png");
			this._ImageList.Images.SetKeyName(1, "table.png");
			// 
			// AdvancedComparerDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this._CancelFilterButton;
			this.Controls.Add(this._TabControl);
			this.Controls.Add(this._CancelFilterButton);
			this.Controls.Add(this._ApplyFilterButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdvancedComparerDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this._ToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.panel1.ResumeLayout(false);
			this._TabControl.ResumeLayout(false);
			this._CharacteristicComparer_TabPage.ResumeLayout(false);
			this._CharacteristicComparer_TabPage.PerformLayout();
			this._MeasurementComparer_TabPage.ResumeLayout(false);
			this._MeasurementComparer_TabPage.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Disposes the components container that owns the image list and tooltip, then the form
		/// itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

	}
}
