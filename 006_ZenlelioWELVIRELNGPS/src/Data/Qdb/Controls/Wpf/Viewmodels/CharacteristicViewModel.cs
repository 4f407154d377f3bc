/*
 * Presents one inspection-plan entity as a bindable tree node whose attributes are read from and
 * written back to the plan. Values come in through GetAttributeValue and edits arrive in
 * OnAttributeValueChanged. Both go through the plan when it is a WritableInspectionPlanModel, and
 * otherwise through the entity itself. Properties derived from the path feed the tree display.
 * Contains and Matches let a filter test the full path before the base class checks the
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class CharacteristicViewModel : AttributeValueProviderViewModelBase<IInspectionPlanEntity>
    {
        protected readonly AbstractInspectionPlanModel InspectionPlan;

        private readonly ICharacteristicIconProvider _IconProvider;

        private ImageSource _Icon;

        private bool _IsExpanded = true;

        private RawDataInformation[] _RawDataInformation;

        public CharacteristicViewModel(IInspectionPlanEntity model, AbstractInspectionPlanModel inspectionPlan, bool isReadOnly = false, ICharacteristicIconProvider iconProvider = null) : base(model, inspectionPlan, DataChange.Unchanged)
        {
            InspectionPlan = inspectionPlan;
            _IconProvider = iconProvider;
            IsReadOnly = isReadOnly;

            Refresh();
        }

        /// <summary>
        /// Null when the plan is not a WritableInspectionPlanModel; the attribute methods below
        /// test it to choose between writing into the plan and writing into the entity.
        /// </summary>
        protected WritableInspectionPlanModel WritableInspectionPlan => InspectionPlan as WritableInspectionPlanModel;

        public override bool IsReadOnly { get; }

        public Guid Uuid => Model.Uuid;

        public override Entity Type => Entity.Characteristic;

        public override string Name => Model.Path.Name;

        public int Level => Model.Path.Count;

        public PathInformation Path => Model.Path;

        /// <summary>
        /// The path is expressed relative to the parent part's path rather than the root.
        /// </summary>
        public PathInformation RelativePath => Model.Path.RelativeTo(Model.Path.ParentPartPath);

        /// <summary>
        /// Only the HasChildren state counts; any other state reported by the model gives false.
        /// </summary>
        public bool HasItems => InspectionPlanModel.HasChildren(Model.Path) == InspectionPlanEntityChildrenState.HasChildren;

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(ref _IsExpanded, value, nameof(IsExpanded)); }
        }

        public Color CategoryColor
        {
            get
            {
                var category = Model.GetCategory();
                // Entities without a category, null or empty, get a transparent colour and no
                // lookup.
                return string.IsNullOrEmpty(category) ? Colors.Transparent : Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.DataTreeNode.GetCategoryColorWpf(category);
            }
        }

        public RawDataInformation[] RawDataInformation
        {
            get
            {
                return _RawDataInformation;
            }

            set
            {
                Set(ref _RawDataInformation, value, nameof(RawDataInformation));
            }
        }

        public ImageSource Icon
        {
            get
            {
                if (_Icon == null)
                {
                    // With no provider, or when the provider returns no icon, the placeholder
                    // below is used.
                    var icon = _IconProvider?.GetIcon(Model);
                    if (icon == null)
                    {
                        // The placeholder is a 2×2 one-bit indexed bitmap whose palette has a
                        // single transparent entry. The zero-filled buffer points every pixel at
                        // that entry, so the image draws nothing.
                        icon = BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1, new BitmapPalette(new List<Color>
                        {
                            Colors.Transparent
                        }), new byte[4], 1);
                    }

                    return icon;
                }

                return _Icon;
            }
        }

        public void InvalidateIcon()
        {
            // Clearing the field and raising the notification makes bindings read Icon again,
            // which asks the provider anew.
            _Icon = null;
            RaisePropertyChanged(nameof(Icon));
        }

        public DateTime LastModified => Model.Timestamp;

        public int? GetDecimals()
        {
            // Reads attribute key 2022 through the inherited indexer. The result is null when the
            // attribute is absent or its value is not a boxed int.
            return this[2022]?.Value as int?;
        }

        protected override void OnAttributeValueChanged(AttributeValueViewModel attribute)
        {
            // Writable plan: the edit is stored in the plan, and SyncState is Modified only when
            // the plan reports this path and key as changed.
            if (WritableInspectionPlan != null)
            {
                WritableInspectionPlan?.SetAttributeValue(Model, attribute.Key, attribute.Value);
                attribute.SyncState = (WritableInspectionPlan?.IsChanged(Model.Path, attribute.Key)).GetValueOrDefault() ? DataChange.Modified : DataChange.Unchanged;
            }
            else
            {
                // Without a writable plan, only a SimpleInspectionPlanEntity takes the value.
                // Other entity types keep their old value, while the base handling still runs.
                var model = Model as SimpleInspectionPlanEntity;
                if (model != null)
                {
                    model[attribute.Key] = attribute.Value;
                }
            }

            base.OnAttributeValueChanged(attribute);
        }

        /// <summary>
        /// For a writable models checks whether the attribute was already modified.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        protected override bool IsAlreadyModified(ushort key)
        {
            // Without a writable plan there is no change tracking, so no key counts as modified.
            if (WritableInspectionPlan == null)
            {
                return false;
            }

            return WritableInspectionPlan.IsChanged(Model.Path, key);
        }

        protected override Attribute GetAttributeValue(ushort key)
        {
            IInspectionPlanEntity currentModel = Model;
            // Editable view models read the plan's current copy of the entity, so edits stored in
            // the plan are seen. With versioning the copy is looked up by Uuid and Timestamp,
            // otherwise by Uuid alone.
            if (!IsReadOnly && WritableInspectionPlan != null)
            {
                currentModel = WritableInspectionPlan.Versioning ? WritableInspectionPlan[Model.Uuid, Model.Timestamp] : WritableInspectionPlan[Model.Uuid];
            }

            // If the plan lookup finds no entity, the null-conditional access hands null to the
            // converter.
            return AttributeConverter.Convert(currentModel?[key], key);
        }

        /// <summary>
        /// Performs further initialization for the instance, which can't be done in the constructor because of
        /// dependencies between the instances.
        /// </summary>
        public void Initialize()
        {
            Refresh();
        }

        public override bool Contains(string value, CultureInfo culture, bool checkName = true)
        {
            // This is an ordinal, case-insensitive substring search over the whole path string, so
            // the culture argument does not change the result. A hit skips the attribute checks of
            // the base class.
            if (checkName && culture.CompareInfo.IndexOf(Path.ToString(), value, CompareOptions.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return base.Contains(value, culture, checkName);
        }

        public override bool Matches(Regex regex, bool checkName)
        {
            // The path is lower-cased before matching, so uppercase letters in the pattern match
            // nothing unless the regex itself ignores case.
            if (checkName && regex.IsMatch(Path.ToString().ToLowerInvariant()))
            {
                return true;
            }

            return base.Matches(regex, checkName);
        }
    }
}
