using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;

    [DebuggerDisplay("Audit Values (Count = {Values.Length})")]
    public class AuditValueCollection : IComparable
    {
        #region Constructors

        /// <summary>
        /// Collections built through this constructor are always monthly averages and carry no
        /// measurement.
        /// </summary>
        public AuditValueCollection(AuditValue[] auditValues, string name, DateTime time, PathInformation part) : this(auditValues, name, null, time, part, true)
        {
        }

        /// <summary>
        /// The audit values of one measurement, dated at its time (the minimum date when it has
        /// none), with the version of the outlier list they were counted from.
        /// </summary>
        public AuditValueCollection(AuditValue[] auditValues, string name, GroupedMeasurement measurement, PathInformation part, Version outlierVersion) : this(auditValues, name, measurement, measurement?.Time ?? DateTime.MinValue, part, false)
        {
            this.OutlierVersion = outlierVersion;
        }

        private AuditValueCollection(AuditValue[] auditValues,
                                    string name,
                                    GroupedMeasurement measurement,
                                    DateTime time,
                                    PathInformation part,
                                    bool isMonthlyAverage)
        {
            // Null arguments become an empty array, an empty name and the root path, so later
            // members need no null checks.
            this.Values = auditValues ?? new AuditValue[0];
            this.Name = name ?? string.Empty;
            this.Measurement = measurement;
            this.Time = time;
            this.IsMonthlyAverage = isMonthlyAverage;
            this.Part = part ?? PathInformation.Root;
        }
        #endregion

        #region Properties

        public string Name { get; private set; }

        public AuditValue[] Values { get; private set; }

        public GroupedMeasurement Measurement { get; private set; }

        public IEnumerable<PiWeb.InspectionPlan.AttributeValue> MeasurementAttributes => this.Measurement == null ? new PiWeb.InspectionPlan.AttributeValue[] { } : this.Measurement.Attributes;

        public DateTime Time { get; private set; }

        public bool IsMonthlyAverage { get; private set; }

        public Version OutlierVersion { get; private set; }

        public PathInformation Part { get; private set; }

        /// <summary>
        /// The grade type is taken from the first value only. It is null for an empty collection.
        /// </summary>
        private AuditGradeType? AuditGradeType => this.Values.FirstOrDefault()?.AuditGradeType;
        #endregion

        #region Methods

        /// <summary>
        /// An empty collection counts as valid.
        /// </summary>
        public bool HasValidData => this.AuditGradeType == null || this.HasValidDataFor(this.AuditGradeType.Value);

        /// <summary>
        /// Only an AverageDeviation grade backed by a measurement needs an outlier version of at
        /// least 1.0. Every other case is valid.
        /// </summary>
        public bool HasValidDataFor(AuditGradeType type)
        {
            return type != NGPS.Element.Audit.AuditGradeType.AverageDeviation ||
                   this.Measurement == null ||
                   (this.OutlierVersion != null && this.OutlierVersion >= new Version(1, 0));
        }

        /// <summary>
        /// Tells whether an audit value collection holds valid data for version, which was used to calculate outliers.
        /// Only for average deviation audit. If invalid some value for audit function exists.
        /// </summary>
        /// <param name="auditFunctions">Audit functions.</param>
        /// <returns>
        /// True if audit value have invalid audit value and some of audit function have value
        /// </returns>
        public bool HasInvalidValueFor(params string[] auditFunctions)
        {
            if (auditFunctions == null || auditFunctions.Length == 0)
            {
                return false;
            }
            // This uses the internal lookup because GetAuditValueFor returns null whenever the
            // data is invalid. Going through it would make this always false.
            return !this.HasValidData && auditFunctions.Any(func => this.InternalGetAuditValueFor(func) != null);
        }

        public bool HasAuditValueFor(string auditFunction)
        {
            return this.GetAuditValueFor(auditFunction) != null;
        }

        /// <summary>
        /// Gets the audit value with the specified audit function.
        /// </summary>
        /// <param name="auditFunction">The audit function of the audit value.</param>
        /// <returns>The audit value with the specified audit function.</returns>
        public AuditValue GetAuditValueFor(string auditFunction)
        {
            // Invalid data hides every value, not just the affected ones.
            return !this.HasValidData ? null : this.InternalGetAuditValueFor(auditFunction);
        }

        private AuditValue InternalGetAuditValueFor(string auditFunction)
        {
            // Matching ignores case. With duplicate function names, the first match wins.
            return this.Values.FirstOrDefault(value => string.Equals(value.AuditFunction, auditFunction, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the unformatted attribute.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>string formated value of attribute with specified key</returns>
        public string GetAttribute(ushort key)
        {
            var value = this.Measurement?.GetAttribute(key);
            // This returns an empty string when there is no measurement or no attribute for the
            // key.
            return value == null ? string.Empty : Convert.ToString(value.Value);
        }

        /// <summary>
        /// Gets the value of the measurement attribute specified by the key.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <returns>The value of the measurement attribute</returns>
        public object GetAttributeValue(ushort key)
        {
            return this.Measurement?.GetValue(key);
        }

        /// <summary>
        /// Gets the audit value for a function group as average audit value over audit functions.
        /// </summary>
        /// <param name="auditFunctions">The audit functions of the function group.</param>
        /// <param name="name">The name of the function group.</param>
        /// <returns>The average audit value, or null if no audit value exists.</returns>
        public AverageAuditValue GetAverageAuditValue(IEnumerable<AuditFunction> auditFunctions, string name = null)
        {
            if (auditFunctions == null)
            {
                return null;
            }

            // Functions without a value are dropped, so they neither count nor take up weight.
            var values = auditFunctions
                .FilterNull()
                .Select(func => new { Func = func, Value = this.GetAuditValueFor(func.Name) })
                .Where(v => v.Value != null)
                .ToList();

            if (values.IsEmpty())
            {
                return null;
            }

            // Sum mode makes out-of-tolerance counts scale with each function's weight. The grade
            // type and missing-point strategy come from the first value found.
            var avgValue = new AverageAuditValue(
                Part,
                name,
                OutOfToleranceValueType.Sum
            )
            {
                AuditGradeType = values[0].Value.AuditGradeType,
                MissingMeaspointStrategy = values[0].Value.MissingMeaspointStrategy
            };

            values.ForEach(val => avgValue.Add(val.Value, val.Func.Weight));

            return avgValue;
        }

        /// <summary>
        /// Gets the audit value for a function group as merged audit value over audit functions.
        /// </summary>
        /// <param name="auditFunctions">The audit functions of the function group.</param>
        /// <param name="name">The name of the function group.</param>
        /// <returns>The merged audit value, or null if no audit value exists.</returns>
        public AuditValue GetMergedAuditValue(IEnumerable<AuditFunction> auditFunctions, string name = null)
        {
            if (auditFunctions == null)
            {
                return null;
            }

            // Invalid data yields null rather than an empty merged value.
            if (!this.HasValidData)
            {
                return null;
            }

            var values = auditFunctions.FilterNull().Select(func => this.GetAuditValueFor(func.Name)).FilterNull();

            AuditValue mergedValue = null;
            foreach (var value in values)
            {
                if (mergedValue == null)
                {
                    // The merge builds a new value so the collection's own values are never
                    // changed. The first value found decides the grade type and strategy.
                    mergedValue = new AuditValue(this.Part, value.AuditGradeType)
                    {
                        AuditFunction = name,
                        MissingMeaspointStrategy = value.MissingMeaspointStrategy
                    };
                }

                mergedValue.MergeWith(value);
            }
            // This is null when no function had a value.
            return mergedValue;
        }

        /// <summary>
        /// Gets the merged audit value for function group in the audit build phase.
        /// </summary>
        /// <param name="phase">The audit build phase.</param>
        /// <param name="groupName">The group name.</param>
        /// <returns>The merged audit value with updated status, or null if no audit value exists.</returns>
        public AuditValue GetMergedAuditValueForFunctionGroup(AuditBuildPhase phase, string groupName)
        {
            if (phase == null)
            {
                return null;
            }

            // A null group name is treated as the empty group.
            groupName = groupName ?? string.Empty;

            var auditFunctions = phase.GetAuditFunctionsByGroup(groupName);
            var result = this.GetMergedAuditValue(auditFunctions, groupName);

            result?.UpdateStatus(phase);

            return result;
        }

        public AverageAuditValue GetAverageAuditValueForFunctionGroups(AuditBuildPhase phase,
                                                                       IEnumerable<string> groupNames)
        {
            if (phase == null || groupNames == null)
            {
                return null;
            }

            // Group names are made distinct after null becomes empty, so each group is counted
            // once. Groups without values yield null, which CreateFrom skips. Every group weighs
            // the same regardless of its size.
            var auditValues =
                from groupName
                in groupNames.Select(groupName => groupName ?? string.Empty).Distinct()
                select this.GetMergedAuditValueForFunctionGroup(phase, groupName);

            var result = AverageAuditValue.CreateFrom(auditValues, string.Empty, null, OutOfToleranceValueType.Average);

            // The averaged result is rated with its outlier count as well, not by value alone.
            result?.UpdateStatus(phase);

            return result;
        }

        #endregion

        #region Implementation of IComparable
        /// <summary>
        /// Collections sort by time. On equal times, non-monthly entries come before monthly
        /// averages. The argument must be an AuditValueCollection.
        /// </summary>
        public int CompareTo(object obj)
        {
            var collection = (AuditValueCollection)obj;
            var compareValue = this.Time.CompareTo(collection.Time);

            if (compareValue == 0)
            {
                compareValue = this.IsMonthlyAverage.CompareTo(collection.IsMonthlyAverage);
            }

            return compareValue;
        }
        #endregion
    }
}
