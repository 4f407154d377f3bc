/*
 * Lets the user define a calculated measurement point from two existing measurement points of an
 * inspection plan, and turns that definition into a list of new plan entities. The user picks a
 * parent path and two points from a tree view, which opens in a popup under the clicked box. The
 * user also names the new characteristic and chooses a distance, symmetry or reference type.
 * Changing either the name or the parent path revalidates the name for uniqueness and derives
 * Characteristic, the path the point boxes and the create button depend on. On create, one
 * characteristic entity plus one child entity per direction are built with formula, tolerances,
 * values and shared service attributes, and kept in Entities for the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	/// <summary>
	/// Modal form whose result is read through Entities after it closes; Initialize can preset the
	/// two points before it is shown.
	/// </summary>
	public class CalculatedMeasurementPointDialog : Form
    {
        #region ctor and initialization

        /// <summary>
        /// When editorMode is false, the tree is restricted to the part that owns parentPath. When
        /// it is true, the whole model passed in is browsable.
        /// </summary>
        public CalculatedMeasurementPointDialog(AbstractInspectionPlanModel model, PathInformation parentPath, bool editorMode)
		{
			// Must run first: every later line and every property setter touches controls created
			// here.
			InitializeComponent();
			Globals.Globals.ApplyDefaultControlFont(this);

			// _ActiveFilter is a field initializer, so it already exists here. The model and the
			// filter share that object, so later changes to it (below and in
			// FilterEditBox_TextChanged) change what the tree shows.
			_InspectionPlanModel = new FilteringInspectionPlanModel(model, _ActiveFilter);
			_TreeView = new InspectionPlanTreeView();
			_TreeView.MultiSelect = false;
			_TreeView.ShowRawDataOverlays = false;
			_TreeView.ShowCheckBoxes = false;
			_TreeView.Model = _InspectionPlanModel;
			_TreeView.ItemDoubleClickEvent += TreeView_NodeDoubleClicked;
			// The tree view is hosted through the element host, which is then moved into the popup
			// below.
			_ElementHost.Child = _TreeView;

			// Initialize the parent part / path. The active filter is only applied outside of editor mode.
			ParentPart = parentPath.Type == InspectionPlanEntity.Part ? parentPath : parentPath.ParentPartPath;
			// The setter writes the parent edit box text, whose TextChanged handler is
			// NameTextBox_TextChanged, so the name is validated against this parent.
			ParentPath = parentPath;

			if (!editorMode)
			{
				_ActiveFilter.Root = parentPath.Type == InspectionPlanEntity.Part ? parentPath : parentPath.ParentPartPath;
				_ActiveFilter.RootPartOnly = true;
			}

			_Popup = new PopupControlContainer();
			_Popup.Visible = false;
			// Adding the host to the popup takes it out of the form's own control collection,
			// where InitializeComponent placed it.
			_Popup.Controls.Add(_ElementHost);
			_Popup.Width = 300;
			_Popup.Height = 300;
			_Popup.TopLevel = true;

			_ElementHost.Dock = DockStyle.Fill;
			_ElementHost.Visible = true;

			// The popup starts hidden and is only shown by EditBox_ButtonClick.
			Controls.Add(_Popup);
		}

		public CalculatedMeasurementPointType PointType { get; set; }

		/// <summary>
		/// Filled only by CreateMeasurementPointsButton_Click, with the parent characteristic first
		/// and then one child per direction.
		/// </summary>
		public IEnumerable<SimpleInspectionPlanEntity> Entities
		{
			get { return _Entities; }
		}

		/// <summary>
		/// Always a part path: the constructor takes parentPath itself if it is a part, otherwise
		/// its owning part. TreeView_NodeDoubleClicked uses it as the bound for a new parent path.
		/// </summary>
		public PathInformation ParentPart { get; set; }

	    public PathInformation ParentPath
        {
            get { return _ParentPath; }
            private set
            {
                _ParentPath = value;
                // Truncation affects only the displayed text; the property keeps the full path.
                _ParentPathEditBox.Text = _ParentPath != null ? _ParentPath.ToString().Truncate(80) : "";
            } 
        }

        /// <summary>
        /// Path of the characteristic to be created, ParentPath plus the trimmed name.
        /// NameTextBox_TextChanged sets it only when the name is non-empty and unique, otherwise it
        /// stays null.
        /// </summary>
        public PathInformation Characteristic
        {
            get; private set;
        }

        public string MeasPointName
        {
            get { return _NameTextBox.Text; }
        }

        public PathInformation Characteristic1 
        {
            get { return _Char1; }
            private set
            {
                _Char1 = value;

                string charText = "";
                // The box stays empty while Characteristic is null, even if a point is chosen,
                // because a relative form needs the new path as its anchor.
                if (_Char1 != null && Characteristic != null)
                {
                    // Checked box shows the point relative to the new characteristic; unchecked
                    // shows the absolute path.
                    charText = _Point1RelativeCheckBox.Checked ? DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char1, Characteristic) : _Char1.ToString();
                }
                _Char1EditBox.Text = charText;
            }
        }

        public PathInformation Characteristic2
        {
            get { return _Char2; }
            private set
            {
                _Char2 = value;

                string charText = "";
                if (_Char2 != null && Characteristic != null)
                {
                    charText = _Point2RelativeCheckBox.Checked ? DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char2, Characteristic) : _Char2.ToString();
                }
                _Char2EditBox.Text = charText;
            }
        }
        #endregion

        #region public methods

        public void Initialize(PathInformation char1, PathInformation char2)
        {
            // Assigned through the setters so both edit boxes render the paths.
            Characteristic1 = char1;
            Characteristic2 = char2;

            // copy to simplify
            if (Characteristic1 != null && Characteristic2 != null
                && Characteristic1.Name == Characteristic2.Name)
            {
                // Setting the text raises NameTextBox_TextChanged, which validates the name and
                // derives Characteristic.
                _NameTextBox.Text = Characteristic1.Name;
            }
        }

        #endregion

        #region private methods

        private void UpdateUI()
        {
            // Update the UI
            object currentType = _TypeSelectionComboBox.SelectedValue;
            // The handler is detached so that adding items and restoring the selection do not each
            // trigger it; one explicit call follows at the end.
            _TypeSelectionComboBox.SelectedValueChanged -= FormulaChanged;
            // The third arguments 0, 1 and 2 follow the order of the images registered in the
            // image list in InitializeComponent.
            _TypeSelectionComboBox.Items.Add(new ImageComboBoxItem(CalculatedMeasurementPointType.PT_DIST.ToString(), CalculatedMeasurementPointType.PT_DIST, 0));
            _TypeSelectionComboBox.Items.Add(new ImageComboBoxItem(CalculatedMeasurementPointType.PT_SYM.ToString(), CalculatedMeasurementPointType.PT_SYM, 1));
            _TypeSelectionComboBox.Items.Add(new ImageComboBoxItem(CalculatedMeasurementPointType.PT_REF.ToString(), CalculatedMeasurementPointType.PT_REF, 2));
            // Keeps the user's earlier choice if there was one, otherwise defaults to PT_REF.
            _TypeSelectionComboBox.SelectedValue = currentType ?? CalculatedMeasurementPointType.PT_REF;
            _TypeSelectionComboBox.SelectedValueChanged += FormulaChanged;

            FormulaChanged(this, EventArgs.Empty);
        }

        private void UpdateButtonState()
        {
			// Create is enabled only when the name produced a valid Characteristic and both points
			// are chosen.
			_CreateMeasurementPointsButton.Enabled = Characteristic != null && _Char1 != null && _Char2 != null;
        }

        /// <summary>
        /// Returns an empty string unless both points are set. Example with formula name F,
        /// relative boxes checked and direction X: F({../A};{../B};"X"), where A and B are the
        /// points' paths relative to the new characteristic.
        /// </summary>
        private string BuildFormula( string direction )
        {
            var type = ((CalculatedMeasurementPointType) _TypeSelectionComboBox.SelectedValue).Formula;
            var strbldr = new System.Text.StringBuilder();
            
            // check mandatory input
            if (_Char1 != null && _Char2 != null)
            {
                // The formula is stored on a child one level below Characteristic, and the "../"
                // prefix accounts for that extra level.
                string path1 = _Point1RelativeCheckBox.Checked ? "../" + DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char1, Characteristic) : _Char1.ToString();
                string path2 = _Point2RelativeCheckBox.Checked ? "../" + DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char2, Characteristic) : _Char2.ToString();
                strbldr.Append(type).Append("({").Append(path1).Append("};{").Append(path2).Append("};\"").Append(direction).Append("\")");
            }

            return strbldr.ToString();
        }

        private void FilterEditBox_TextChanged(object sender, EventArgs e)
        {
            // The filtering model shown in the tree uses this filter, so typing narrows the tree
            // by characteristic name.
            _ActiveFilter.CharacteristicName = _FilterEditBox.Text;
        }

        /// <summary>
        /// Also wired to the parent path box's TextChanged, so a new parent revalidates the current
        /// name.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Cleared first so that every failing check leaves it null, which disables create
            // through FormulaChanged at the end.
            Characteristic = null;

            if (string.IsNullOrEmpty(_NameTextBox.Text.Trim()))
            {
                _ErrorProvider.SetError(_NameTextBox, ResourceHelper.Get<QdbResources>("EmptyName"));
            }
			else
			{
                string unique;
                if (!IsUnique(_NameTextBox.Text.Trim(), out unique))
                {
                    _ErrorProvider.SetError(_NameTextBox, ResourceHelper.Get<QdbResources>("NameAlreadyExists"));
                }
                else
				{
                    // Clear removes every error on the form, including errors shown on the point
                    // boxes.
                    _ErrorProvider.Clear();
					Characteristic = PathInformation.Combine(ParentPath, new PathElement(InspectionPlanEntity.Characteristic, _NameTextBox.Text.Trim()));
                    // Both boxes are refreshed in relative form here, since Characteristic may
                    // just have become non-null.
                    _Char1EditBox.Text = _Char1 != null && Characteristic != null ? DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char1, Characteristic) : "";
                    _Char2EditBox.Text = _Char2 != null && Characteristic != null ? DataService.Rest.PathInformationExtension.AsRelativePathStringTo(_Char2, Characteristic) : "";
                }
            }

            FormulaChanged(this, EventArgs.Empty);
        }

        private void TypeSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FormulaChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only if name itself is free under ParentPath. unique receives the first
        /// free name in the sequence name, "name (1)", "name (2)"... Example: if "Dist" and "Dist
        /// (1)" exist, it returns false with unique "Dist (2)".
        /// </summary>
        private bool IsUnique(string name, out string unique)
        {
            bool bUnique = true;
            unique = name;

            // A parent reported with no children needs no probing: the name is accepted as is.
            if (_InspectionPlanModel.HasChildren(ParentPath) != InspectionPlanEntityChildrenState.NoChildren)
			{
                int num = 0;
                while (_InspectionPlanModel[ParentPath + new PathInformation(new[] { PathElement.Char(unique) })] != null)
                {
                    num++;
                    unique = name + " (" + num + ")";
                }
                bUnique = num == 0;
            }

            return bUnique;
        }

        /// <summary>
        /// Shared handler for point box text, type changes and name changes; it only refreshes the
        /// create button.
        /// </summary>
        private void FormulaChanged(object sender, EventArgs e)
        {
            UpdateButtonState();
        }

        private void RelativePathCheckedChanged(object sender, EventArgs e)
        {
            // Reassigning the same paths reruns the setters so the boxes switch between relative
            // and absolute form.
            Characteristic1 = _Char1;
            Characteristic2 = _Char2;
        }

        /// <summary>
        /// Applies the double-clicked tree node to whichever box opened the popup. That box is
        /// recorded in the popup's Tag by EditBox_ButtonClick.
        /// </summary>
        private void TreeView_NodeDoubleClicked(object sender, EventArgs e)
        {
            if (_Popup != null && _TreeView.SelectedPaths.Length == 1)
            {
                // For the point boxes only measurement points match. Any other node fails every
                // branch, so nothing is applied and the popup stays open.
                if (_Popup.Tag == _Char1EditBox && MeasurementPointHelper.IsMeasurementPoint(_InspectionPlanModel, _TreeView.SelectedPaths[0]))
				{
                    PathInformation path = _TreeView.SelectedPaths[0];
					if (!MeasurementPointHelper.IsMeasurementPoint(_InspectionPlanModel, path))
					{
                        path = null;
                        _ErrorProvider.SetError(_Char1EditBox, ResourceHelper.Get<QdbResources>("NoMeasurementPoint"));
                    }
					else
					{
					    _ErrorProvider.Clear();
					}

					// The setter renders the box text, and that text change refreshes the button
					// state.
					Characteristic1 = path;
					_Popup.HidePopup();
				}
				else if (_Popup.Tag == _Char2EditBox && MeasurementPointHelper.IsMeasurementPoint(_InspectionPlanModel, _TreeView.SelectedPaths[0]))
				{
                    PathInformation path = _TreeView.SelectedPaths[0];
					if (!MeasurementPointHelper.IsMeasurementPoint(_InspectionPlanModel, path))
					{
                        path = null;
					    _ErrorProvider.SetError(_Char2EditBox, ResourceHelper.Get<QdbResources>("NoMeasurementPoint"));
					}
					else
					{
                        _ErrorProvider.Clear();
					}

                    Characteristic2 = path;
                    _Popup.HidePopup();
                }
                else if (_Popup.Tag == _ParentPathEditBox && _TreeView.SelectedPaths[0].IsBelow(ParentPart))
				{
					// A parent is accepted only below ParentPart. The setter changes the box text,
					// which revalidates the name through NameTextBox_TextChanged.
					ParentPath = _TreeView.SelectedPaths[0];
					_Popup.HidePopup();
				}
			}
        }

        /// <summary>
        /// Opens the tree popup directly below the clicked box, as wide as that box. The native
        /// dropdowns are kept at size 1 in InitializeComponent, so this popup serves as the picker.
        /// </summary>
        private void EditBox_ButtonClick(object sender, EventArgs e)
		{
            // Calculate positions
            Point position = Point.Empty;
			PathInformation path = null;
			int width = 0;
			if (sender == _Char1EditBox)
			{
				path = _Char1;
				// The Tag tells TreeView_NodeDoubleClicked which value to replace.
				_Popup.Tag = _Char1EditBox;
				position = _Char1EditBox.PointToScreen(new Point(0, _Char1EditBox.Height));
				width = _Char1EditBox.Width;
			}
            else if (sender == _Char2EditBox)
            {
                path = _Char2;
                _Popup.Tag = _Char2EditBox;
                position = _Char2EditBox.PointToScreen(new Point(0, _Char2EditBox.Height));
                width = _Char2EditBox.Width;
            }
			else if (sender == _ParentPathEditBox)
			{
				path = ParentPath;
				_Popup.Tag = _ParentPathEditBox;
				position = _ParentPathEditBox.PointToScreen(new Point(0, _ParentPathEditBox.Height));
				width = _ParentPathEditBox.Width;
			}

			// Preselects the box's current value, or the parent path when that box is still empty,
			// so the tree opens near the relevant node.
			if (path != null)
			{
				_TreeView.ExpandPaths(new[] { path }, false, true);
				_TreeView.SelectedPaths = new[] { path };
			}
			else
			{
				_TreeView.ExpandPaths(new[] { ParentPath }, false, true);
				_TreeView.SelectedPaths = new[] { ParentPath };
			}

			_Popup.Width = width;
			_Popup.ShowPopup(position);
            // Focus goes to the tree so keyboard navigation and double-click work at once.
            _TreeView.Focus();
		}

	    /// <summary>
	    /// Returns null when no type is selected or the type is not one of the three handled below;
	    /// the caller then creates no children.
	    /// </summary>
	    private string[] GetDirections()
	    {
            string[] directions = null;

	        if (_TypeSelectionComboBox.SelectedValue != null)
	        {
                CalculatedMeasurementPointType type = (CalculatedMeasurementPointType)_TypeSelectionComboBox.SelectedValue;
                if (type == CalculatedMeasurementPointType.PT_DIST)
                {
                    // Distance always yields the three axes plus E, independent of the chosen
                    // points' children.
                    directions = new[] {"X", "Y", "Z", "E"};
                }
                else if (type == CalculatedMeasurementPointType.PT_SYM || type == CalculatedMeasurementPointType.PT_REF)
                {
                    // Symmetry and reference use only the child names that both points have, as
                    // combined by the helper.
                    var char1Extensions = _InspectionPlanModel.GetChildren(Characteristic1, false).Select(p => p.Name);
                    var char2Extensions = _InspectionPlanModel.GetChildren(Characteristic2, false).Select(p => p.Name);
                    directions = MeasurementPointHelper.GetCommonCharacteristicExtensions(char1Extensions, char2Extensions);
                }
            }

	        return directions;
	    }

	    /// <summary>
	    /// Builds the entities for the caller and closes the dialog; the button's DialogResult is
	    /// OK.
	    /// </summary>
	    private void CreateMeasurementPointsButton_Click( object sender, EventArgs e )
	    {
            // Cleared so that the list holds only the result of this one click.
            _Entities.Clear();

            var commonProperties = new Dictionary<ushort, object>();
            // Defaults for the parent characteristic. The children copy them and then override the
            // values that depend on direction.
            commonProperties[NominalValueKey] = 0;
            commonProperties[FavoriteKey] = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry(_InspectionPlanModel.Catalogs, FavoriteKey, _InspectionPlanModel.Configuration, (short)0);

            commonProperties[FormulaKey] = "";

            // The catalog entries with key 1 for both service attributes are the values compared
            // against the points' own entries below.
            var v1ServiceCatalogs = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry(_InspectionPlanModel.Catalogs, V1ServiceKey, _InspectionPlanModel.Configuration, (short)1);
            var v2ServiceCatalogs = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry(_InspectionPlanModel.Catalogs, V2ServiceKey, _InspectionPlanModel.Configuration, (short)1);

            // Copy the service parent catalog keys of the characteristics to the measurement point
            if (Characteristic1 != null && Characteristic2 != null)
            {
                var char1 = _InspectionPlanModel[Characteristic1];
                var char2 = _InspectionPlanModel[Characteristic2];
                if (char1 != null && char2 != null)
                {
                    // A service entry is copied to the parent only when both source
                    // characteristics carry exactly that entry key.
                    if (v1ServiceCatalogs != null && GetCatalogueEntryKey(V1ServiceKey, char1) == v1ServiceCatalogs.Key &&
                        GetCatalogueEntryKey(V1ServiceKey, char2) == v1ServiceCatalogs.Key)
                    {
                        commonProperties[V1ServiceKey] = v1ServiceCatalogs;
                    }
                    if (v2ServiceCatalogs != null && GetCatalogueEntryKey(V2ServiceKey, char1) == v2ServiceCatalogs.Key &&
                        GetCatalogueEntryKey(V2ServiceKey, char2) == v2ServiceCatalogs.Key)
                    {
                        commonProperties[V2ServiceKey] = v2ServiceCatalogs;
                    }

                    // object.Equals also treats two missing values as equal, in which case null is
                    // stored under the key.
                    if (object.Equals(char1[OriginalServiceIdKey], char2[OriginalServiceIdKey]))
                    {
                        commonProperties[OriginalServiceIdKey] = char1[OriginalServiceIdKey];
                    }

                    if (object.Equals(char1[ExternalServiceIdKey], char2[ExternalServiceIdKey]))
                    {
                        commonProperties[ExternalServiceIdKey] = char1[ExternalServiceIdKey];
                    }

                    if (object.Equals(char1[ExportServiceIdKey], char2[ExportServiceIdKey]))
                    {
                        commonProperties[ExportServiceIdKey] = char1[ExportServiceIdKey];
                    }
                }
            }

            var type = (CalculatedMeasurementPointType)_TypeSelectionComboBox.SelectedValue;
            var operationType = type.OperationType;
            if (operationType != null)
            {
                // Only types that define an operation type get this attribute.
                commonProperties[OperationTypeKey] = DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry(_InspectionPlanModel.Catalogs, OperationTypeKey, _InspectionPlanModel.Configuration, (short)(operationType.Value));
            }

            // prepare Parent
            var name = new PathInformation(new[] { PathElement.Char(_NameTextBox.Text.Trim()) });
            // The parent entity is created with this dictionary instance; each child works on a
            // copy, so this one stays unchanged.
            var charEntity = new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.Now, "", ParentPath + name, InspectionPlanEntity.Characteristic, commonProperties);
            _Entities.Add(charEntity);

            // prepare children
            string[] directions = GetDirections();
            if (directions != null)
            {
                MeasurementPoint.MeasurementPoint char1Child = null;
                MeasurementPoint.MeasurementPoint char2Child = null;
                
                if (type == CalculatedMeasurementPointType.PT_DIST)
                {
                    // Each point's coordinates are read from its children named "<point name>.X",
                    // ".Y" and ".Z"; missing ones come back null.
                    var char1_x = Characteristic1 == null ? null : _InspectionPlanModel[Characteristic1 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic1.Name + ".X") })] as InspectionPlanModelItem;
                    var char1_y = Characteristic1 == null ? null : _InspectionPlanModel[Characteristic1 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic1.Name + ".Y") })] as InspectionPlanModelItem;
                    var char1_z = Characteristic1 == null ? null : _InspectionPlanModel[Characteristic1 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic1.Name + ".Z") })] as InspectionPlanModelItem;
                    char1Child = new MeasurementPoint.MeasurementPoint(new[]{char1_x, char1_y, char1_z});

                    var char2_x = Characteristic2 == null ? null : _InspectionPlanModel[Characteristic2 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic2.Name + ".X") })] as InspectionPlanModelItem;
                    var char2_y = Characteristic2 == null ? null : _InspectionPlanModel[Characteristic2 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic2.Name + ".Y") })] as InspectionPlanModelItem;
                    var char2_z = Characteristic2 == null ? null : _InspectionPlanModel[Characteristic2 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic2.Name + ".Z") })] as InspectionPlanModelItem;
                    char2Child = new MeasurementPoint.MeasurementPoint(new[] { char2_x, char2_y, char2_z });
                }

                foreach (string direction in directions)
                {
                    // Child names are "<new name>.<direction>", e.g. "Dist.X".
                    var pathelem = new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, charEntity.Name + "." + direction) });

                    // Each child gets its own copy, so later changes never alter entities already
                    // added. Each copy starts from the previous direction's values, so any key not
                    // reassigned below carries over, except the actual value, which is dropped.
                    commonProperties = new Dictionary<ushort, object>(commonProperties);
                    commonProperties.Remove(ActualValueKey);
                    // The direction attribute is the catalog entry whose value matches the
                    // direction text.
                    commonProperties[DirectionKey] = DataService.Rest.CatalogCollectionExtensions.FindCatalogueEntryWithValue(_InspectionPlanModel.Catalogs, DirectionKey, null, direction, _InspectionPlanModel.Configuration);

                    commonProperties[FormulaKey] = BuildFormula(direction);

                    // The source extensions are the points' children with the same direction
                    // suffix; either may be null.
                    var charExtension1 = Characteristic1 == null ? null : _InspectionPlanModel[Characteristic1 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic1.Name + "." + direction) })];
                    var charExtension2 = Characteristic2 == null ? null : _InspectionPlanModel[Characteristic2 + new PathInformation(new[] { new PathElement(InspectionPlanEntity.Characteristic, Characteristic2.Name + "." + direction) })];

                    // Tolerances come from the first point's extension, or are unbounded if it has
                    // none.
                    var tolerances = charExtension1 == null ? Common.Tolerance.Unbounded : charExtension1.GetTolerances();

                    commonProperties[LowerToleranceKey] = tolerances.LowerTol;
                    commonProperties[UpperToleranceKey] = tolerances.UpperTol;

                    var actual1 = charExtension1?[ActualValueKey] as double?;
                    var actual2 = charExtension2?[ActualValueKey] as double?;

                    if (type == CalculatedMeasurementPointType.PT_DIST)
                    {
                        var xyzChar1 = char1Child.GetXYZDesiredValues();
                        var xyzChar2 = char2Child.GetXYZDesiredValues();
                        // Distance is computed from the desired (nominal) XYZ values, each point's
                        // values passed twice; no measured actuals are used.
                        commonProperties[ActualValueKey] = DataService.Calculation.OprFunctions.Calc_Pt_Dist(direction, xyzChar1, xyzChar1, xyzChar2, xyzChar2);
                    }
                    else if (type == CalculatedMeasurementPointType.PT_SYM && actual1 != null && actual2 != null)
                    {
                        // Symmetry is the mean of the two actuals, e.g. 10 and 12 give 11. If
                        // either actual is missing, no actual value is set.
                        commonProperties[ActualValueKey] = (actual1.Value + actual2.Value) / 2;
                    }
                    else if (type == CalculatedMeasurementPointType.PT_REF && actual1 != null && actual2 != null)
                    {
                        // Reference is the difference of the two actuals, e.g. 12 and 10 give 2.
                        commonProperties[ActualValueKey] = actual1.Value - actual2.Value;
                    }

                    if (type == CalculatedMeasurementPointType.PT_REF)
                    {
                        var nominal1 = charExtension1?[NominalValueKey] as double?;
                        var nominal2 = charExtension2?[NominalValueKey] as double?;
                        // Example: nominals 12 and 10 give nominal 2 with tolerances 1.5 and 2.5.
                        // Without both nominals, the nominal is 0 and the tolerances are -0.5 and
                        // 0.5; this replaces the tolerances taken earlier.
                        double deviation = (nominal1 != null && nominal2 != null) ? ((double)nominal1 - (double)nominal2) : 0.0;
                        commonProperties[NominalValueKey] = deviation;
                        commonProperties[LowerToleranceKey] = (deviation - 0.5);
                        commonProperties[UpperToleranceKey] = (deviation + 0.5);
                    }

                    // Reset per child so that a service value carried over from the parent or the
                    // previous direction is not kept unchecked.
                    commonProperties[V1ServiceKey] = null;
                    commonProperties[V2ServiceKey] = null;

                    if (charExtension1 != null && charExtension2 != null)
                    {
                        if (v1ServiceCatalogs != null && GetCatalogueEntryKey(V1ServiceKey, charExtension1) == v1ServiceCatalogs.Key &&
                            GetCatalogueEntryKey(V1ServiceKey, charExtension2) == v1ServiceCatalogs.Key)
                        {
                            commonProperties[V1ServiceKey] = v1ServiceCatalogs;
                        }

                        // For direction E the second service entry is set whenever it exists,
                        // without comparing the extensions' keys.
                        if (v2ServiceCatalogs != null && (direction == "E" || (GetCatalogueEntryKey(V2ServiceKey, charExtension1) == v2ServiceCatalogs.Key &&
                            GetCatalogueEntryKey(V2ServiceKey, charExtension2) == v2ServiceCatalogs.Key)))
                        {
                            commonProperties[V2ServiceKey] = v2ServiceCatalogs;
                        }
                    }
                    else if (direction == "E" && v1ServiceCatalogs != null)
                    {
                        // Reached when an extension is missing: for E, the second service value is
                        // written whenever the first service entry exists.
                        commonProperties[V2ServiceKey] = v2ServiceCatalogs;
                    }

                    // The child path is the parent's path plus the "<name>.<direction>" element,
                    // so the child sits one level below the new characteristic.
                    var charExtensionEntity = new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.Now, "",
                                                                charEntity.Path + pathelem,
                                                                InspectionPlanEntity.Characteristic, commonProperties);
                    _Entities.Add(charExtensionEntity);
                }
            }

            Close();
        }

        /// <summary>
        /// Returns the catalog key stored under key, or null when the entity is null or the
        /// attribute is not a catalog entry. A null result never equals a real key in the
        /// comparisons above.
        /// </summary>
        private short? GetCatalogueEntryKey(ushort key, IInspectionPlanEntity entity)
        {
            short? value = null;
            if (entity != null)
            {
                var entry = entity[key] as CatalogEntry;
                if (entry != null)
                    value = entry.Key;
            }

            return value;
        }
        #endregion

        /// <summary>
        /// Type items are added here rather than in the constructor, and the name is validated once
        /// against the final parent path.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Update ui initially
            UpdateUI();

            string unique;
            // This check uses the untrimmed text, while NameTextBox_TextChanged trims it.
            if (!IsUnique(_NameTextBox.Text, out unique))
            {
                // Replacing the text with the free variant raises NameTextBox_TextChanged, which
                // derives Characteristic.
                _NameTextBox.Text = unique;
            }
            else
            {
                // The text is unchanged here, so no TextChanged event fires and the handler is
                // called explicitly.
                NameTextBox_TextChanged(this, EventArgs.Empty);
            }

            // Selecting the whole name lets the user overwrite it directly.
            _NameTextBox.SelectAll();
            _NameTextBox.Focus();
        }
        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label2;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs.CalculatedMeasurementPointDialog));
            this._CancelButton = new System.Windows.Forms.Button();
            this._CreateMeasurementPointsButton = new System.Windows.Forms.Button();
            this._NameTextBox = new System.Windows.Forms.TextBox();
            this._ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._ElementHost = new System.Windows.Forms.Integration.ElementHost();
            this._Char1EditBox = new System.Windows.Forms.ComboBox();
            this._FlowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._Panel1 = new System.Windows.Forms.Panel();
            this._TypeSelectionComboBox = new Zenlelio.WELVIREL.Controls.ImageComboBox();
            this._ImageList = new System.Windows.Forms.ImageList(this.components);
            this._FilterEditBox = new System.Windows.Forms.TextBox();
            this._ParentPathEditBox = new System.Windows.Forms.ComboBox();
            this._Point1RelativeCheckBox = new System.Windows.Forms.CheckBox();
            this._Char2EditBox = new System.Windows.Forms.ComboBox();
            this._Point2RelativeCheckBox = new System.Windows.Forms.CheckBox();
            label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).BeginInit();
            this._FlowLayoutPanel1.SuspendLayout();
            this._TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "_PointNameLabel");
            label2.Name = "_PointNameLabel";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label3
            // 
            label3.AllowDrop = true;
            resources.ApplyResources(label3, "_Char1Label");
            label3.Name = "_Char1Label";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label3");
            label1.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label1");
            label4.Name = "label1";
            // 
            // label7
            // 
            label7.AllowDrop = true;
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // _CancelButton
            // 
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CancelButton.Name = "_CancelButton";
            // 
            // _CreateMeasurementPointsButton
            // 
            resources.ApplyResources(this._CreateMeasurementPointsButton, "_CreateMeasurementPointsButton");
            this._CreateMeasurementPointsButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._CreateMeasurementPointsButton.Name = "_CreateMeasurementPointsButton";
            this._CreateMeasurementPointsButton.Click += new System.EventHandler(this.CreateMeasurementPointsButton_Click);
            // 
            // _NameTextBox
            // 
            resources.ApplyResources(this._NameTextBox, "_NameTextBox");
            this._NameTextBox.Name = "_NameTextBox";
            this._NameTextBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
            // 
            // _ErrorProvider
            // 
            this._ErrorProvider.ContainerControl = this;
            resources.ApplyResources(this._ErrorProvider, "_ErrorProvider");
            // 
            // _ElementHost
            // 
            resources.ApplyResources(this._ElementHost, "_ElementHost");
            this._ElementHost.Name = "_ElementHost";
            this._ElementHost.Child = null;
            // 
            // _Char1EditBox
            // 
            resources.ApplyResources(this._Char1EditBox, "_Char1EditBox");
            this._Char1EditBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this._Char1EditBox.Name = "_Char1EditBox";
            this._Char1EditBox.DropDownHeight = 1;
            this._Char1EditBox.DropDownWidth = 1;
            this._Char1EditBox.TextChanged += new System.EventHandler(this.FormulaChanged);
            this._Char1EditBox.Click += new System.EventHandler(this.EditBox_ButtonClick);
            // 
            // _FlowLayoutPanel1
            // 
            resources.ApplyResources(this._FlowLayoutPanel1, "_FlowLayoutPanel1");
            this._FlowLayoutPanel1.Controls.Add(this._CancelButton);
            this._FlowLayoutPanel1.Controls.Add(this._CreateMeasurementPointsButton);
            this._FlowLayoutPanel1.Name = "_FlowLayoutPanel1";
            // 
            // _TableLayoutPanel1
            // 
            resources.ApplyResources(this._TableLayoutPanel1, "_TableLayoutPanel1");
            this._TableLayoutPanel1.Controls.Add(this._Char1EditBox, 1, 6);
            this._TableLayoutPanel1.Controls.Add(this._NameTextBox, 1, 1);
            this._TableLayoutPanel1.Controls.Add(this._Panel1, 1, 3);
            this._TableLayoutPanel1.Controls.Add(label2, 0, 0);
            this._TableLayoutPanel1.Controls.Add(label8, 0, 2);
            this._TableLayoutPanel1.Controls.Add(this._TypeSelectionComboBox, 1, 2);
            this._TableLayoutPanel1.Controls.Add(label1, 0, 4);
            this._TableLayoutPanel1.Controls.Add(label3, 0, 6);
            this._TableLayoutPanel1.Controls.Add(this._FilterEditBox, 1, 4);
            this._TableLayoutPanel1.Controls.Add(this._ParentPathEditBox, 1, 0);
            this._TableLayoutPanel1.Controls.Add(label4, 0, 1);
            this._TableLayoutPanel1.Controls.Add(this._Point1RelativeCheckBox, 1, 8);
            this._TableLayoutPanel1.Controls.Add(this._Char2EditBox, 1, 9);
            this._TableLayoutPanel1.Controls.Add(label7, 0, 9);
            this._TableLayoutPanel1.Controls.Add(this._Point2RelativeCheckBox, 1, 10);
            this._TableLayoutPanel1.Name = "_TableLayoutPanel1";
            // 
            // _Panel1
            // 
            resources.ApplyResources(this._Panel1, "_Panel1");
            this._Panel1.Name = "_Panel1";
            // 
            // _TypeSelectionComboBox
            // 
            resources.ApplyResources(this._TypeSelectionComboBox, "_TypeSelectionComboBox");
            this._TypeSelectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._TypeSelectionComboBox.ImageList = this._ImageList;
            this._TypeSelectionComboBox.Name = "_TypeSelectionComboBox";
            this._TypeSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.TypeSelectionComboBox_SelectedIndexChanged);
            this._TypeSelectionComboBox.SelectedValueChanged += new System.EventHandler(this.FormulaChanged);
            // 
            // _ImageList
            // 
            this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
            this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this._ImageList.Images.SetKeyName(0, "Distance.png");
            this._ImageList.Images.SetKeyName(1, "Symmetry.png");
            this._ImageList.Images.SetKeyName(2, "Reference.png");
            // 
            // _FilterEditBox
            // 
            resources.ApplyResources(this._FilterEditBox, "_FilterEditBox");
            this._FilterEditBox.Name = "_FilterEditBox";
            this._FilterEditBox.TextChanged += new System.EventHandler(this.FilterEditBox_TextChanged);
            // 
            // _ParentPathEditBox
            // 
            resources.ApplyResources(this._ParentPathEditBox, "_ParentPathEditBox");
            this._ParentPathEditBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this._ParentPathEditBox.Name = "_ParentPathEditBox";
            this._ParentPathEditBox.DropDownHeight = 1;
            this._ParentPathEditBox.DropDownWidth = 1;
            this._ParentPathEditBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
            this._ParentPathEditBox.Click += new System.EventHandler(this.EditBox_ButtonClick);
            // 
            // _Point1RelativeCheckBox
            // 
            resources.ApplyResources(this._Point1RelativeCheckBox, "_Point1RelativeCheckBox");
            this._Point1RelativeCheckBox.Checked = true;
            this._Point1RelativeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._Point1RelativeCheckBox.Name = "_Point1RelativeCheckBox";
            this._Point1RelativeCheckBox.UseVisualStyleBackColor = true;
            this._Point1RelativeCheckBox.CheckedChanged += new System.EventHandler(this.RelativePathCheckedChanged);
            // 
            // _Char2EditBox
            // 
            resources.ApplyResources(this._Char2EditBox, "_Char2EditBox");
            this._Char2EditBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this._Char2EditBox.Name = "_Char2EditBox";
            this._Char2EditBox.DropDownHeight = 1;
            this._Char2EditBox.DropDownWidth = 1;
            this._Char2EditBox.TextChanged += new System.EventHandler(this.FormulaChanged);
            this._Char2EditBox.Click += new System.EventHandler(this.EditBox_ButtonClick);
            // 
            // _Point2RelativeCheckBox
            // 
            resources.ApplyResources(this._Point2RelativeCheckBox, "_Point2RelativeCheckBox");
            this._Point2RelativeCheckBox.Checked = true;
            this._Point2RelativeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._Point2RelativeCheckBox.Name = "_Point2RelativeCheckBox";
            this._Point2RelativeCheckBox.UseVisualStyleBackColor = true;
            this._Point2RelativeCheckBox.CheckedChanged += new System.EventHandler(this.RelativePathCheckedChanged);
            // 
            // CalculatedMeasurementPointDialog
            // 
            this.AcceptButton = this._CreateMeasurementPointsButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._CancelButton;
            this.Controls.Add(this._TableLayoutPanel1);
            this.Controls.Add(this._FlowLayoutPanel1);
            this.Controls.Add(this._ElementHost);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalculatedMeasurementPointDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).EndInit();
            this._FlowLayoutPanel1.ResumeLayout(false);
            this._FlowLayoutPanel1.PerformLayout();
            this._TableLayoutPanel1.ResumeLayout(false);
            this._TableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

		}
        #endregion

		/// <summary>
		/// Disposes the designer's component container, which holds the error provider and image
		/// list.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region fields
        /// <summary>
        /// Attribute keys used with entity indexers and catalog lookups when reading the source
        /// points and building the new entities.
        /// </summary>
        private const ushort ActualValueKey = 2100;
        private const ushort NominalValueKey = 2101;
        private const ushort LowerToleranceKey = 2110;
        private const ushort UpperToleranceKey = 2111;
        private const ushort FormulaKey = 2021;
        private const ushort DirectionKey = 2004;
        private const ushort FavoriteKey = 12004;
        private const ushort V1ServiceKey = 2582;
        private const ushort V2ServiceKey = 2006;
        private const ushort OriginalServiceIdKey = 2342;
        private const ushort ExternalServiceIdKey = 13010;
        private const ushort ExportServiceIdKey = 13011;
        private const ushort OperationTypeKey = 12361;

        /// <summary>
        /// Filtering view over the model passed to the constructor. It serves the tree, the
        /// uniqueness check, catalog lookups and attribute reads.
        /// </summary>
        private readonly FilteringInspectionPlanModel _InspectionPlanModel;
		/// <summary>
		/// Shared with the filtering model. The constructor sets its root, and the filter box sets
		/// its characteristic name.
		/// </summary>
		private readonly Filter _ActiveFilter = new Filter();
	    /// <summary>
	    /// Result list exposed through Entities.
	    /// </summary>
	    private readonly List<SimpleInspectionPlanEntity> _Entities = new List<SimpleInspectionPlanEntity>();
		private readonly InspectionPlanTreeView _TreeView;

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Button _CreateMeasurementPointsButton;
        private System.Windows.Forms.TextBox _NameTextBox;
        private System.Windows.Forms.Integration.ElementHost _ElementHost;
        private System.Windows.Forms.ComboBox _Char1EditBox;
        private System.Windows.Forms.FlowLayoutPanel _FlowLayoutPanel1;
        private System.Windows.Forms.ErrorProvider _ErrorProvider;
        /// <summary>
        /// Holds the hosted tree view; its Tag records which box the current selection is meant
        /// for.
        /// </summary>
        private PopupControlContainer _Popup;
        /// <summary>
        /// Backing field of Characteristic1. It is read directly by BuildFormula and
        /// UpdateButtonState.
        /// </summary>
        private PathInformation _Char1;
        /// <summary>
        /// Backing field of ParentPath; set only through the property, so the box text stays in
        /// sync.
        /// </summary>
        private PathInformation _ParentPath;
        private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel1;
        private System.Windows.Forms.Panel _Panel1;
        private System.Windows.Forms.TextBox _FilterEditBox;
        private System.Windows.Forms.ImageList _ImageList;
        private ImageComboBox _TypeSelectionComboBox;
        private System.Windows.Forms.ComboBox _ParentPathEditBox;
        private System.Windows.Forms.CheckBox _Point1RelativeCheckBox;
        private System.Windows.Forms.ComboBox _Char2EditBox;
        private System.Windows.Forms.CheckBox _Point2RelativeCheckBox;
        /// <summary>
        /// Backing field of Characteristic2, handled like _Char1.
        /// </summary>
        private PathInformation _Char2;
    }
}
