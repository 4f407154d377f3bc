/*
 * Keeps a weighted average of other audit values' grades. Each call to Add sums the count fields
 * through the base MergeWith, adds the value's grade times its weight to Sum, and adds the weight
 * to Count. The overridden Value is Sum divided by Count, whatever AuditGradeType says. CreateFrom
 * feeds a sequence through Add with weight 1, and nested averages contribute their own
 * out-of-tolerance figure.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;

    public class AverageAuditValue : AuditValue
    {
        #region Constructors

        public AverageAuditValue(double sum = 0, double count = 0) : base(null, AuditGradeType.Quantitative)
        {
            this.Sum = sum;
            this.Count = count;
        }

        public AverageAuditValue(PathInformation part = null,
                                 string auditFunction = null,
                                 OutOfToleranceValueType ootValueType = OutOfToleranceValueType.Average)
            : base(part, AuditGradeType.Quantitative)
        {
            this.AuditFunction = auditFunction;
            this.OutOfToleranceValueType = ootValueType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Validity depends only on the accumulated weight, not on the base class's measuring-point
        /// counts.
        /// </summary>
        public override bool IsValid => !this.Count.IsEqualTo(0);

        public double Sum { get; private set; }

        public double Count { get; private set; }

        /// <summary>
        /// Example: adding grade 2.0 with weight 1 and grade 5.0 with weight 2 gives Sum 12 and
        /// Count 3, so Value is 4; with nothing added it is 0 rather than NaN.
        /// </summary>
        public override double Value => this.IsValid ? this.Sum / this.Count : 0.0D;
        #endregion

        #region OutOfTolerance
        private double OutOfToleranceSum { get; set; }

        public double OutOfToleranceAverage => this.IsValid ? this.OutOfToleranceSum / this.Count : 0.0D;

        public OutOfToleranceValueType OutOfToleranceValueType { get; }

        /// <summary>
        /// In Average mode the accumulated sum is divided by the total weight, Count, and not by
        /// the number of values added.
        /// </summary>
        public double OutOfToleranceValue => (this.OutOfToleranceValueType == OutOfToleranceValueType.Average)
                                                 ? this.OutOfToleranceAverage
                                                 : this.OutOfToleranceSum;
        #endregion

        public bool IsPrevBundleAverage { get; set; }
        #region methods
        /// <summary>
        /// Add an audit value.
        /// </summary>
        /// <param name="value">The audit value.</param>
        /// <param name="weight">The weight.</param>
        public void Add(AuditValue value, double weight = 1)
        {
            if (value == null)
            {
                return;
            }

            this.MergeWith(value);

            // Reads the added value's own Value, so a nested average adds its mean, not its raw
            // counts.
            this.Sum += value.Value * weight;
            this.Count += weight;
            // In Sum mode the figure is weighted: an out-of-tolerance count of 3 with weight 2
            // adds 6. In Average mode it adds 3 unweighted.
            this.OutOfToleranceSum += ((value as AverageAuditValue)?.OutOfToleranceValue ?? value.OutOfTolerance) *
                                      (this.OutOfToleranceValueType == OutOfToleranceValueType.Sum ? weight : 1);

            this.ResetStatus();
        }

        /// <summary>
        /// Creates an average audit value from multiple auditvalues.
        /// </summary>
        /// <param name="values">The audit values.</param>
        /// <param name="name">The name of the average audit value.</param>
        /// <returns>The Average of the Auditvalues</returns>
        public static AverageAuditValue CreateFrom(IEnumerable<AuditValue> values, string name = "",
                                                   PathInformation part = null,
                                                   OutOfToleranceValueType ootValueType = OutOfToleranceValueType.Average)
        {
            if (values == null)
            {
                return null;
            }

            AverageAuditValue avgValue = null;
            foreach (var value in values)
            {
                if (value == null)
                {
                    continue;
                }

                // The first non-null value decides the grade type and missing-point strategy of
                // the whole result.
                if (avgValue == null)
                {
                    avgValue = new AverageAuditValue(part, name ?? string.Empty, ootValueType)
                    {
                        AuditGradeType = value.AuditGradeType,
                        MissingMeaspointStrategy = value.MissingMeaspointStrategy
                    };
                }
                avgValue.Add(value);
            }
            // Null when the sequence is empty or holds only nulls.
            return avgValue;
            
        }
        #endregion


      
    }
}
