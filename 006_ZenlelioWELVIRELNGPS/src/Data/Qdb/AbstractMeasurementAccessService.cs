/*
 * Collects the distinct values that one attribute takes across stored measurements and returns
 * them as sample values. GetSampleValuesAsync picks one of two paths. Without extended search,
 * each binding and search criteria pair from the derived class is turned into a measurement query
 * run through MeasurementHandler. The attribute is read from the returned measurements, or from
 * their measurement values when it is not a measurement key. With extended search, the server is
 * asked for distinct values if it supports that, and otherwise the first path runs over the last
 * 1000 measurements. Catalog attributes become catalog entry descriptions, and other values become
 * text paired with a display string.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using DataBinding;
    using log4net;
    using MeasurementSearchCriteria;
    using PiWeb.Api.Common.Client;
    using PiWeb.Api.Common.Data;
    using PiWeb.Api.DataService.Rest;
    using PiWeb.Common.Collections;
    using PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.Globals;

    /// <summary>
    ///   Loads the measurement  according to the binding.
    /// </summary>
    public abstract class AbstractMeasurementAccessService : IMeasurementAccessService, ISampleValueService, IRaiseChangedExplicitly
    {
        /// <summary>
        /// Measurement count for the LastN strategy used when no usable current search exists, when
        /// the result limit is extended, or when a Specific or ByAttribute search is replaced.
        /// </summary>
        private const short SampleResultLimit = 1000;

        /// <summary>
        ///   The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("MeasurementAccessService");

        /// <summary>
        ///   The MeasurementAccessServiceHandler
        /// </summary>
        protected readonly MeasurementHandler MeasurementHandler;

        /// <summary>
        /// Passed to every quality database creation and to the feature check, so each server call
        /// made here uses the same login handling.
        /// </summary>
        private readonly ILoginRequestHandler _LoginRequestHandler;

        /// <summary>
        ///   The _ information model.
        /// </summary>
        protected readonly AbstractInspectionPlanModel InspectionPlanModel;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractMeasurementAccessService"/> class.
        /// </summary>
        /// <param name="inspectionPlanModel"> The inspection Plan Model. </param>
        /// <param name="measurementHandler"> The measurement Handler. </param>
        /// <exception cref="System.ArgumentNullException">
        /// inspectionPlanModel
        /// or
        /// measurementHandler
        /// </exception>
        protected AbstractMeasurementAccessService(AbstractInspectionPlanModel inspectionPlanModel, MeasurementHandler measurementHandler, ILoginRequestHandler loginRequestHandler)
        {
            // All three dependencies are required and a null one throws at construction, so the
            // other members use these fields without null checks.
            this.InspectionPlanModel = inspectionPlanModel ?? throw new ArgumentNullException("inspectionPlanModel");
            this.MeasurementHandler = measurementHandler ?? throw new ArgumentNullException("measurementHandler");
            this._LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException("loginRequestHandler");
        }

        #endregion

        #region IMeasurementAccessService Members

        /// <summary>
        /// Gets the measurement access handler.
        /// </summary>
        /// <value>
        /// The measurement access handler.
        /// </value>
        public MeasurementHandler MeasurementAccessHandler => this.MeasurementHandler;

        #endregion

        #region ISampleValueService Members

        /// <summary>
        ///     Gets all unique sample values found in the quality database for the specified Key.
        /// </summary>
        /// <param name="definition">The definition that contains the keys for the sample values.</param>
        /// <param name="rootPart">The root part to search the sample values for.</param>
        /// <param name="extendedSearch">
        ///     Indicates whether the extended search should be used, which is
        ///     required for some attributes.
        /// </param>
        /// <returns>
        /// A task with the sample values from the PiWeb server.
        /// </returns>
        public Task<SampleValue[]> GetSampleValuesAsync(AbstractAttributeDefinition definition, PathInformation rootPart, bool extendedSearch = false)
        {
            // The non-extended path runs synchronously on the calling thread, including its
            // blocking catalog refresh and value request, and is only wrapped in a completed task;
            // the extended path is truly asynchronous.
            return !extendedSearch ? Task.FromResult(this.GetSampleValuesWithCurrentMeasurementSearch(definition, rootPart)) : this.GetSampleValuesWithDistinctMeasurementSearchAsync(definition, rootPart);
        }

        /// <summary>
        /// Occurs when [Changed].
        /// </summary>
        public event EventHandler<ChangeRaisedEventArgs> Changed;

        /// <summary>
        /// Raise the <see cref="Changed" /> event.
        /// </summary>
        /// <param name="raisedBy">The <see cref="ChangeRaisedEventArgs.RaisedBy" /> property value.</param>
        public void RaiseChanged(object raisedBy)
        {
            // With no subscribers the event is null and the call does nothing.
            this.Changed?.Invoke(this, new ChangeRaisedEventArgs(raisedBy));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the distinct measurement filter attributes.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <param name="rootPart">The root part.</param>
        /// <returns>The distinct measurement filter attributes.</returns>
        protected abstract DistinctMeasurementFilterAttributes GetDistinctMeasurementFilterAttributes(AbstractAttributeDefinition definition, PathInformation rootPart);

        /// <summary>
        /// Gets the paths to search criteria.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <param name="rootPart">The root part.</param>
        /// <returns>The paths to search criteria.</returns>
        protected abstract Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetPathsToSearchCriteria(AbstractAttributeDefinition definition, PathInformation rootPart);

        public abstract Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementSearchCriteria();

        /// <summary>
        /// Its result is passed into the conversion of search criteria to a measurement query, so a
        /// derived class can anchor time-based criteria.
        /// </summary>
        public abstract DateTime? GetLastMeasurementTime(ISearchCriteriaDescription searchCriteria);

        public abstract Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] GetIndividualMeasurementRestrictionSearchCriteria();
        public abstract void Cleanup();

        private MeasurementFilterAttributes CreateMeasurementSearchCriteriaForSampleValues(AbstractAttributeDefinition definition, bool extendResultLimit, ISearchCriteriaDescription currentSearchCriteria, PageDataBindingInformation binding)
        {
            // A null current search or an extended limit gives fresh criteria for the last 1000
            // measurements; otherwise a clone is edited, so the caller's criteria object is not
            // changed by the removals below.
            ISearchCriteriaDescription searchCriteria = currentSearchCriteria == null || extendResultLimit
                ? new SearchCriteriaDescription { LastMeasurements = new LastNMeasurements { Count = SampleResultLimit } }
                : (ISearchCriteriaDescription)currentSearchCriteria.Clone();

            if (!extendResultLimit)
            {
                // A filter on the same attribute key would only let through measurements whose
                // value already matches it, so it is dropped to let other values of that attribute
                // appear.
                AttributeConditionDescription existingFilterCondition = searchCriteria.FilterConditions.FirstOrDefault(f => f.Definition.Key == definition.Key);
                if (existingFilterCondition != null)
                {
                    _ = searchCriteria.FilterConditions.Remove(existingFilterCondition);
                }

                // Specific and ByAttribute searches are replaced by the last 1000 measurements,
                // and the specific selection is cleared so it no longer applies after the strategy
                // change.
                if (searchCriteria.SearchStrategy == MeasurementSearchStrategy.Specific || searchCriteria.SearchStrategy == MeasurementSearchStrategy.ByAttribute)
                {
                    searchCriteria.SpecificSelection = null;
                    searchCriteria.SearchStrategy = MeasurementSearchStrategy.LastN;
                    searchCriteria.LastMeasurements = new LastNMeasurements(SampleResultLimit);
                }
            }

            MeasurementFilterAttributes attributes = searchCriteria.ToMeasurementSearchCriteria(this.InspectionPlanModel, this.GetLastMeasurementTime(searchCriteria));
            attributes.RequestedMeasurementAttributes.AllAttributes = AllAttributeSelection.True;
            attributes.RequestedMeasurementAttributes.AllAttributesSpecified = true;

            // Names the sampled attribute and the measurement time key as the requested
            // measurement attributes.
            attributes.RequestedMeasurementAttributes.Attributes = new ushort[] { definition.Key, WellKnownKeys.Measurement.Time };
            // Parts are restricted only for a non-null binding that has entries; otherwise the
            // query keeps whatever part restriction the criteria conversion produced.
            if (binding != null && binding.Count > 0)
            {
                attributes.PartUuids = binding.ParentPartsFromDataBinding.Select(entity => entity.Uuid).ToArray();
            }

            return attributes;
        }

        /// <summary>
        /// Returns the distinct text values of the key. An empty measurement array returns an empty
        /// set without contacting the server. For a measurement key the values are read directly
        /// from the measurements. For any other key a second request fetches measurement values,
        /// limited to those measurements, their distinct parts and the binding's characteristics.
        /// </summary>
        private HashSet<string> GetSampleValuesFromMeasurements(ushort attributeKey, SimpleMeasurement[] fetchedMeasurements, PageDataBindingInformation binding)
        {
            HashSet<string> sampleValuesForDefinition = new HashSet<string>();
            if (fetchedMeasurements.Length == 0)
            {
                return sampleValuesForDefinition;
            }

            CatalogAttributeDefinition catalogDefinition = this.InspectionPlanModel.Configuration.GetDefinition(attributeKey) as CatalogAttributeDefinition;
            if (this.InspectionPlanModel.Configuration.IsMeasurementKey(attributeKey))
            {
                // Null or empty values are kept only for catalog attributes, because the caller
                // maps an empty value to catalog key 0.
                sampleValuesForDefinition.UnionWith(fetchedMeasurements.Select(m => m.GetAttributeValue(attributeKey)).Where(v => catalogDefinition != null || !string.IsNullOrEmpty(v)));
            }
            else
            {
                MeasurementValueFilterAttributes attributes = new MeasurementValueFilterAttributes
                {
                    RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.True),
                    RequestedValueAttributes = new AttributeSelector(new ushort[] { attributeKey }),
                    PartUuids = fetchedMeasurements.Select(m => m.PartUuid).Distinct().ToArray(),
                    CharacteristicsUuidList = binding.AllCharacteristicUuids.ToArray(),
                    MeasurementUuids = fetchedMeasurements.Select(m => m.Uuid).ToArray()
                };

                // A database connection is created for this one request and disposed afterwards,
                // and .Result blocks until the values arrive.
                using (QdbInterfaces.IQualityDatabase database = this.InspectionPlanModel.QualityDatabaseFactory.CreateQualityDatabase(this.InspectionPlanModel.Connection, this._LoginRequestHandler))
                {
                    var measurementValues = database.DataServiceRest.GetMeasurementValues(null, attributes).Result;
                    // Measurements without characteristics and characteristics without a value are
                    // skipped before the attribute is read.
                    sampleValuesForDefinition.UnionWith(measurementValues
                        .Where(m => m.Characteristics != null)
                        .SelectMany(m => m.Characteristics.Where(c => c.Value != null))
                        .Select(ch => ch.Value.GetAttributeValue(attributeKey))
                        .Where(v => catalogDefinition != null || !string.IsNullOrEmpty(v)));
                }
            }

            return sampleValuesForDefinition;
        }

        /// <summary>
        ///     Gets all unique sample values found in the quality database for the specified Key.
        /// </summary>
        /// <param name="definition">The definition that contains the keys for the sample values.</param>
        /// <param name="rootPart">The root part to search the sample values for.</param>
        /// <param name="extendResultLimit">Searches the last 1000 measurements instead of the current search when true.</param>
        /// <returns>
        /// All unique sample values for the given key.
        /// </returns>
        /// <remarks>
        ///   This is slow, since it reads in all measurements with the given attribute until it reaches a set limit. It does
        ///   only check the current MeasurementSearch created from the
        ///   current page bindings, so it might not be extensive
        ///   enough.
        /// </remarks>
        private SampleValue[] GetSampleValuesWithCurrentMeasurementSearch(AbstractAttributeDefinition definition, PathInformation rootPart, bool extendResultLimit = false)
        {
            // A null definition yields an empty array and makes no server call.
            if (definition == null)
            {
                return new SampleValue[0];
            }

            // Keyed by the raw value text, which gives deduplication across all bindings; a null
            // catalog value is stored under "0".
            Dictionary<string, SampleValue> allValues = new Dictionary<string, SampleValue>();

            try
            {
                Catalog catalog = null;
                if (definition is CatalogAttributeDefinition catalogAttribute)
                {
                    // The catalogs are refreshed and waited on before the lookup, so entries come
                    // from the current server state.
                    this.InspectionPlanModel.RefreshCatalogues().Wait();
                    catalog = this.InspectionPlanModel.Catalogs[catalogAttribute.Catalog];
                }

                foreach (Tuple<PageDataBindingInformation, ISearchCriteriaDescription> metaData in this.GetPathsToSearchCriteria(definition, rootPart))
                {
                    PageDataBindingInformation binding = metaData.Item1;
                    ISearchCriteriaDescription searchCriteria = metaData.Item2;
                    MeasurementFilterAttributes attributes = this.CreateMeasurementSearchCriteriaForSampleValues(definition, extendResultLimit, searchCriteria, binding);
                    // Null measurements and measurements without attributes are removed, because
                    // reading attribute values needs them.
                    SimpleMeasurement[] fetchedMeasurements = this.MeasurementHandler.Invoke(attributes, false).FilterNull()
                        .Where(m => m.Attributes != null).ToArray();
                    // Except returns each value once and skips values already collected from
                    // earlier bindings.
                    foreach (string value in this.GetSampleValuesFromMeasurements(definition.Key, fetchedMeasurements, binding).Except(allValues.Keys))
                    {
                        // Empty values carry no information for non-catalog attributes and are
                        // dropped.
                        if (catalog == null && string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        string displayText = value;
                        short sKey = 0;
                        // For catalogs, an empty value leaves sKey at 0 and maps to entry 0, and
                        // "3" maps to entry 3. Text that does not parse as a short falls to the
                        // else branch and is added as raw text even for a catalog attribute.
                        if (catalog != null && (string.IsNullOrEmpty(value) || short.TryParse(value, out sKey)))
                        {
                            CatalogEntry catalogEntry = catalog[sKey];
                            // Values with no matching catalog entry are dropped instead of being
                            // shown as raw keys.
                            if (catalogEntry == null)
                            {
                                continue;
                            }

                            // Only null is replaced by "0". For example, if "0" was already added,
                            // a later null value maps to the same entry and is skipped.
                            if (allValues.ContainsKey(value ?? "0"))
                            {
                                continue;
                            }

                            allValues.Add(value ?? "0", new SampleValue(new CatalogEntryDescription(catalogEntry, this.InspectionPlanModel.Configuration.CatalogAttributes)));
                        }
                        else
                        {
                            if (definition is AttributeDefinition typedDefinition)
                            {
                                // Values arrive in XML format and are re-rendered with the current
                                // culture. For example, Float "1.5" displays as "1,5" under a
                                // German culture. Malformed text throws a FormatException, which
                                // reaches the catch below.
                                switch (typedDefinition.Type)
                                {
                                    case AttributeType.DateTime:
                                        displayText = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind).ToString();
                                        break;
                                    case AttributeType.Float:
                                        displayText = XmlConvert.ToDouble(value).ToString();
                                        break;
                                    case AttributeType.Integer:
                                        displayText = XmlConvert.ToInt32(value).ToString();
                                        break;
                                    default:
                                        break;
                                }
                            }

                            allValues.Add(value, new SampleValue(value, displayText));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged at debug level and rethrown unchanged, so the caller still
                // receives the original exception.
                Log.Debug($"Error fetching sample values from PiWeb Server: {e.Message}", e);
                throw;
            }

            return allValues.Values.ToArray();
        }

        private async Task<SampleValue[]> GetSampleValuesWithDistinctMeasurementSearchAsync(AbstractAttributeDefinition definition, PathInformation rootPart)
        {
            if (definition == null)
            {
                return new SampleValue[0];
            }

            // Distinct search needs both an open connection and server support, and the support
            // check runs on every call.
            bool isDistinctMeasurementSearchAvailable = this.InspectionPlanModel.IsConnected;
            if (isDistinctMeasurementSearchAvailable)
            {
                isDistinctMeasurementSearchAvailable = (await FeatureSwitch.AnalyzeAsync(this.InspectionPlanModel.Connection, this.InspectionPlanModel.QualityDatabaseFactory, this._LoginRequestHandler)).IsDistinctMeasurementSearchSupported;
            }

            if (isDistinctMeasurementSearchAvailable)
            {
                List<SampleValue> result = new List<SampleValue>();

                Catalog catalog = null;
                if (definition is CatalogAttributeDefinition catalogAttribute)
                {
                    // Blocks inside the async method until the catalogs are refreshed, so the
                    // lookup below sees current entries.
                    this.InspectionPlanModel.RefreshCatalogues().Wait();
                    catalog = this.InspectionPlanModel.Catalogs[catalogAttribute.Catalog];
                }

                return await this.GetSampleValuesWithDistinctMeasurementSearch(definition, rootPart, catalog, result);
            }

            // Falls back to the measurement path with the extended limit. Current criteria are
            // ignored and the last 1000 measurements are searched, restricted only by each
            // binding's parts.
            return this.GetSampleValuesWithCurrentMeasurementSearch(definition, rootPart, true);
        }

        /// <summary>
        /// Fills the list supplied by the caller and returns it as an array. Values need no
        /// deduplication here because the server already returns distinct ones.
        /// </summary>
        private async Task<SampleValue[]> GetSampleValuesWithDistinctMeasurementSearch(AbstractAttributeDefinition definition, PathInformation rootPart, Catalog catalogue, List<SampleValue> result)
        {
            try
            {
                // The criteria come from the derived class and are built before timing starts, so
                // the elapsed time excludes their construction.
                DistinctMeasurementFilterAttributes searchCriteria = this.GetDistinctMeasurementFilterAttributes(definition, rootPart);

                Stopwatch time = Stopwatch.StartNew();
                using (QdbInterfaces.IQualityDatabase database = this.InspectionPlanModel.QualityDatabaseFactory.CreateQualityDatabase(this.InspectionPlanModel.Connection, this._LoginRequestHandler))
                {
                    if (Log.IsDebugEnabled)
                    {
                        // Runs only for debug logging. Each part is shown by its model entry text,
                        // or by its raw UUID when the model has no entry for it.
                        string searchCriteriaForLog = string.Join(Environment.NewLine, searchCriteria.PartUuids.Select(p => this.InspectionPlanModel[p] != null ? this.InspectionPlanModel[p].ToString() : p.ToString()));
                        // With more than one part a leading newline is added, so the list starts
                        // on its own line after the message.
                        searchCriteriaForLog = (searchCriteria.PartUuids.Length > 1 ? Environment.NewLine : string.Empty) + searchCriteriaForLog;

                        Log.Debug($"Searching for distint measurements by path (with {searchCriteria.PartUuids.Length} paths specified): {searchCriteriaForLog}");
                    }

                    // The server does the distinct search over the given root part and criteria,
                    // so no measurements are transferred to the client.
                    IList<string> values = await database.DataServiceRest.GetDistinctMeasurementAttributeValues(definition.Key, rootPart, searchCriteria);
                    foreach (string value in values)
                    {
                        if (catalogue == null && string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        string displayText = value;
                        short sKey = 0;
                        // Uses the same catalog mapping as the measurement path: an empty value
                        // maps to entry 0, and unknown entries are dropped.
                        if (catalogue != null && (string.IsNullOrEmpty(value) || short.TryParse(value, out sKey)))
                        {
                            CatalogEntry catalogEntry = catalogue[sKey];
                            if (catalogEntry == null)
                            {
                                continue;
                            }

                            result.Add(new SampleValue(new CatalogEntryDescription(catalogEntry, this.InspectionPlanModel.Configuration.CatalogAttributes)));
                        }
                        else
                        {
                            // Non-catalog values keep their raw text as display text, without the
                            // type-based formatting that the measurement path applies.
                            result.Add(new SampleValue(value, displayText));
                        }
                    }
                }

                // The elapsed time covers database creation, the query and conversion of all
                // returned values.
                Log.Debug($"Got {result.Count} measurements in {time.ElapsedMilliseconds} ms.");

                return result.ToArray();
            }
            catch (Exception e)
            {
                Log.Debug($"Error fetching sample values from PiWeb Server: {e.Message}", e);
                throw;
            }
        }

        #endregion
    }
}
