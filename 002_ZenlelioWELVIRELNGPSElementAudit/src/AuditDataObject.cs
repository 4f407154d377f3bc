/*
 * Holds the audit value collections, original measurements, audit part paths and build-phase
 * configuration for one audit, and turns them into per-build-phase bundle data, warning texts and
 * editable properties. Audits are matched to build phases by time; CreateBuildPhaseData asks
 * GetBundledAuditValuesByBuildPhase for bundles, which takes the phase's audits from
 * GetAuditValuesByBuildPhase, which in turn calls back for month bundles when monthly averages are
 * wanted. Properties is filled by FetchProperties and read by GetFootnoteProperty and
 * GetPropertyFor through GetCreateProperty, so those lookups only find stored values after a
 * fetch. With no Configuration, the build-phase methods return empty results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    using Property = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property;
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

    /// <summary>
    /// Collects the data of one audit and derives everything from the Audits list,
    /// OriginalMeasurements and Configuration, so callers fill these before calling the Get and
    /// Create methods.
    /// </summary>
    public class AuditDataObject
    {
        public AuditDataObject()
        {
            Audits = new List<AuditValueCollection>();
            OriginalMeasurements = new List<GroupedMeasurement>();
            Properties = new Dictionary<string, AdditionalAuditProperties>();
        }

        public List<AuditValueCollection> Audits { get; }

        /// <summary>
        /// Measurement times are used both to find the build phases that hold measurements and as
        /// the time range for trimming empty bundles.
        /// </summary>
        public List<GroupedMeasurement> OriginalMeasurements { get; }

        /// <summary>
        /// Has a value only when exactly one audit part is set and it is a Part entity; several
        /// parts, no part or a non-part entity all give null.
        /// </summary>
        public string AuditPartName
        {
            get
            {
                if (AuditParts is { Length: 1 } && AuditParts[0].Type == InspectionPlanEntity.Part)
                {
                    return AuditParts[0].Name;
                }
                return null;
            }
        }

        private PathInformation[] _AuditParts;

        public PathInformation[] AuditParts
        {
            // The getter creates an empty array on first use, so it never returns null; a null
            // assigned through the setter is replaced by a new empty array on the next read.
            get => _AuditParts ?? (_AuditParts = new PathInformation[0]);
            set => _AuditParts = value;
        }

        /// <summary>
        /// Keyed by the escaped path string of each audit part; lookups for a null part use the
        /// empty string as key.
        /// </summary>
        internal Dictionary<string, AdditionalAuditProperties> Properties { get; }

        public AuditConfiguration Configuration { get; set; }

        public bool IsRawDataFetched { get; set; }

        /// <summary>
        /// Measurements without a time are mapped to null and dropped, as are times for which
        /// GetBuildPhase gives null; Distinct leaves each phase once, in order of first occurrence.
        /// </summary>
        public List<AuditBuildPhase> GetBuildPhasesWithMeasurements()
        {
            if (Configuration == null)
            {
                return new List<AuditBuildPhase>();
            }
            return OriginalMeasurements
                .Select(m => m.Time.HasValue ? Configuration.GetBuildPhase(m.Time.Value) : null)
                .FilterNull()
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Same as for measurements, but every audit has a time, so only audits for which
        /// GetBuildPhase gives null are dropped.
        /// </summary>
        public List<AuditBuildPhase> GetBuildPhasesWithAudits()
        {
            if (Configuration == null)
            {
                return new List<AuditBuildPhase>();
            }
            return Audits
                .Select(auditValueCollection => Configuration.GetBuildPhase(auditValueCollection.Time))
                .FilterNull()
                .Distinct()
                .ToList();
        }
        /// <summary>
        /// For a phase, selects audits whose time lies in StartTime through AdjustedEndTime, both
        /// ends inclusive; for a null phase, selects the audits that lie in no configured phase,
        /// which is the list the invalid-build-phase warning shows.
        /// </summary>
        private SortedList<AuditValueCollection> GetAuditValuesByBuildPhase(AuditBuildPhase phase, bool includeMonthlyAverages, bool usePrevMonth)
        {
            var result = new SortedList<AuditValueCollection>();
            if (Configuration == null)
            {
                return result;
            }
            if (phase != null)
            {
                result.AddRange(Audits.Where(audit => audit.Time >= phase.StartTime && audit.Time <= phase.AdjustedEndTime));
                if (includeMonthlyAverages)
                {
                    // This call leaves includeMonthlyAverages at its default false, so the nested
                    // GetAuditValuesByBuildPhase call adds no averages and the recursion stops
                    // after one level.
                    var bundleDataList = GetBundledAuditValuesByBuildPhase(phase, AuditBundleMeasurementRange.Month, usePrevMonth: usePrevMonth).Where(v => v.NumberOfMeasurements > 0);
                    // Month bundles without measurements are filtered out above, so previous
                    // always holds the last month that had data, or null for the first one.
                    AuditBundleData previous = null;
                    foreach (var bundle in bundleDataList)
                    {
                        result.Add(bundle.GetFunctionGroupAverages(usePrevMonth, previous));
                        previous = bundle;
                    }
                }
            }
            else
            {
                foreach (var audit in Audits)
                {
                    if (!Configuration.Any(buildPhase => audit.Time >= buildPhase.StartTime && audit.Time <= buildPhase.AdjustedEndTime))
                    {
                        result.Add(audit);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the phase's audits into bundles: either one bundle per audit, or the phase's own
        /// bundles for the given range plus extra single bundles for monthly averages.
        /// </summary>
        private List<AuditBundleData> GetBundledAuditValuesByBuildPhase(AuditBuildPhase phase, AuditBundleMeasurementRange autoBundleRange, bool includeMonthlyAverages = false, bool usePrevMonth = false)
        {
            var result = new List<AuditBundleData>();
            if (Configuration == null || phase == null)
            {
                return result;
            }
            // Single-measurement mode applies only when the phase bundles automatically and the
            // requested range is SingleMeasurement.
            var useSingleMeasurementBundle = phase.AuditBundleMode == AuditBundleMode.AutomaticBundles && autoBundleRange == AuditBundleMeasurementRange.SingleMeasurement;
            // Monthly averages are kept only for automatic bundling with SingleMeasurement or Day
            // range; for any other mode or range the flag is cleared whatever the caller passed.
            includeMonthlyAverages &= phase.AuditBundleMode == AuditBundleMode.AutomaticBundles && (autoBundleRange == AuditBundleMeasurementRange.SingleMeasurement || autoBundleRange == AuditBundleMeasurementRange.Day);
            // The previous-month option is passed on only in single-measurement mode; in every
            // other case averages are computed without it.
            var allAuditsInReach = GetAuditValuesByBuildPhase(phase, includeMonthlyAverages, usePrevMonth && useSingleMeasurementBundle);
            //special case: automatic bundling and single measurement per bundle
            if (useSingleMeasurementBundle)
            {
                // Every audit, including monthly average entries, becomes its own bundle built
                // from its name and time.
                foreach (var v in allAuditsInReach)
                {
                    var bundle = AuditBundle.CreateSingleMeasurementBundle(v.Name, v.Time);
                    result.Add(new AuditBundleData(phase, bundle, new SortedList<AuditValueCollection> { v }));
                }
            }
            else
            {
                //standard case: bundle data
                var bundles = phase.GetAuditBundlesFor(autoBundleRange);
                // Each value list is passed to its AuditBundleData and also stored here, so the
                // audits added below through the dictionary land in the list of the matching
                // bundle.
                var bundleDictionary = new Dictionary<AuditBundle, SortedList<AuditValueCollection>>();
                foreach (var bundle in bundles)
                {
                    var valueList = new SortedList<AuditValueCollection>();
                    result.Add(new AuditBundleData(phase, bundle, valueList));
                    bundleDictionary.Add(bundle, valueList);
                }
                foreach (var v in allAuditsInReach)
                {
                    // Monthly averages fit no regular bundle, so each gets a single-measurement
                    // bundle from its name and time; an equal bundle already in the dictionary is
                    // reused instead of added twice.
                    if (v.IsMonthlyAverage)
                    {
                        var bundle = AuditBundle.CreateSingleMeasurementBundle(v.Name, v.Time);
                        if (!bundleDictionary.ContainsKey(bundle))
                        {
                            var valueList = new SortedList<AuditValueCollection>();
                            AuditBundleData data = new AuditBundleData(phase, bundle, valueList);

                            //Sorting
                            int indexToInsert = result.IndexOf(b => b.Bundle.StartTime > bundle.StartTime);
                            // IndexOf finds the first bundle that starts later, and inserting
                            // before it keeps result ordered by start time. Example: bundles
                            // starting in January, February and March and an average starting
                            // mid-February give index 2, so it goes before March; -1 means none
                            // starts later and it is appended.
                            if (indexToInsert < 0)
                                result.Add(data);
                            else
                                result.Insert(indexToInsert, data);

                            bundleDictionary.Add(bundle, valueList);
                        }
                        bundleDictionary[bundle].Add(v);
                    }
                    else
                    {
                        // Bundles are half-open, StartTime inclusive and AdjustedEndTime
                        // exclusive, and the first match wins; an audit that fits no bundle is not
                        // added anywhere.
                        foreach (var bundle in bundles)
                        {
                            if (v.Time >= bundle.StartTime && v.Time < bundle.AdjustedEndTime)
                            {
                                bundleDictionary[bundle].Add(v);
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Trimming of empty bundles is asked for only at the start of the first phase and the end
        /// of the last. Example: with three phases, phase 0 may skip at its start and phase 2 at
        /// its end; a single phase gets both. A null list gives null.
        /// </summary>
        public List<AuditBuildPhaseData> CreateBuildPhaseData(SortedList<AuditBuildPhase> buildPhases, AuditBundleMeasurementRange autoBundleRange, bool showMonthlyAverage = false, bool usePrevMonthlyAverage = false, bool skipEmptyBundlesAtStartAndEnd = true)
        {
            if (buildPhases == null)
            {
                return null;
            }
            var result = new List<AuditBuildPhaseData>();
            int i = 0;
            foreach (var buildPhase in buildPhases)
            {
                AuditBuildPhaseData data = CreateBuildPhaseData(buildPhase, autoBundleRange,
                    skipEmptyBundlesAtStartAndEnd && i == 0, skipEmptyBundlesAtStartAndEnd && i == buildPhases.Count - 1,
                    showMonthlyAverage, usePrevMonthlyAverage);
                result.Add(data);
                i++;
            }
            return result;
        }

        /// <summary>
        /// Null phase gives null. Builds the bundles for the phase and, unless each bundle holds
        /// one measurement, trims empty bundles lying outside the time span of the original
        /// measurements.
        /// </summary>
        public AuditBuildPhaseData CreateBuildPhaseData(AuditBuildPhase buildPhase, AuditBundleMeasurementRange autoBundleRange, bool skipEmptyBundlesAtStart = false, bool skipEmptyBundlesAtEnd = false, bool showMonthlyAverage = false, bool usePrevMonthlyAverage = false)
        {
            if (buildPhase == null)
            {
                return null;
            }
            List<AuditBundleData> bundles = GetBundledAuditValuesByBuildPhase(buildPhase, autoBundleRange, showMonthlyAverage, usePrevMonthlyAverage);

            //special case: automatic bundling and single measurement per bundle
            if (buildPhase.AuditBundleMode == AuditBundleMode.AutomaticBundles && autoBundleRange == AuditBundleMeasurementRange.SingleMeasurement)
            {
                // Single-measurement bundles are returned untrimmed, since each one holds exactly
                // one value.
                return new AuditBuildPhaseData(buildPhase, bundles, AuditParts);
            }
            //standard case: bundle data
            var minTime = GetMeasurementTimeMin();
            var maxTime = GetMeasurementTimeMax();
            if (skipEmptyBundlesAtStart)
            {
                // Drops leading bundles that are empty and end before the first measurement. With
                // no timed measurement minTime is DateTime.MaxValue, so every leading empty bundle
                // ending before that is dropped.
                bundles = bundles.SkipWhile(b => b.NumberOfValues == 0 && b.Bundle.AdjustedEndTime < minTime).ToList();
            }
            if (skipEmptyBundlesAtEnd)
            {
                // The list is reversed, trimmed from its front and reversed back, so trailing
                // empty bundles starting after the last measurement are removed while order is
                // kept; with no timed measurement maxTime is DateTime.MinValue and all trailing
                // empty bundles go.
                bundles = bundles.AsReversed().SkipWhile(b => b.NumberOfValues == 0 && b.Bundle.StartTime > maxTime).Reverse().ToList();
            }
            return new AuditBuildPhaseData(buildPhase, bundles, AuditParts);
        }

        /// <summary>
        /// Returns DateTime.MaxValue when no measurement has a time.
        /// </summary>
        private DateTime GetMeasurementTimeMin()
        {
            var minTime = DateTime.MaxValue;
            foreach (var m in OriginalMeasurements)
            {
                if (!m.Time.HasValue)
                    continue;
                if (m.Time.Value < minTime)
                {
                    minTime = m.Time.Value;
                }
            }

            return minTime;
        }

        /// <summary>
        /// Returns DateTime.MinValue when no measurement has a time.
        /// </summary>
        private DateTime GetMeasurementTimeMax()
        {
            var maxTime = DateTime.MinValue;
            foreach (var m in OriginalMeasurements)
            {
                if (!m.Time.HasValue)
                    continue;
                if (m.Time.Value > maxTime)
                {
                    maxTime = m.Time.Value;
                }
            }

            return maxTime;
        }

        /// <summary>
        /// Joins the two warning texts; when both exist, three AppendLine calls end the first text
        /// and add two blank lines before the second. Returns an empty string when there is nothing
        /// to warn about.
        /// </summary>
        public string GetWarnings()
        {
            var warning = new StringBuilder();

            var invalidBuildPhaseWarning = GetInvalidBuildPhaseWarning();
            var outlierVersionWarning = GetOutlierVersionWarning();

            if (!string.IsNullOrEmpty(invalidBuildPhaseWarning))
            {
                warning.Append(invalidBuildPhaseWarning);
            }
            if (!string.IsNullOrEmpty(outlierVersionWarning))
            {
                if (warning.Length > 0)
                {
                    warning.AppendLine().AppendLine().AppendLine();
                }

                warning.Append(outlierVersionWarning);
            }
            return warning.ToString();
        }

        private string GetInvalidBuildPhaseWarning()
        {
            // A null phase selects the audits that fall in no configured build phase.
            var invalidAudits = GetAuditValuesByBuildPhase(null, false, false);
            if (invalidAudits.Count <= 0) return string.Empty;
            var message = new StringBuilder();
            message.AppendLine(ResourceHelper.Get<AuditResources>("InvalidBuildPhaseWarning"));
            message.AppendLine();
            // The length of a sample date and time in the current UI culture sets the width of the
            // date column, so headers and rows line up; the other columns have fixed widths of 17
            // and 15 characters.
            var dateTimeExample = new DateTime(2012, 12, 12, 12, 12, 12).ToString(CultureInfo.CurrentUICulture);
            var dateTimeLength = dateTimeExample.Length;
            var rowFormatString = "{0,-" + dateTimeLength + "}  {1,-17}  {2,-15}  {3}";
            message.AppendFormat(rowFormatString, ResourceHelper.Get<AuditResources>("Date"), ResourceHelper.Get<AuditResources>("ProductionNumber"), ResourceHelper.Get<AuditResources>("Model"), ResourceHelper.Get<AuditResources>("Part"));
            foreach (var audit in invalidAudits)
            {
                var date = audit.Time.ToShortDateString();
                // Missing attributes are replaced with empty strings below; a null part name is
                // written as empty by the format call.
                var productionNumber = audit.GetAttribute(16);
                var model = audit.GetAttribute(6);
                var part = audit.Part?.Name;
                message.AppendLine();
                message.AppendFormat(rowFormatString, date, productionNumber ?? "", model ?? "", part);
            }
            return message.ToString();
        }
        /// <summary>
        /// Lists audits lacking valid data for the average-deviation grade, and only when that
        /// grade type is configured; otherwise, or with no such audit, returns an empty string.
        /// </summary>
        private string GetOutlierVersionWarning()
        {
            if (Configuration != null && Configuration.AuditGradeType == AuditGradeType.AverageDeviation)
            {
                AuditValueCollection[] outliers = Audits.Where(a => !a.HasValidDataFor(AuditGradeType.AverageDeviation)).ToArray();
                if (outliers.Length == 0)
                {
                    return string.Empty;
                }
                StringBuilder message = new StringBuilder();
                message.AppendLine(ResourceHelper.Get<AuditResources>("OutlierVersionWarning"));
                message.AppendLine();
                string dateTimeExample = new DateTime(2012, 12, 12, 12, 12, 12).ToString(CultureInfo.CurrentUICulture);
                int dateTimeLength = dateTimeExample.Length;
                string rowFormatString = "{0,-" + dateTimeLength + "}  {1,-17}  {2,-15}  {3}";
                message.AppendFormat(rowFormatString, ResourceHelper.Get<AuditResources>("Date"), ResourceHelper.Get<AuditResources>("ProductionNumber"), ResourceHelper.Get<AuditResources>("Model"), ResourceHelper.Get<AuditResources>("Part"));
                foreach (AuditValueCollection audit in outliers)
                {
                    // Unlike the invalid-build-phase table, the full DateTime is formatted here,
                    // not only its short date.
                    DateTime date = audit.Time;
                    string productionNumber = audit.GetAttribute(16);
                    string model = audit.GetAttribute(6);
                    string part = audit.Part?.Name;
                    message.AppendLine();
                    message.AppendFormat(rowFormatString, date, productionNumber ?? "", model ?? "", part);
                }
                return message.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds Properties from scratch: clears it, reads the properties file stored as raw
        /// data for each audit part and adds an empty plot for parts without one. The service calls
        /// are awaited by blocking on Result.
        /// </summary>
        public void FetchProperties(IInspectionPlanLookupService inspectionPlanLookupService, IRawDataService rawDataService)
        {
            Properties.Clear();

            if (AuditParts == null || inspectionPlanLookupService == null || rawDataService == null)
            {
                return;
            }

            // Each part path is resolved to its inspection plan entity, whose Uuid becomes a part
            // raw-data target.
            var auditPartsUuids = AuditParts.Select(p => RawDataTargetEntity.CreateForPart(inspectionPlanLookupService.GetEntity(p).Uuid)).ToArray();
            var applicablePropertyInfos = rawDataService.GetRawDataInfo(auditPartsUuids, default)
                .Result.Where(info => string.Equals(info.FileName, "properties.prpx", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            foreach (RawData properties in rawDataService.GetRawData(applicablePropertyInfos, default).Result)
            {
                // The target Uuid is resolved back to a path so the entry is stored under the same
                // escaped-path key that the lookups use.
                PathInformation path = inspectionPlanLookupService.GetEntity(new Guid(properties.Target.Uuid)).Path;
                Formplot formplot = Formplot.ReadFrom(new System.IO.MemoryStream(properties.Data));
                Properties[path.ToStringWithEscaping()] = new AdditionalAuditProperties(properties.Target, formplot);
            }
            // Every audit part ends up with an entry; parts without a properties file get an
            // EmptyPlot with the part as source.
            foreach (PathInformation part in AuditParts)
            {
                string key = part.ToStringWithEscaping();
                if (!Properties.ContainsKey(key))
                {
                    RawDataTargetEntity source = RawDataTargetEntity.CreateForPart(inspectionPlanLookupService.GetEntity(part).Uuid);
                    EmptyPlot properties = new EmptyPlot();
                    Properties[key] = new AdditionalAuditProperties(source, properties);
                }
            }
        }

        /// <summary>
        /// Builds a footnote property name from the two names with line breaks turned into spaces.
        /// Example: firstName "A" and secondName "B" give "FootNote.A.B", and the formatted
        /// description gets " (B)" appended; without a second name it is "FootNote.A".
        /// </summary>
        public Property GetFootnoteProperty(PathInformation part, string firstName, string secondName, out AdditionalAuditProperties propertyList)
        {
            firstName = firstName?.Replace("\r\n", " ");
            secondName = secondName?.Replace("\r\n", " ");

            string propertyName = "FootNote." + firstName;
            string propertyDescription = ResourceHelper.Format<AuditResources>("FootnoteDescription", firstName);
            if (!string.IsNullOrEmpty(secondName))
            {
                propertyName = propertyName + "." + secondName;
                propertyDescription = propertyDescription + " (" + secondName + ")";
            }
            string propertyKey = part != null ? part.ToStringWithEscaping() : null;
            return GetCreateProperty(propertyKey ?? "", propertyName, propertyDescription, out propertyList);
        }

        /// <summary>
        /// The property name is the info name, plus "." and the row name when one is given, with
        /// newlines replaced by spaces; additionalInfo and its Name must be non-null.
        /// </summary>
        public Property GetPropertyFor(PathInformation part, AdditionalAuditPatchWorkProperty additionalInfo, string rowName, out AdditionalAuditProperties propertyList)
        {
            string propertyName = additionalInfo.Name.Replace(Environment.NewLine, " ");
            rowName = rowName?.Replace(Environment.NewLine, " ");
            if (!string.IsNullOrEmpty(rowName))
            {
                propertyName = propertyName + "." + rowName;
            }
            string propertyDescription = additionalInfo.Description;
            string propertyKey = part != null ? part.ToStringWithEscaping() : null;
            return GetCreateProperty(propertyKey ?? "", propertyName, propertyDescription, out propertyList);
        }

        /// <summary>
        /// Returns a new Property: with the stored value when the part's plot has one with exactly
        /// this name, else with an empty value. The description always comes from the caller.
        /// propertyList is null when no entry exists for the key.
        /// </summary>
        private Property GetCreateProperty(string propertyKey, string propertyName, string propertyDescription, out AdditionalAuditProperties propertyList)
        {
            propertyName = propertyName?.Replace(Environment.NewLine, " ");
            Property existingProperty = null;
            if (Properties.TryGetValue(propertyKey, out propertyList))
            {
                existingProperty = propertyList.Properties.Properties.FirstOrDefault(p => p.Name == propertyName);
            }
            if (existingProperty == null)
            {
                return Property.Create(propertyName, "", propertyDescription);
            }
            return Property.Create(existingProperty.Name, existingProperty.GetStringValue(), propertyDescription);
        }

        /// <summary>
        /// Pairs the raw-data target the properties belong to with the Formplot holding them; for
        /// parts without a properties file the Formplot is an EmptyPlot.
        /// </summary>
        public class AdditionalAuditProperties
        {
            public AdditionalAuditProperties(RawDataTargetEntity source, Formplot properties)
            {
                Source = source;
                Properties = properties;
            }

            public RawDataTargetEntity Source { get; }

            public Formplot Properties { get; }
        }
    }
}
