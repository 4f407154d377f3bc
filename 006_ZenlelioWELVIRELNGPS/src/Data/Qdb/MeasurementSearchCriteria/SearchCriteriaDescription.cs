/*
 * Holds the measurement search settings that a user builds and turns them into a
 * `MeasurementFilterAttributes` query for the data service. The search strategy chooses the active
 * sub-object: the last-N count, the date criteria, or the specific selection. The strategy setter
 * creates that sub-object when it is missing. `Serialize` and `Deserialize` write and read the
 * settings as named child nodes, bracketed by `BeginDeserialization` and `EndDeserialization`,
 * which infer a missing strategy and apply upgrades based on the stored version. Changes raised by
 * the nested `Settings` and `SpecificSelection` objects are passed on through this object's own
 * `Changed` event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;


namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public partial class SearchCriteriaDescription : IExtendedSerializable, ISerializable, ISearchCriteriaDescription, IRaiseChangedExplicitly, ICloneable
    {
        /// <summary>
        /// Read and written only through `SearchStrategy`, whose setter ensures the sub-object for
        /// the chosen strategy exists.
        /// </summary>
        private MeasurementSearchStrategy _SearchStrategy;
        /// <summary>
        /// Backing field for `Settings`; the property setter moves the `Changed` subscription
        /// whenever the instance is replaced.
        /// </summary>
        private SearchCriteriaSettings _Settings;
        /// <summary>
        /// Backing field for `SpecificSelection`; like `_Settings`, its `Changed` event is
        /// subscribed only while it is stored here.
        /// </summary>
        private SpecificSelectionCriteria _SpecificSelection;
        /// <summary>
        /// May be null after `BeginDeserialization`; the property getter replaces null with a new
        /// instance, so callers never see null.
        /// </summary>
        private AggregationMeasurementsSettings _AggregationMeasurementsSettings;

        #region c'tor

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public SearchCriteriaDescription()
        {
            // Collections and nested settings are created first so `Serialize` and
            // `ToMeasurementSearchCriteria` can enumerate them without null checks on a new
            // instance.
            this.FilterConditions = new List<AttributeConditionDescription>();
            this.PrimaryMeasurementKeySettings = new PrimaryMeasurementKeySettings();
            // The default for a new search comes from the global configuration, not a fixed value.
            this.ShowMeasurementsOfAllParts = QdbConfiguration.Configuration.ShowMeasurementsOfAllParts;
            this.ShowDeviationsSettings = new ShowDeviationsConfig();
            // Set through the property so the setter also creates `LastMeasurements`, which a
            // LastN query reads.
            this.SearchStrategy = MeasurementSearchStrategy.LastN;
            this.SpecificSelection = new SpecificSelectionCriteria();
            // Assigning through the property subscribes `SettingsOnChanged`, so changes inside the
            // settings reach this object's listeners.
            this.Settings = new SearchCriteriaSettings();
            this.InitializeSearchFields();
        }

        #endregion

        #region properties

        /// <summary>
        ///     Gets or sets the assembly analysis configuration.
        /// </summary>
        /// <value>The assembly analysis configuration.</value>
        public AssemblyAnalysisConfig AssemblyAnalysis { get; set; }

        /// <summary>
        ///     Search criteria view model for date search.
        /// </summary>
        public DateSearchCriteriaDescription DateSearchCriteria { get; set; }


        /// <summary>
        /// Exposes the date criteria only when the ByDate strategy is active and those criteria
        /// implement the interface; in every other case it returns null, even if
        /// `DateSearchCriteria` is set.
        /// </summary>
        public IRequestLastMeasurementSearchCriteria RequestLastMeasurementSearchCriteria
        {
            get
            {
                IRequestLastMeasurementSearchCriteria searchCriteria = null;

                if (this.SearchStrategy == MeasurementSearchStrategy.ByDate)
                    searchCriteria = this.DateSearchCriteria as IRequestLastMeasurementSearchCriteria;
                return searchCriteria;
            }
        }

        /// <summary>
        ///     Gets or sets the filter conditions.
        /// </summary>
        /// <value>The filter conditions.</value>
        public List<AttributeConditionDescription> FilterConditions { get; set; }

        /// <summary>
        ///     Gets or sets the last measurements.
        /// </summary>
        /// <value>The last measurements.</value>
        public LastNMeasurements LastMeasurements { get; set; }
        /// <summary>
        /// Read by `GetEffectivePrimaryMeasurementKey`, by the version 6.6 upgrade, and by the
        /// merge settings of the query; none of these check it for null.
        /// </summary>
        public PrimaryMeasurementKeySettings PrimaryMeasurementKeySettings { get; set; }

        public AggregationMeasurementsSettings AggregationMeasurementsSettings
        {
            // Lazily creates an instance with `??`, so reading the property after it was set to
            // null yields a fresh default object.
            get => this._AggregationMeasurementsSettings ?? (this._AggregationMeasurementsSettings = new AggregationMeasurementsSettings());
            set => this._AggregationMeasurementsSettings = value;
        }

        /// <summary>
        ///     Gets or sets the search strategy.
        /// </summary>
        /// <value>The search strategy.</value>
        public MeasurementSearchStrategy SearchStrategy
        {
            get => this._SearchStrategy;
            set
            {
                // The new value is stored before the switch, so the default branch throws only
                // after the unknown strategy has already been kept.
                this._SearchStrategy = value;

                switch (this._SearchStrategy)
                {
                    // Each branch only fills a missing sub-object; existing ones are kept, so
                    // switching strategy back and forth keeps earlier user input.
                    case MeasurementSearchStrategy.LastN:
                        if (this.LastMeasurements == null)
                            this.LastMeasurements = new LastNMeasurements();
                        break;
                    case MeasurementSearchStrategy.ByDate:
                        if (this.DateSearchCriteria == null)
                            this.DateSearchCriteria = new LastPeriodDateSearchCriteriaDescription();
                        break;
                    case MeasurementSearchStrategy.ByAttribute:
                        if (this.SpecificSelection == null)
                            this.SpecificSelection = new SpecificSelectionCriteria();
                        break;
                    case MeasurementSearchStrategy.Specific:
                        if (this.SpecificSelection == null)
                            this.SpecificSelection = new SpecificSelectionCriteria();
                        break;
                    // Unspecified is the marker `BeginDeserialization` uses; it creates nothing
                    // here, and `EndDeserialization` later replaces it.
                    case MeasurementSearchStrategy.Unspecified:
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Unknown measurement search strategy: {0}", this._SearchStrategy));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public SearchCriteriaSettings Settings
        {
            get => this._Settings;
            set
            {
                // Detach from the old instance before replacing it, so the old settings object no
                // longer raises changes on this description.
                if (this._Settings != null)
                    this._Settings.Changed -= this.SettingsOnChanged;
                this._Settings = value;
                if (this._Settings != null)
                    this._Settings.Changed += this.SettingsOnChanged;
            }
        }

        /// <summary>
        ///     Gets or sets the show deviations settings.
        /// </summary>
        /// <value>The show deviations settings.</value>
        public ShowDeviationsConfig ShowDeviationsSettings { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether show measurements of all parts.
        /// </summary>
        /// <value><c>true</c> if show measurements of all parts; otherwise, <c>false</c>.</value>
        public bool ShowMeasurementsOfAllParts { get; set; }

        /// <summary>
        ///     Gets or sets the special value text.
        /// </summary>
        /// <value>The special value text.</value>
        [System.Xml.Serialization.XmlIgnore]
        public string SpecialValueText { get; set; }

        /// <summary>
        ///     Gets or sets the specific selection.
        /// </summary>
        /// <value>The specific selection.</value>
        public SpecificSelectionCriteria SpecificSelection
        {
            get => this._SpecificSelection;
            set
            {
                // Same unsubscribe-then-subscribe pattern as `Settings`; setting null simply drops
                // the subscription.
                if (this._SpecificSelection != null)
                    this._SpecificSelection.Changed -= this.SpecificSelectionOnChanged;
                this._SpecificSelection = value;
                if (this._SpecificSelection != null)
                    this._SpecificSelection.Changed += this.SpecificSelectionOnChanged;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty UUID array; a null `SpecificSelection` also gives
        /// false.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool HasSpecificSelectionByMeasUuid => this.SpecificSelection?.SpecificMeasUuidSearch != null && this.SpecificSelection.SpecificMeasUuidSearch.Length > 0;

        #endregion

        #region Methods

        /// <summary>
        /// Maps the `xsi:type` attribute of the node to a concrete type and creates it with its
        /// parameterless constructor. It returns null when the attribute is missing, the name is
        /// not in the map, or the created object is not a `T`.
        /// </summary>
        private static T GetObjectFromXsiTypeAttribute<T>(IDictionary<string, Type> typeMap, IReadableNode node) where T : class
        {
            string xsiType = node.ReadStringAttribute("xsi:type");
            Type criteriaType = null;
            if (xsiType != null)
                typeMap.TryGetValue(xsiType, out criteriaType);

            T searchCriteria = default(T);
            if (criteriaType != null)
                searchCriteria = Activator.CreateInstance(criteriaType) as T;

            return searchCriteria;
        }

        /// <summary>
        /// Infers a strategy from whichever sub-objects were read, in a fixed order. Date criteria
        /// win, then a specific attribute condition, then a UUID selection that does not limit
        /// results, and LastN is the fallback. For example, a stream holding both date criteria and
        /// an attribute condition gives ByDate.
        /// </summary>
        private MeasurementSearchStrategy DetermineSearchStrategy()
        {
            if (this.DateSearchCriteria != null)
                return MeasurementSearchStrategy.ByDate;
            if (this.SpecificSelection != null && this.SpecificSelection.SpecificAttributeConditionSearch != null)
                return MeasurementSearchStrategy.ByAttribute;
            if (this.SpecificSelection?.SpecificMeasUuidSearch != null && !this.SpecificSelection.IsLimitingSearchResult)
                return MeasurementSearchStrategy.Specific;
            return MeasurementSearchStrategy.LastN;
        }

        /// <summary>
        /// Collects the conditions whose key the configuration treats as a value key. Filter
        /// conditions without a definition are skipped. Under ByAttribute, the specific attribute
        /// condition is appended when its key qualifies. With no matching filters and another
        /// strategy, the result is an empty list.
        /// </summary>
        public IList<AttributeConditionDescription> GetValueSearchConditions(Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration config)
        {
            var values = new List<AttributeConditionDescription>();

            var validFilterConditions = this.FilterConditions.Where(c => c.Definition != null && config.IsValueKey(c.Definition.Key));
            values.AddRange(validFilterConditions);

            if (this.SearchStrategy == MeasurementSearchStrategy.ByAttribute && config.IsValueKey(this.SpecificSelection.SpecificAttributeConditionSearch.Definition.Key))
                values.Add(this.SpecificSelection.SpecificAttributeConditionSearch);

            return values;
        }

        /// <summary>
        /// Passes on the original `RaisedBy` rather than the sender, so listeners learn which
        /// nested object started the change.
        /// </summary>
        private void SettingsOnChanged(object sender, ChangeRaisedEventArgs eventArgs)
        {
            this.RaiseChanged(eventArgs.RaisedBy);
        }

        private void SpecificSelectionOnChanged(object sender, ChangeRaisedEventArgs eventArgs)
        {
            this.RaiseChanged(eventArgs.RaisedBy);
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Writes the strategy first, then one child node per non-null part. For
        /// `DateSearchCriteria`, type info is written so `Deserialize` can recreate the exact
        /// subclass.
        /// </summary>
        public virtual void Serialize(IWritableNode node)
        {
            node.WriteEnumElement("SearchStrategy", this.SearchStrategy);

            if (this.AssemblyAnalysis != null)
            {
                node.PushNode("AssemblyAnalysis");
                this.AssemblyAnalysis.Serialize(node);
                node.PopNode();
            }

            if (this.DateSearchCriteria != null)
            {
                node.PushNode("DateSearchCriteria");
                node.WriteTypeInfo(this.DateSearchCriteria);
                this.DateSearchCriteria.Serialize(node);
                node.PopNode();
            }

            // An empty filter list writes no node at all, so reading it back leaves the list the
            // constructor created.
            if (!this.FilterConditions.IsEmpty())
            {
                node.PushNode("FilterConditions");
                foreach (var condition in this.FilterConditions)
                {
                    node.PushNode("AttributeConditionDescription");
                    condition.Serialize(node);
                    node.PopNode();
                }
                node.PopNode();
            }
            if (this.LastMeasurements != null)
            {
                node.PushNode("LastMeasurements");
                this.LastMeasurements.Serialize(node);
                node.PopNode();
            }
            if (this.PrimaryMeasurementKeySettings != null)
            {
                node.PushNode("PrimaryMeasurementKeySettings");
                SerializationHelpers.Serialize(node, this.PrimaryMeasurementKeySettings);
                node.PopNode();
            }
            if (this.Settings != null)
            {
                node.PushNode("Settings");
                this.Settings.Serialize(node);
                node.PopNode();
            }
            if (this.ShowDeviationsSettings != null)
            {
                node.PushNode("ShowDeviationsSettings");
                this.ShowDeviationsSettings.Serialize(node);
                node.PopNode();
            }
            if (this.SpecificSelection != null)
            {
                node.PushNode("SpecificSelection");
                this.SpecificSelection.Serialize(node);
                node.PopNode();
            }

            // Reading the property here may create a default instance; settings equal to `Empty`
            // are not written, and a later read then gets a fresh default from the getter.
            if (!object.Equals(this.AggregationMeasurementsSettings, AggregationMeasurementsSettings.Empty))
            {
                node.PushNode("AggregationMeasurementsSettings");
                this.AggregationMeasurementsSettings.Serialize(node);
                node.PopNode();
            }

            node.WriteBooleanElement("ShowMeasurementsOfAllParts", this.ShowMeasurementsOfAllParts);
        }

        /// <summary>
        /// Handles one child node per call, chosen by its name. It returns false for names it does
        /// not know so the caller can treat them as unrecognised, and true for everything handled,
        /// including names that are read and ignored.
        /// </summary>
        public virtual bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "SearchStrategy":
                    // Assigning through the setter also creates the matching sub-object for the
                    // strategy that was read.
                    this.SearchStrategy = node.ReadEnumElement<MeasurementSearchStrategy>();
                    break;
                case "AssemblyAnalysis":
                    this.AssemblyAnalysis = new AssemblyAnalysisConfig();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.AssemblyAnalysis);
                    break;
                case "DateSearchCriteria":
                    // Newer data carries a `Type` attribute and is created from type info.
                    // Otherwise the `xsi:type` name is looked up in the map, and a missing or
                    // unknown name falls back to a last-period description.
                    if (!string.IsNullOrEmpty(node.ReadTypeString("Type")))
                    {
                        this.DateSearchCriteria = node.CreateObjectFromTypeInfo() as DateSearchCriteriaDescription;
                    }
                    else
                    {
                        // Both the hours and months names are read into the last-period class, so
                        // these older names all load as one type.
                        var map = new Dictionary<string, Type>
                        {
                            {"LastPeriodDateSearchCriteriaDescription", typeof (LastPeriodDateSearchCriteriaDescription)},
                            {"TimeSpanDateSearchCriteriaDescription", typeof (TimeSpanDateSearchCriteriaDescription)},
                            {"LastHoursDateSearchCriteriaDescription", typeof (LastPeriodDateSearchCriteriaDescription)},
                            {"LastMonthsDateSearchCriteriaDescription", typeof (LastPeriodDateSearchCriteriaDescription)}
                        };

                        this.DateSearchCriteria = GetObjectFromXsiTypeAttribute<DateSearchCriteriaDescription>(map, node) ?? new LastPeriodDateSearchCriteriaDescription();
                    }
                    // Applied to whichever instance was chosen above. If type info produced
                    // something other than a `DateSearchCriteriaDescription`, the `as` cast leaves
                    // null here.
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.DateSearchCriteria);
                    break;
                case "FilterConditions":
                    // Replaces any existing list, so conditions are not merged across repeated
                    // nodes.
                    this.FilterConditions = new List<AttributeConditionDescription>();
                    foreach (IReadableNode readNode in node.ReadNodes())
                    {
                        AttributeConditionDescription newCondition = AttributeConditionDescription.Deserialize(readNode);

                        // Conditions are converted according to the stored document version before
                        // the duplicate check, so they are compared in their converted form.
                        ConditionDescription.ConvertTo56(newCondition, node.Version);

                        // A condition equal to one already in the list, by the list's `Contains`
                        // check, is dropped, so the list holds each condition at most once.
                        if (!this.FilterConditions.Contains(newCondition))
                            this.FilterConditions.Add(newCondition);
                    }
                    break;
                case "LastMeasurements":
                    this.LastMeasurements = new LastNMeasurements();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.LastMeasurements);
                    break;
                case "PrimaryMeasurementKeySettings":
                    this.PrimaryMeasurementKeySettings = new PrimaryMeasurementKeySettings();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.PrimaryMeasurementKeySettings);
                    break;
                case "ShowDeviationsSettings":
                    this.ShowDeviationsSettings = new ShowDeviationsConfig();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.ShowDeviationsSettings);
                    break;
                case "SpecificSelection":
                    this.SpecificSelection = new SpecificSelectionCriteria();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.SpecificSelection);
                    break;
                case "ShowMeasurementsOfAllParts":
                    this.ShowMeasurementsOfAllParts = node.ReadBooleanElement();
                    break;
                case "Settings":
                    this.Settings = new SearchCriteriaSettings();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.Settings);
                    break;
                case "AggregationMeasurementsSettings":
                    this.AggregationMeasurementsSettings = new AggregationMeasurementsSettings();
                    DeserializerExtensions.Deserialize(node, (ISerializable)this.AggregationMeasurementsSettings);
                    // Aggregation settings read from data older than version 6.2 are forced
                    // active, whatever the stored flag says.
                    if (node.Version < Version62)
                        this.AggregationMeasurementsSettings.IsActive = true;
                    break;
                case "QdbSearchCriteriaDescription":
                    // A wrapper node whose children are read into this same object by calling back
                    // into this method.
                    DeserializerExtensions.Deserialize(node, (ISerializable)this);
                    break;
                // Flat key elements are written into the current `PrimaryMeasurementKeySettings`.
                // If a `PrimaryMeasurementKeySettings` node is read after them, it replaces that
                // object and these values are lost. A value that does not parse as a `ushort` is
                // ignored.
                case "PrimaryMeasurementKey":
                    if (ushort.TryParse(node.ReadStringElement(), out var primaryKey))
                        this.PrimaryMeasurementKeySettings.PrimaryMeasurementKey = primaryKey;
                    break;
                case "IsPrimaryMeasurementKeyOverwritten":
                    this.PrimaryMeasurementKeySettings.IsPrimaryMeasurementKeyOverwritten = node.ReadBooleanElement();
                    break;
                // Recognised but ignored, so the caller does not report it as unknown.
                case "IsStatisticWizardValue":
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the state before reading. The Unspecified strategy lets `EndDeserialization`
        /// detect a stream without a strategy element. Clearing `SpecificSelection` lets
        /// `DetermineSearchStrategy` see only a selection that was actually read. The aggregation
        /// settings fall back to a lazy default if none are read.
        /// </summary>
        public void BeginDeserialization(Version version)
        {
            this.SearchStrategy = MeasurementSearchStrategy.Unspecified;
            this.SpecificSelection = null;
            this.AggregationMeasurementsSettings = null;
        }

        public void EndDeserialization(Version version)
        {
            // Assigned through the setter, so an inferred strategy also gets its sub-object; for
            // example, an inferred LastN creates `LastMeasurements` if none was read.
            if (this.SearchStrategy == MeasurementSearchStrategy.Unspecified)
                this.SearchStrategy = this.DetermineSearchStrategy();

            // Restores the invariant that `SpecificSelection` is non-null after loading, which
            // `ToMeasurementSearchCriteria` and `GetValueSearchConditions` rely on for
            // ByAttribute.
            if (this.SpecificSelection == null)
                this.SpecificSelection = new SpecificSelectionCriteria();

            // For data older than version 5.8, the global option can only switch "show all parts"
            // on; a false or unset option leaves the loaded value.
            if (version < Version58)
            {
                if (QdbConfiguration.Configuration.ShowAllMeasurementsWhenSearchingGlobal.HasValue)
                {
                    if (QdbConfiguration.Configuration.ShowAllMeasurementsWhenSearchingGlobal.Value)
                        this.ShowMeasurementsOfAllParts = true;
                }
            }

            // For data older than version 6.6 with no merge condition, "show all parts" is turned
            // on when a primary key is in effect. That means either an overwritten key with a
            // value, or no overwrite and a configured global key, which matches the second and
            // third steps of `GetEffectivePrimaryMeasurementKey`.
            if (version < Version66)
            {
                if (this.PrimaryMeasurementKeySettings.MergeCondition == MeasurementMergeCondition.None)
                    if ((this.PrimaryMeasurementKeySettings.IsPrimaryMeasurementKeyOverwritten && this.PrimaryMeasurementKeySettings.PrimaryMeasurementKey.HasValue) || (!this.PrimaryMeasurementKeySettings.IsPrimaryMeasurementKeyOverwritten && QdbConfiguration.Configuration.PrimaryMeasurementKey.HasValue))
                        this.ShowMeasurementsOfAllParts = true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Picks the key in order of priority. Grouping by attribute in the assembly analysis uses
        /// its separation key. Otherwise a key that is not overwritten comes from the global
        /// configuration, and an overwritten one comes from the local settings, which may be null.
        /// </summary>
        public ushort? GetEffectivePrimaryMeasurementKey()
        {
            if (this.AssemblyAnalysis != null && this.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute)
                return this.AssemblyAnalysis.SeparationKey;

            if (!this.PrimaryMeasurementKeySettings.IsPrimaryMeasurementKeyOverwritten)
            {
                return QdbConfiguration.Configuration.PrimaryMeasurementKey;
            }

            return this.PrimaryMeasurementKeySettings.PrimaryMeasurementKey;
        }

        public MeasurementFilterAttributes ToMeasurementSearchCriteria(AbstractInspectionPlanModel model, DateTime? lastMeasurementTime)
        {
            // Feature checks on the service decide whether merge attributes and merge conditions
            // can be sent at all.
            var isMergeAttributeSupported = FeatureSwitch.ContainsFeature(model?.ServiceInformation, "MergeAttributes");
            var isMergeConditionSupported = FeatureSwitch.ContainsFeature(model?.ServiceInformation, "MergeConditions");

            // Special characters are escaped unless the edition is Enterprise. A null model also
            // counts as not Enterprise, so escaping is on. The primary key is ignored when merge
            // attributes are unsupported, or when merge conditions are unsupported while the
            // two-parts condition is chosen. Master parts are resolved by looking up their path in
            // the model.
            return this.ToMeasurementSearchCriteria(model?.Configuration, model?.ServiceInformation.Edition != Edition.Enterprise, !isMergeAttributeSupported || (!isMergeConditionSupported && this.PrimaryMeasurementKeySettings.MergeCondition == MeasurementMergeCondition.MeasurementsInAtLeastTwoParts), lastMeasurementTime, (path) => model?[path]?.Uuid);
        }

        /// <summary>
        /// Builds the query in stages: a default descending order, merge settings, aggregation,
        /// filter conditions, and the strategy's own conditions or limits. A UUID selection can
        /// then override the result, and finally the conditions are combined.
        /// </summary>
        public MeasurementFilterAttributes ToMeasurementSearchCriteria(Configuration config, bool escapeSpecialCharacters, bool ignorePrimaryMeasKey, DateTime? lastMeasurementTime, Func<PathInformation, Guid?> getGuidForEntity)
        {
            // This default ordering is removed again whenever UUIDs select the measurements
            // directly.
            var result = new MeasurementFilterAttributes {OrderBy = new[] {new Order(4, OrderDirection.Desc, Entity.Measurement)}};

            if (!ignorePrimaryMeasKey)
            {
                var primaryMeasAttrKey = this.GetEffectivePrimaryMeasurementKey();

                if (primaryMeasAttrKey.HasValue)
                {
                    // Merging uses the single effective key with the stored condition. The master
                    // part is set only when both it and the resolver exist; a resolver returning
                    // null leaves it null.
                    result.MergeAttributes = new[] {primaryMeasAttrKey.Value};
                    result.MergeCondition = this.PrimaryMeasurementKeySettings.MergeCondition;
                    if (this.PrimaryMeasurementKeySettings.MasterPart != null && getGuidForEntity != null)
                        result.MergeMasterPart = getGuidForEntity(this.PrimaryMeasurementKeySettings.MasterPart);
                }
            }

            result.AggregationMeasurements = this.AggregationMeasurementsSettings.IsActive ? AggregationMeasurementSelection.AggregationMeasurements : AggregationMeasurementSelection.Measurements;

            var searchConditions = new List<GenericSearchCondition>();

            if (this.AggregationMeasurementsSettings.IsActive)
            {
                // The aggregation filter is added only if the configuration knows this definition;
                // otherwise aggregation measurements are requested without an interval condition.
                var aggregationDefinition = config.GetDefinition(Entity.Measurement, 100);
                if (aggregationDefinition != null)
                    searchConditions.Add(new GenericSearchAttributeCondition
                    {
                        Attribute = aggregationDefinition.Key,
                        Operation = Rest.Operation.Equal,
                        Value = ((ushort) this.AggregationMeasurementsSettings.AggregationInterval).ToString(CultureInfo.InvariantCulture)
                    });
            }

            if (this.FilterConditions != null)
            {
                // Conditions without a definition are skipped, and a condition whose value cannot
                // be built is left out; the query still runs with the remaining conditions.
                foreach (var filterCondition in this.FilterConditions.Where(c => c.Definition != null))
                {
                    try
                    {
                        searchConditions.Add(new GenericSearchAttributeCondition
                        {
                            Attribute = filterCondition.Definition.Key,
                            Operation = filterCondition.Operation,
                            Value = filterCondition.GetValue2QdbQuery(escapeSpecialCharacters)
                        });
                    }
                    catch
                    {
                    }
                }
            }

            switch (this.SearchStrategy)
            {
                case MeasurementSearchStrategy.LastN:
                    // LastN limits the number of results instead of adding a condition.
                    result.LimitResult = this.LastMeasurements.Count;
                    break;
                case MeasurementSearchStrategy.ByDate:
                    // The last measurement time is passed on so relative date ranges can be
                    // evaluated against it.
                    searchConditions.AddRange(this.DateSearchCriteria.GetConditions(lastMeasurementTime));
                    break;
                case MeasurementSearchStrategy.ByAttribute:
                    try
                    {
                        if (this.SpecificSelection?.SpecificAttributeConditionSearch != null)
                        {
                            var specificAttributeSearchCondition = new GenericSearchAttributeCondition
                            {
                                Attribute = this.SpecificSelection.SpecificAttributeConditionSearch.Definition.Key,
                                Operation = this.SpecificSelection.SpecificAttributeConditionSearch.Operation,
                                Value = this.SpecificSelection.SpecificAttributeConditionSearch.GetValue2QdbQuery(escapeSpecialCharacters)
                            };
                            // Inserted at index 0 so the specific attribute condition comes first
                            // in the combined condition.
                            searchConditions.Insert(0, specificAttributeSearchCondition);
                        }
                    }
                    catch
                    {
                    }
                    break;
                case MeasurementSearchStrategy.Specific:
                    // Specific mode drops every condition built so far, including filters and
                    // aggregation, and returns unlimited results for the given UUIDs.
                    searchConditions.Clear();
                    result.OrderBy = null;
                    result.LimitResult = -1;
                    result.MeasurementUuids = this.SpecificSelection?.SpecificMeasUuidSearch;
                    break;
                case MeasurementSearchStrategy.Unspecified:
                    // Reached only if a caller sets Unspecified directly; `EndDeserialization`
                    // never leaves it set. Values with no case fall through without changes.
                    throw new InvalidOperationException(string.Format("Unknown measurement search strategy: {0}", this.SearchStrategy));
            }

            // Any non-null UUID array, even an empty one, overrides every strategy in the same way
            // as Specific. For example, a LastN search with UUIDs set loses its count and its
            // filters.
            if (this.SpecificSelection?.SpecificMeasUuidSearch != null)
            {
                searchConditions.Clear();
                result.OrderBy = null;
                result.LimitResult = -1;
                result.MeasurementUuids = this.SpecificSelection.SpecificMeasUuidSearch;
            }

            // With nothing to search on and no UUIDs, the limit -1 becomes 0. For example,
            // Specific with a null UUID array: conditions are cleared, the limit is -1 and the
            // UUIDs are null, so the limit ends at 0.
            if (searchConditions.Count == 0 && result.LimitResult == -1 && result.MeasurementUuids == null)
                result.LimitResult = 0;

            // One condition is used as it is, and several are wrapped in an AND. With two filters
            // plus one date condition, the result is an AND of three. With none, `SearchCondition`
            // stays unset.
            if (searchConditions.Count == 1)
                result.SearchCondition = searchConditions[0];
            if (searchConditions.Count > 1)
                result.SearchCondition = new GenericSearchAnd(searchConditions.ToArray());

            return result;
        }

        #endregion

        #region IRaiseChangedExplicitly

        /// <summary>
        /// Raised by `RaiseChanged`, both directly and when nested settings or the specific
        /// selection report a change.
        /// </summary>
        public event EventHandler<ChangeRaisedEventArgs> Changed;

        public void RaiseChanged(object raisedBy)
        {
            // The `?.` skips the call when there are no subscribers.
            this.Changed?.Invoke(this, new ChangeRaisedEventArgs(raisedBy));
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Copying is delegated to `InMemorySnapshot` with no instance resolver.
        /// </summary>
        public virtual object Clone()
        {
            return InMemorySnapshot.Clone(this, (IInstanceResolver)null);
        }

        #endregion

        #region protected fields

        /// <summary>
        /// Compared against the version of the stored data to decide which upgrade steps apply
        /// during deserialization.
        /// </summary>
        private static readonly Version Version58 = new Version(5, 8);
        private static readonly Version Version62 = new Version(6, 2);
        private static readonly Version Version66 = new Version(6, 6);
        protected static readonly Version Version74 = new Version(7, 4);

        #endregion
    }
}
