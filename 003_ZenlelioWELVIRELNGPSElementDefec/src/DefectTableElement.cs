/*
 * Displays defect items as rows of a table. The defects come from a raw-data provider. Each one
 * becomes a table entry that carries its characteristic path, its measurement and its position in
 * the provider's list. The entries are then either listed flat or grouped by measurement, by
 * characteristic or by an evaluated expression. Filtering and sorting happen in the provider,
 * which receives them as per-defect expression delegates through GetOptions. Elements placed
 * inside the table's rows call GetDefectIndexFilter to learn which defect positions they should
 * show. A second class builds a defect's tooltip from its bounds, its characteristic and its
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.Table;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Table element for defects. Its sort, filter and grouping settings are user expressions that
    /// are evaluated once per defect against system variables.
    /// </summary>
    [Icon(typeof(DefectTableElement))]
    [I18NTooltip("Tooltip", typeof(DefectTableElement))]
    [I18NCategory("Defect", typeof(KnownElementCategories))]
    [I18NDescription("Description", typeof(DefectTableElement))]
    [ToolboxVisible(true)]
    [DataBindingCondition(MultiCharacteristicType.CharacteristicToProperty, true)]
    public class DefectTableElement : TableElement, IDefectIndexFilterElement, IRawDataAssetConsumer<DefectItem>
    {
        private readonly IInspectionPlanService _InspectionPlanService;
        /// <summary>
        /// Supplies the defect list in CreateTableEntries and receives this element's filter and
        /// sort delegates from GetOptions.
        /// </summary>
        private readonly IRawDataAssetProvider<DefectItem> _DefectProvider;
        private string _GroupByKey;
        private DefectGroupingMode _GroupingMode;
        private string _SortKey;
        /// <summary>
        /// Sort order passed to the provider. It starts as Descending until it is set or loaded.
        /// </summary>
        private ListSortDirection _SortDirection = ListSortDirection.Descending;
        private bool _Sort;
        private string _FilterExpression;

        /// <summary>
        ///   Creates an instance of the <see cref="DefectTableElement" /> class.
        /// </summary>
        /// <param name="inspectionPlanService"> The inspectionPlan service.</param>
        /// <param name="dataBindingService"> The data binding service. </param>
        /// <param name="defectProvider"> The defect provider.</param>
        /// <param name="layoutProvider"> The layout provider. </param>
        /// <param name="elementResolver"> The element resolver instance. </param>
        public DefectTableElement(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IRawDataAssetProvider<DefectItem> defectProvider, ILayoutProvider layoutProvider, IElementResolver elementResolver)
            : base(layoutProvider, elementResolver, dataBindingService)
        {
            // The header binds to properties by default. EndDeserialization sets this again for
            // layouts older than 7.4.
            TableHeaderDataBinding = TableHeaderDataBinding.PropertyBinding;
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _DefectProvider = defectProvider ?? throw new ArgumentNullException(nameof(defectProvider));
        }

        /// <summary>
        /// Measurements are requested both when the element updates and when it prepares.
        /// </summary>
        [Browsable(false)]
        public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.Measurements;

        [Browsable(false)]
        public override MeasurementDataType RequestedMeasurementDataOnPrepare => MeasurementDataType.Measurements;

        #region Properties

        /// <summary>
        /// Expression whose per-defect value is the sort key. It only takes effect while Sort is
        /// true, because GetDefectSortKey ignores it otherwise.
        /// </summary>
        [I18NName("Prop.SortKey", typeof(DefectTableElement))]
        [I18NDescription("SortKey", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
        public string SortKey
        {
            get => _SortKey;
            set => Set(ref _SortKey, value);
        }

        /// <summary>
        /// RefreshEditorOnChange rebuilds the editor, so AdjustProperties can show or hide SortKey
        /// and the direction to match this flag.
        /// </summary>
        [I18NName("Prop.Sort", typeof(DefectTableElement))]
        [I18NDescription("Sort", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true, Position = 11)]
        public bool Sort
        {
            get => _Sort;
            set => Set(ref _Sort, value);
        }

        /// <summary>
        /// Expression whose per-defect value forms the groups. It is used only when grouping is
        /// enabled and GroupingMode is Property.
        /// </summary>
        [I18NName("Prop.GroupByKey", typeof(DefectTableElement))]
        [I18NDescription("GroupByKey", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
        public string GroupByKey
        {
            get => _GroupByKey;
            set => Set(ref _GroupByKey, value);
        }

        /// <summary>
        /// Expression each defect must evaluate to true against. A null or empty value lets every
        /// defect through.
        /// </summary>
        [I18NName("Prop.FilterExpression", typeof(DefectTableElement))]
        [I18NDescription("FilterExpression", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
        public string FilterExpression
        {
            get => _FilterExpression;
            set => Set(ref _FilterExpression, value);
        }

        /// <summary>
        /// Changing the mode refreshes the editor so that GroupByKey appears only for the Property
        /// mode.
        /// </summary>
        [I18NName("Prop.GroupingMode", typeof(DefectTableElement))]
        [I18NDescription("GroupingMode", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        [EnumPropertyMetadata(ResourceType = typeof(DefectGroupingMode))]
        public DefectGroupingMode GroupingMode
        {
            get => _GroupingMode;
            set => Set(ref _GroupingMode, value);
        }

        /// <summary>
        /// Stored under the element name "SortDirection" by Serialize and Deserialize.
        /// </summary>
        [I18NName("Prop.SortDirection", typeof(DefectTableElement))]
        [I18NDescription("SortDirection", typeof(DefectTableElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true, Position = 11)]
        [EnumPropertyMetadata(ResourceType = typeof(DefectTableElement))]
        public ListSortDirection DefectSortDirection
        {
            get => _SortDirection;
            set => Set(ref _SortDirection, value);
        }
        #endregion

        /// <summary>
        /// Evaluates the expression on this thread's engine for one defect, giving it the defect
        /// and this element as context. A null result gives null. Any exception, including a failed
        /// conversion, gives false.
        /// </summary>
        private bool? EvaluateBool(string expression, DefectItem defect)
        {
            try
            {
                var result = SystemExpressionEngine.ThreadInstance.ParseAndEval(SystemVariables, new DefectSystemVarUserData(defect, this), expression, out _);
                // Converts with the invariant culture, so a textual result such as "True" becomes
                // true regardless of the user's locale.
                return result == null ? null : (bool?)Convert.ToBoolean(result, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the evaluated value when it implements IComparable and null otherwise. If
        /// evaluation throws, it returns a boxed false, which is itself comparable.
        /// </summary>
        private IComparable EvaluateComparable(string expression, DefectItem defect)
        {
            try
            {
                return SystemExpressionEngine.ThreadInstance.ParseAndEval(SystemVariables, new DefectSystemVarUserData(defect, this), expression, out _) as IComparable;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only an exact true keeps the defect. For example, an expression that evaluates to null
        /// or fails to parse removes every defect.
        /// </summary>
        private bool FilterDefect(DefectItem item)
        {
            if (!string.IsNullOrEmpty(FilterExpression))
                return EvaluateBool(FilterExpression, item) == true;

            return true;
        }

        /// <summary>
        /// With Sort off, every defect gets a null key, so the provider sees all keys as equal.
        /// </summary>
        private IComparable GetDefectSortKey(DefectItem item)
        {
            return Sort ? GetDefectComparable(SortKey, item) : null;
        }

        /// <summary>
        /// A null, empty or whitespace expression gives a null key, so every defect falls into the
        /// same sort position or group.
        /// </summary>
        private IComparable GetDefectComparable(string expression, DefectItem item)
        {
            if (!string.IsNullOrWhiteSpace(expression))
                return EvaluateComparable(expression, item);

            return null;
        }

        /// <summary>
        /// Returns null instead of an empty list when the provider has no defects, so
        /// PrepareInternal can clear the table.
        /// </summary>
        private IReadOnlyList<DefectTableDataEntry> CreateTableEntries()
        {
            var allDefects = _DefectProvider.GetAssetList(this);
            if (allDefects.Count == 0)
            {
                return null;
            }

            // Running index in provider order. GetDefectIndexFilter hands these numbers to
            // consumers, so they must match the positions in Defects.
            var currentDefect = 0;
            var entries = new List<DefectTableDataEntry>();
            foreach (var defect in allDefects)
            {
                // The entity's result is used without a null check, so each defect's
                // characteristic must resolve in the inspection plan.
                var entity = _InspectionPlanService.GetEntity(defect.CharacteristicUuid);
                var name = new DataName[] { new DataName(entity.Path) };
                // Combines both identifiers into one id, for example "<characteristic
                // uuid>,<measurement uuid>".
                var groupId = defect.CharacteristicUuid + "," + defect.MeasurementUuid;
                entries.Add(new DefectTableDataEntry(name, groupId, defect.MeasurementUuid, defect, currentDefect++));
            }

            return entries;
        }

        /// <inheritdoc />
        protected override void PrepareInternal()
        {
            base.PrepareInternal();

            // Cleared first, so Defects is not left holding the previous run's list if entry
            // creation throws.
            Defects = null;
            var entries = CreateTableEntries();
            // Built from the entries in order, so entry i has DefectIndex i and maps to
            // Defects[i].
            Defects = entries?.Select(e => e.Defect).ToList();

            if (entries == null)
            {
                GenerateTableItems(null);
            }
            else if (!IsGroupingEnabled)
            {
                GenerateTableItems(new TableData(entries));
            }
            else
            {
                switch (GroupingMode)
                {
                    case DefectGroupingMode.Measurement:
                        // Entries with the same measurement uuid text share a group.
                        GenerateTableItems(new TableData(entries.GroupBy(entry => entry.MeasurementUuids.ToString())));
                        break;
                    case DefectGroupingMode.Characteristic:
                        // Groups by characteristic path using the shared path comparer, not
                        // reference equality.
                        GenerateTableItems(new TableData(entries.GroupBy(entry => entry.DataName.Path, Common.PathInformationComparer.Default)));
                        break;
                    case DefectGroupingMode.Property:
                        // Groups by the evaluated GroupByKey. A blank key puts all entries into
                        // one null-keyed group.
                        GenerateTableItems(new TableData(entries.GroupBy(entry => GetDefectComparable(GroupByKey, entry.Defect))));
                        break;
                    default:
                        // Any mode other than the three handled values stops preparation with an
                        // exception.
                        throw new InvalidOperationException($"Unknown table element grouping mode: {GroupingMode}");
                }
            }
        }

        /// <inheritdoc />
        public override void Clear()
        {
            base.Clear();
            // Regenerates the table with no data, so no rows remain after the base clear.
            GenerateTableItems(null);
        }

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            var headersGroup = propertyDescriptors[PropertyDescriptor.GroupName("Header")];
            // Keeps the header group's children always expanded.
            headersGroup.EditorProperties.CanCollapseChildren = false;

            var grouping = propertyDescriptors[PropertyDescriptor.GroupName("IsGroupingEnabled")];
            ((CompositeEditorPropertyAttribute)grouping.EditorProperties).Properties = new[] { "IsGroupingEnabled", "GroupingMode", "GroupByKey", "RepeatGroups" };

            // GroupByKey stays visible only when grouping is on and the mode is Property.
            // GroupingMode is hidden whenever grouping is off.
            if (!IsGroupingEnabled)
            {
                propertyDescriptors.Remove("GroupByKey");
                propertyDescriptors.Remove("GroupingMode");
            }

            if (GroupingMode != DefectGroupingMode.Property)
            {
                propertyDescriptors.Remove("GroupByKey");
            }

            // Builds a composite editor headed by the Sort checkbox, with SortKey and the
            // direction nested under it in a fixed, unsorted order.
            var sortGroup = new PropertyDescriptor("Sort_Group")
            {
                Name = ResourceHelper.Get<DefectTableElement>("Prop.Sort"),
                Description = ResourceHelper.Get<DefectTableElement>("Sort"),
                Category = WellKnownCategories.General,
                EditorProperties = new CompositeEditorPropertyAttribute(new[] {"Sort", "SortKey", "DefectSortDirection" })
                {
                    Position = 10,
                    GroupProperty = "Sort",
                    CollapseChildrenByDefault = false,
                    SortChildren = false
                },
            };

            propertyDescriptors.Add(sortGroup);
            // The nested sort settings are shown only while Sort is on.
            propertyDescriptors["SortKey"].IsVisible = Sort;
            propertyDescriptors["DefectSortDirection"].IsVisible = Sort;

            // Places the filter at position 11, next to the sort group at 10.
            propertyDescriptors["FilterExpression"].EditorProperties.Position = 11;

        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // Blank sort keys are not written. Note that SortKey is written before Sort, which
            // Deserialize relies on.
            if (!string.IsNullOrWhiteSpace(SortKey))
                node.WriteStringElement("SortKey", SortKey);

            node.WriteBooleanElement("Sort", Sort);

            node.WriteEnumElement("SortDirection", DefectSortDirection);

            if (!string.IsNullOrWhiteSpace(GroupByKey))
                node.WriteStringElement("GroupByKey", GroupByKey);

            node.WriteEnumElement("GroupingMode", GroupingMode);

            // The filter is written even when it is empty or null.
            node.WriteStringElement("FilterExpression", FilterExpression);

        }

        /// <inheritdoc />
        public override bool Deserialize(IReadableNode node)
        {
            // Elements the base class reads are consumed there first. Only unhandled element names
            // reach the switch.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "SortKey":
                    SortKey = node.ReadStringElement();
                    // A non-blank SortKey turns sorting on. A file with SortKey but no Sort
                    // element therefore sorts. In saved files a later Sort element overrides this,
                    // so Sort=false is restored.
                    if (!string.IsNullOrWhiteSpace(SortKey))
                    { 
                        Sort = true;
                    }
                    return true;

                case "Sort":
                    Sort = node.ReadBooleanElement();
                    return true;

                case "SortDirection":
                    DefectSortDirection = node.ReadEnumElement<ListSortDirection>();
                    return true;

                case "GroupByKey":
                    // These three assign the backing fields directly rather than through the
                    // property setters.
                    _GroupByKey = node.ReadStringElement();
                    return true;

                case "GroupingMode":
                    _GroupingMode = node.ReadEnumElement<DefectGroupingMode>();
                    return true;

                case "FilterExpression":
                    _FilterExpression = node.ReadStringElement();
                    return true;

                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);

            // Layouts saved before version 7.4 get the property-bound header after the base class
            // has finished loading.
            if (version < new Version(7, 4))
            {
                TableHeaderDataBinding = TableHeaderDataBinding.PropertyBinding;
            }
        }

        /// <inheritdoc />
        protected override void AddDependentVariables(ICollection<string> dependentVariables)
        {
            base.AddDependentVariables(dependentVariables);

            // Registers only the expressions that are actually in effect. The conditions match
            // those used during evaluation and grouping.
            if (!string.IsNullOrEmpty(FilterExpression))
                dependentVariables.Add(FilterExpression);

            if (Sort && !string.IsNullOrEmpty(SortKey))
                dependentVariables.Add(SortKey);

            if (IsGroupingEnabled && GroupingMode == DefectGroupingMode.Property && !string.IsNullOrEmpty(GroupByKey))
                dependentVariables.Add(GroupByKey);
        }

        /// <inheritdoc />
        protected override void UpdateDependentVariables(Version version)
        {
            base.UpdateDependentVariables(version);

            // Rewrites each stored expression through SystemVarConverter for the given layout
            // version. Null expressions are passed through as they are.
            _FilterExpression = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(_FilterExpression, version);
            _SortKey = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(_SortKey, version);
            _GroupByKey = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(_GroupByKey, version);
        }

        /// <summary>
        /// Defects in provider order from the last preparation. It is null when the provider
        /// returned none.
        /// </summary>
        public IReadOnlyList<DefectItem> Defects { get; private set; }

        /// <summary>
        /// Determines which defect of this table element should be bound to the specified element.
        /// </summary>
        /// <param name="consumer">The element that is bound to this table element.</param>
        /// <returns>The defect index to be displayed in the specified element. If this is null, all defects can be used.</returns>
        public ICollection<int> GetDefectIndexFilter(Element consumer)
        {
            // Finds the table row that contains the consumer, if there is one.
            var parentRow = consumer.GetParent<TableRow>();

            // Consumers outside this table get null, meaning that no defect is excluded.
            if (parentRow == null || !Equals(parentRow.Table, this))
            {
                //if the consumer is not a part of our table, pick all defects
                return null;
            }

            switch (parentRow.Type)
            {
                // Data rows and header rows cover the defects of their header entries.
                case TableItemType.DataRow:
                case TableItemType.Header:
                    return GetDefectIndices(parentRow.HeaderEntries);
                case TableItemType.Group:
                    //if the consumer is a group element, we can only show all entries of this group
                    return GetDefectIndices(parentRow.GroupEntries);
                // A single-entry row maps to exactly its defect's index.
                case TableItemType.DataEntry:
                    if (parentRow.TableDataEntry is DefectTableDataEntry entry)
                    {
                        return new int[] { entry.DefectIndex };
                    }
                    // A data entry that is not a defect entry, and any other row type, falls
                    // through to null, meaning all defects.
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns a array of defect indices that are described by the given table entries.
        /// </summary>
        /// <param name="entries">The entries to extract the indices for.</param>
        /// <returns>All defect indices or null, if entries is null.</returns>
        private static int[] GetDefectIndices(IEnumerable<TableDataEntry> entries)
        {
            if (entries == null)
            {
                return null;
            }
            // Non-defect entries are skipped. If none match, the result is an empty array, which
            // is different from null, meaning all.
            return entries.OfType<DefectTableDataEntry>().Select(e => e.DefectIndex).ToArray();
        }

        /// <summary>
        /// Creates the options for the raw data provider.
        /// </summary>
        public RawDataAssetConsumerOptions<DefectItem> GetOptions()
        {
            // The provider applies FilterDefect and GetDefectSortKey to each defect on both
            // prepare and update requests, and uses DefectSortDirection as the order.
            return new DefectConsumerOptions()
            {
                RequestMode = Data.Qdb.RequestDataMode.Prepare | Data.Qdb.RequestDataMode.Update,
                Filter = FilterDefect,
                Sorting = GetDefectSortKey,
                SortDirection = DefectSortDirection
            };
        }
    }

    /// <summary>
    /// A custom tooltip factory for the defect elements.
    /// </summary>
    /// <typeparam name="T">The defect element.</typeparam>
    internal class DefectTooltipCreator<T> : InspectionPlanEntityTooltipCreator<T> where T : Element, IDefectTooltipElement
    {
        /// <summary>
        /// Measured value of the defect's characteristic. It may be null, and then the
        /// characteristic section is left out.
        /// </summary>
        private readonly Data.Qdb.MeasurementService.MeasurementValue _Value;
        private readonly Data.Qdb.MeasurementService.GroupedMeasurement _Measurement;
        /// <summary>
        /// The defect item the tooltip refers to.
        /// </summary>
        protected readonly DefectItem Item;
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly IDataBindingService _DataBindingService;

        /// <summary>
        /// Creates an instance of the <see cref="DefectTooltipCreator{T}"/> class.
        /// </summary>
        /// <param name="element">The element to create the tooltip for.</param>
        /// <param name="item">The defect to create the tooltip for.</param>
        /// <param name="value">The characteristic value of the defect.</param>
        /// <param name="inspectionPlanLookupService">The instance of the inspection plan service.</param>
        /// <param name="dataBindingService">The data binding service instance.</param>
        public DefectTooltipCreator(T element, DefectItem item, Data.Qdb.MeasurementService.MeasurementValue value, Data.Qdb.MeasurementService.GroupedMeasurement measurement, IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService)
            : base(element, value != null ? new[] { value.Characteristic } : null)
        {
            _Value = value;
            _Measurement = measurement;
            Item = item;
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
        }

        /// <inheritdoc/>
        public override Zenlelio.WELVIREL.PiWeb.Tooltips.Models.TooltipCollection CreateTooltipCollection()
        {
            // Without an element, an empty tooltip collection is returned instead of calling
            // CreateEntries.
            if (Element == null)
            {
                return new Zenlelio.WELVIREL.PiWeb.Tooltips.Models.TooltipCollection(new List<Zenlelio.WELVIREL.PiWeb.Tooltips.Models.ITooltipEntry>());
            }

            return new Zenlelio.WELVIREL.PiWeb.Tooltips.Models.TooltipCollection(CreateEntries());
        }

        /// <summary>
        /// Creates the entries that should be shown in the tooltip.
        /// </summary>
        protected virtual List<Zenlelio.WELVIREL.PiWeb.Tooltips.Models.ITooltipEntry> CreateEntries()
        {
            var entries = new List<Zenlelio.WELVIREL.PiWeb.Tooltips.Models.ITooltipEntry>();

            // The bounds group comes first. It uses the characteristic's decimals when a value is
            // present and null otherwise.
            entries.Add(DefectTooltipFactory.CreateDefectBoundsGroup(Item, _Value?.Characteristic.GetDecimals(), null));

            // The characteristic group is added only when the value carries a characteristic.
            if (_Value?.Characteristic != null)
            {
                var globalName = _Value.Characteristic.Path.Name;
                // _Measurement is dereferenced here, so a caller that passes a value with a
                // characteristic must also pass a measurement. The hyperlink targets that
                // characteristic path and measurement.
                var hyperLinkData = HyperlinkTooltipProvider.CreateTooltipHyperLinkData(Element, _Value.Characteristic.Path, new Guid?[] {_Measurement.UUID});
                entries.Add(CharacteristicTooltipFactory.CreateCharacteristicGroup(_InspectionPlanLookupService, _Value.Characteristic, hyperLinkData, globalName));
            }

            // The property group always closes the list, after the bounds and the optional
            // characteristic group.
            entries.Add(DefectTooltipFactory.CreatePropertyGroup(Item));

            return entries;
        }

        /// <inheritdoc/>
        public override Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels.ITooltipExtensionViewModel CreateExtension()
        {
            // Builds the extension from the element and the base class's Entities.
            return TooltipFactory.CreateExtension(_DataBindingService, Element, Entities);
        }
    }
}
