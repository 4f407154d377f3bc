/*
 * Holds the settings of one audit build phase: its time window, grade targets, outlier and colour
 * thresholds, its audit functions and how measurements are split into bundles. These are
 * serialized in two ways: XmlSerializer attributes on the scalar properties, and a hand-written
 * Serialize/Deserialize pair for the node-based XML format. GetAuditBundlesFor turns the time
 * window into bundles according to AuditBundleMode, using AdjustedEndTime so a midnight end time
 * covers that whole day. The function queries all start from GetWeightedAuditFunctions, which
 * filters, de-duplicates and optionally sorts. Phases count as equal by name regardless of case
 * and sort by StartTime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
    public class AuditBuildPhase : IComparable, ISerializable {
        /// <summary>
        /// Both lists start empty and non-null, which Serialize, Deserialize and the query methods
        /// rely on because they never check them for null. Deserialize clears and refills these
        /// same instances.
        /// </summary>
        public AuditBuildPhase() {
            this.AuditFunctions = new List<AuditFunction>();
            this.UserDefinedAuditBundles = new List<AuditBundle>();
            this.MissingMeaspointStrategy = MissingMeaspointStrategy.Ignore;
            this.AuditBundleMode = AuditBundleMode.AutomaticBundles;
        }

        [XmlElement("BuildPhaseName")]
        public string BuildPhaseName { get; set; }

        [XmlElement("StartTime")]
        public DateTime StartTime { get; set; }

        [XmlElement("EndTime")]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Computed from EndTime on every read, so it is neither stored nor serialized; see
        /// AdjustEndTime.
        /// </summary>
        [XmlIgnore]
        public DateTime AdjustedEndTime { get { return AdjustEndTime(this.EndTime); } }

        [XmlElement("DesiredStartGrade")]
        public Double DesiredStartGrade { get; set; }

        [XmlElement("DesiredEndGrade")]
        public Double DesiredEndGrade { get; set; }

        [XmlElement("OutlierFactor")]
        public Double OutlierFactor { get; set; }

        [XmlElement("YellowRange")]
        public Double YellowRange { get; set; }

        [XmlElement("RedRangeOutlierCount")]
        public Int32 RedRangeOutlierCount { get; set; }

        [XmlElement("NegativeRangeOutlierCount")]
        public Int32 NegativeRangeOutlierCount { get; set; }

        [XmlElement("YellowThresholdTrendElement")]
        public Int32 YellowThresholdTrendElement { get; set; }

        [XmlElement("MissingMeaspointStrategy")]
        public MissingMeaspointStrategy MissingMeaspointStrategy { get; set; }

        public List<AuditFunction> AuditFunctions { get; set; }

        public List<AuditBundle> UserDefinedAuditBundles { get; set; }

        public AuditBundleMode AuditBundleMode { get; set; }

        /// <summary>
        /// This used to be aliased to the Desired End Grade value, but the property has been changed to clarify when it actually de- and increases.
        /// </summary>
        /// <value>The desired end grade value.</value>
        [XmlIgnore]
        public Double EndYellowStatus {
            // DesiredEndGrade raised by YellowRange percent, rounded to two decimals: a
            // DesiredEndGrade of 80 with a YellowRange of 10 gives 80 + 8 = 88.
            get {
                return Math.Round(this.DesiredEndGrade + this.DesiredEndGrade * this.YellowRange / 100, 2);
            }
            // Inverts the getter by solving for YellowRange: setting 88 with a DesiredEndGrade of
            // 80 gives 100 * 88 / 80 - 100 = 10. No rounding is applied here. A DesiredEndGrade of
            // 0 makes the division yield an infinite or NaN YellowRange.
            set {
                this.YellowRange = 100.0 * value / this.DesiredEndGrade - 100;
            }
        }

        /// <summary>
		/// This used to be aliased to the inverse of the Desired Start Grade value, but the property has been changed to fit the way the value is actually calculated.
		/// </summary>
		/// <value>The desired start grade.</value>
		[XmlIgnore]
		public Double StartYellowStatus => Math.Round(this.DesiredEndGrade, 2);

        /// <summary>
        /// List.IndexOf compares a probe built from the name against the entries using
        /// AuditFunction's own equality, so that class decides what counts as a match. Returns null
        /// when nothing matches.
        /// </summary>
        public AuditFunction GetAuditFunction(String name) {
            var index = this.AuditFunctions.IndexOf(new AuditFunction(name));

            return index < 0 ? null : this.AuditFunctions[index];
        }

        /// <summary>
        /// Keeps only weighted functions and drops duplicates by AuditFunction equality. Custom
        /// returns them in stored order; any other mode sorts the result in place. The comparer
        /// receives a separate copy of the unsorted list, which the in-place sort does not alter.
        /// </summary>
        public List<AuditFunction> GetWeightedAuditFunctions(AuditFunctionSortType sortMode = AuditFunctionSortType.Custom, Boolean useGroup = false) {
            var list = this.AuditFunctions.Where(func => func.IsWeighted).Distinct().ToList();
            if (sortMode != AuditFunctionSortType.Custom) {
                list.Sort(new AuditFunctionComparer(useGroup, sortMode, list.ToList()));
            }

            return list;
        }

        public List<String> GetFunctionGroups() {
            // Groups come only from weighted functions, and each group is listed once; a null
            // Group can appear as an entry.
            return this.GetWeightedAuditFunctions().Select(func => func.Group).Distinct().ToList();
        }

        public List<AuditFunction> GetAuditFunctionsByGroup(String group) {
            // Null is treated as the empty group. The comparison is ordinal and case-sensitive, so
            // functions whose Group is null never match.
            group = group ?? "";

            return this.GetWeightedAuditFunctions().Where(func => group == func.Group).ToList();
        }

        /// <summary>
        /// Returns a fresh array on each call. autoBundleRange is used only in AutomaticBundles
        /// mode; any other mode, or a range value not handled below, falls through to an empty
        /// array.
        /// </summary>
        public AuditBundle[] GetAuditBundlesFor(AuditBundleMeasurementRange autoBundleRange) {
            if (this.AuditBundleMode == AuditBundleMode.OneBundle) {
                // OneBundle spans the raw EndTime, not AdjustedEndTime as the automatic modes do.
                return new[] { AuditBundle.CreateCustomBundle(this.BuildPhaseName, this.StartTime, this.EndTime) };
            }

            if (this.AuditBundleMode == AuditBundleMode.UserdefinedBundles) {
                // User-defined bundles are returned sorted by start time, without changing the
                // order of the stored list.
                return this.UserDefinedAuditBundles.OrderBy(b => b.StartTime).ToArray();
            }

            var auditBundleList = new List<AuditBundle>();

            if (this.AuditBundleMode == AuditBundleMode.AutomaticBundles) {
                switch (autoBundleRange) {
                    case AuditBundleMeasurementRange.Day:
                        // Each automatic loop begins at StartTime itself, so the first bundle is
                        // built from that moment even if it falls mid-period. The loop continues
                        // while the stepped time is before AdjustedEndTime, so a StartTime on or
                        // after that end yields no bundles.
                        for (DateTime loop = this.StartTime; loop < this.AdjustedEndTime; loop = loop.GetFirstHourOfNextDay()) {
                            auditBundleList.Add(AuditBundle.CreateDayBundle(loop));
                        }

                        break;
                    case AuditBundleMeasurementRange.CalendarWeek:
                        for (DateTime loop = this.StartTime; loop < this.AdjustedEndTime; loop = loop.GetFirstDayOfNextWeek()) {
                            auditBundleList.Add(AuditBundle.CreateCalenderWeekBundle(loop));
                        }

                        break;
                    case AuditBundleMeasurementRange.Month:
                        for (DateTime loop = this.StartTime; loop < this.AdjustedEndTime; loop = loop.GetFirstDayOfNextMonth()) {
                            auditBundleList.Add(AuditBundle.CreateMonthBundle(loop));
                        }

                        break;
                }
            }

            return auditBundleList.ToArray();
        }

        /// <summary>
        /// If a time with 0,0,0 is selected as end time, the corresponding function
        /// will as default take the last characteristic BEFORE the time goes over to 0
        /// of the following day. Therefore an end time 30.09.2009 00:00:00
        /// will calculate a bundle INCLUDING the measurements until 30.09.2009 23:59:59.
        /// </summary>
        /// <param name="time">The time to adjust.</param>
        /// <returns></returns>
        private static DateTime AdjustEndTime(DateTime time) {
            // Only hours, minutes and seconds are checked, so a midnight time with non-zero
            // milliseconds is still moved to the end of that day.
            if (time.Hour == 0 && time.Minute == 0 && time.Second == 0) {
                time = time.GetEndOfDay();
            }
            return time;
        }

        public override String ToString() {
            return this.BuildPhaseName ?? "";
        }

        public override Boolean Equals(Object obj) {
            var buildPhase = obj as AuditBuildPhase;

            // Equality uses only the name, compared ordinally and ignoring case; two null names
            // are equal.
            return buildPhase != null && String.Equals(this.BuildPhaseName, buildPhase.BuildPhaseName, StringComparison.OrdinalIgnoreCase);
        }

        [SuppressMessage("ReSharper", "NonReadonlyFieldInGetHashCode")]
        public override Int32 GetHashCode() {
            // Hashes the lower-cased name, so names that differ only in case hash alike, as Equals
            // requires; a null name hashes to 0. The name is mutable, so a phase must not be
            // renamed while it sits in a hashed collection.
            return this.BuildPhaseName?.ToLower().GetHashCode() ?? 0;
        }

        public Int32 CompareTo(Object obj) {
            // Orders by StartTime only. The direct cast throws InvalidCastException for other
            // types, and a null argument throws NullReferenceException.
            return this.StartTime.CompareTo(((AuditBuildPhase)obj).StartTime);
        }

        public void Serialize(IWritableNode node) {
            node.WriteStringElement("BuildPhaseName", this.BuildPhaseName);
            node.WriteDateTimeElement("StartTime", this.StartTime);
            node.WriteDateTimeElement("EndTime", this.EndTime);

            node.WriteDoubleElement("DesiredStartGrade", this.DesiredStartGrade);
            node.WriteDoubleElement("DesiredEndGrade", this.DesiredEndGrade);
            node.WriteDoubleElement("OutlierFactor", this.OutlierFactor);

            node.WriteDoubleElement("YellowRange", this.YellowRange);
            node.WriteIntegerElement("RedRangeOutlierCount", this.RedRangeOutlierCount);
            node.WriteIntegerElement("NegativeRangeOutlierCount", this.NegativeRangeOutlierCount);
            node.WriteIntegerElement("YellowThresholdTrendElement", this.YellowThresholdTrendElement);

            node.WriteEnumElement("MissingMeaspointStrategy", this.MissingMeaspointStrategy);

            // Each list is written only when it is non-empty, so an empty list leaves no element
            // and loading keeps the constructor's empty list. Every PushNode is matched by a
            // PopNode, so later elements land back at the phase level.
            if (this.AuditFunctions.Count > 0) {
                node.PushNode("AuditFunctions");

                foreach (AuditFunction function in this.AuditFunctions) {
                    node.PushNode("AuditFunction");

                    function.Serialize(node);

                    node.PopNode();
                }

                node.PopNode();
            }

            if (this.UserDefinedAuditBundles.Count > 0) {
                node.PushNode("UserDefinedAuditBundles");

                foreach (AuditBundle function in this.UserDefinedAuditBundles) {
                    node.PushNode("AuditBundle");

                    function.Serialize(node);

                    node.PopNode();
                }

                node.PopNode();
            }

            node.WriteEnumElement("AuditBundleMode", this.AuditBundleMode);
        }

        public bool Deserialize(IReadableNode node) {
            switch (node.Name) {
                case "BuildPhaseName":
                    this.BuildPhaseName = node.ReadStringElement();
                    return true;
                case "StartTime":
                    this.StartTime = node.ReadDateTimeElement();
                    return true;
                case "EndTime":
                    this.EndTime = node.ReadDateTimeElement();
                    return true;
                case "DesiredStartGrade":
                    this.DesiredStartGrade = node.ReadDoubleElement();
                    return true;
                case "DesiredEndGrade":
                    this.DesiredEndGrade = node.ReadDoubleElement();
                    return true;
                case "OutlierFactor":
                    this.OutlierFactor = node.ReadDoubleElement();
                    return true;
                case "YellowRange":
                    this.YellowRange = node.ReadDoubleElement();
                    return true;
                case "RedRangeOutlierCount":
                    this.RedRangeOutlierCount = node.ReadIntegerElement();
                    return true;
                case "NegativeRangeOutlierCount":
                    this.NegativeRangeOutlierCount = node.ReadIntegerElement();
                    return true;
                case "YellowThresholdTrendElement":
                    this.YellowThresholdTrendElement = node.ReadIntegerElement();
                    return true;
                case "MissingMeaspointStrategy":
                    this.MissingMeaspointStrategy = node.ReadEnumElement<MissingMeaspointStrategy>();
                    return true;
                case "AuditBundleMode":
                    this.AuditBundleMode = node.ReadEnumElement<AuditBundleMode>();
                    return true;
                case "AuditFunctions":
                    // The Select is deferred, so the nodes are read and each AuditFunction is
                    // built while AddRange runs, after the old entries have been cleared.
                    IEnumerable<AuditFunction> functions = node.ReadNodes("AuditFunction").Select(auditFunctionNode => auditFunctionNode.Deserialize<AuditFunction>());
                    this.AuditFunctions.Clear();
                    this.AuditFunctions.AddRange(functions);
                    return true;
                case "UserDefinedAuditBundles":
                    // Replaces the user-defined bundles the same way, keeping the existing list
                    // instance.
                    IEnumerable<AuditBundle> bundles = node.ReadNodes("AuditBundle").Select(auditBundleNode => auditBundleNode.Deserialize<AuditBundle>());
                    this.UserDefinedAuditBundles.Clear();

                    this.UserDefinedAuditBundles.AddRange(bundles);
                    return true;
                default:
                    return false;
            }
        }
    }
}
