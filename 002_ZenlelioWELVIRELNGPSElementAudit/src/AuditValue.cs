using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    using System;
    using System.Diagnostics;
    using Zenlelio.WELVIREL.PiWeb.Common.Util;

    /// <summary>
    /// Wraps an audit result with additional data.
    /// </summary>
    [DebuggerDisplay("{AuditFunction} = {Value} (Status: {Status}, Outlier: {Outlier})")]
    public class AuditValue
    {
        #region Constructors     
       
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditValue"/> class.
        /// </summary>
        /// <param name="part">The part information the audit value belongs to.</param>
        /// <param name="auditGradeType">The audit grade type of the value.</param>
        public AuditValue(PathInformation part, AuditGradeType auditGradeType = AuditGradeType.Quantitative)
        {
            this.Part = part;
            this.AuditGradeType = auditGradeType;

            this.ResetStatus();

            this.AuditFunction = null;
            this.MissingMeaspointStrategy = MissingMeaspointStrategy.Ignore;
            this.NominalMeasPoints = null;
            this.ActualMeasPoints = 0;
            this.OutOfTolerance = 0;
            this.Outlier = 0;
            this.RelativeOutlierFactor = 0;
        }
        #endregion

        #region virtual properties

        /// <summary>
        /// Valid when at least one point counts. For quantitative grades with CountsAsOOT, missing
        /// points count too, so a value with zero actual points but a higher nominal count is still
        /// valid.
        /// </summary>
        public virtual bool IsValid => 
            this.ActualMeasPoints +
            ((this.AuditGradeType == AuditGradeType.Quantitative) && (this.MissingMeaspointStrategy == MissingMeaspointStrategy.CountsAsOOT) ? this.MissingMeasPoints : 0) > 0;

        /// <summary>
        /// AverageDeviation is checked first. Every other type except Qualitative falls through to
        /// the quantitative formula.
        /// </summary>
        public virtual double Value
        {
            get
            {
                if (this.AuditGradeType == AuditGradeType.AverageDeviation)
                {
                    return this.AverageDeviationValue;
                }
                return this.AuditGradeType == AuditGradeType.Qualitative
                    ? this.QualitativeAuditValue
                    : this.QuantitativeAuditValue;
            }
        }

        /// <summary>
        /// This is negated only after UpdateStatus has set IsNegative from the phase outlier limit.
        /// </summary>
        public double DisplayValue => this.IsNegative ? -this.Value : this.Value;

        #endregion

        #region properties

        public AuditGradeType AuditGradeType { get; set; }

        /// <summary>
        /// Gets the WebPart path the audit value belongs to.
        /// </summary>
        public PathInformation Part { get; }

        /// <summary>
        /// Gets the status of this audit value.
        /// </summary>
        public AuditValueStatus Status { get; private set; }
        
        public bool IsNegative { get; private set; }
        #endregion

        #region Audit Grade Values NEW
        /// <summary>
        /// Gets or sets the nominal meas points value.
        /// =null -> no info about nominal value
        /// =-1 -> number of measpoints unknown 
        /// >= 0 -> value of nominal meas points 
        /// </summary>
        public int? NominalMeasPoints { get; set; }

        public int ActualMeasPoints { get; set; }

        public int Outlier { get; set; }
        public double RelativeOutlierFactor { get; set; }
        public double AverageDeviationFactor { get; set; }
        public MissingMeaspointStrategy MissingMeaspointStrategy { get; set; }

        /// <summary>
        /// Gets or sets the number of values out of tolerance.
        /// </summary>
        public int OutOfTolerance { get; set; }

        /// <summary>
        /// Gets or sets the audit function the value belongs to.
        /// </summary>
        public string AuditFunction { get; set; }
        #endregion

        #region calculated properties    

        private double QuantitativeAuditValue
        {
            get
            {
                // Under CountsAsOOT, each missing point is added to both the out-of-tolerance
                // count and the total. Example: 2 OOT, 18 actual, nominal 20 gives 4 / 20 * 10 + 1
                // = 3.0. With Ignore the same data gives 2 / 18 * 10 + 1 ≈ 2.11. The result runs
                // from 1 (nothing OOT) to 11 (everything OOT).
                int outOfTolerance = this.OutOfTolerance;
                int measPointsCount = this.ActualMeasPoints;

                if (this.MissingMeaspointStrategy == MissingMeaspointStrategy.CountsAsOOT)
                {
                    outOfTolerance += this.MissingMeasPoints;
                    measPointsCount += this.MissingMeasPoints;
                }
                return (double)outOfTolerance / measPointsCount * 10 + 1;
            }
        }

        /// <summary>
        /// This is the mean relative outlier factor per OOT point, scaled by 10 plus 1. Example: a
        /// factor sum of 1.5 over 3 OOT gives 0.5 * 10 + 1 = 6. With no OOT points the value is 1.
        /// </summary>
        private double QualitativeAuditValue => (this.OutOfTolerance > 0) ? (this.RelativeOutlierFactor / this.OutOfTolerance) * 10 + 1 : 1;

        /// <summary>
        /// This is the square root of the mean deviation factor. Example: 8 over 2 points gives
        /// sqrt(4) = 2. With no points the value is 0.
        /// </summary>
        private double AverageDeviationValue => (this.ActualMeasPoints > 0)
                                                         ? Math.Sqrt(this.AverageDeviationFactor / this.ActualMeasPoints)
                                                         : 0;
        #endregion

        #region methods

        /// <summary>
        /// A count of 2 builds the format "0.00", so 3.14159 becomes "3.14". Formatting uses the
        /// current culture.
        /// </summary>
        public static string ConvertToString(double auditValue, int decimalPlacesCount)
       {
            string formatTemplate = "0." + new string('0', decimalPlacesCount);

            return auditValue.ToString(formatTemplate);
        }


        public void ResetStatus()
        {
            this.Status = AuditValueStatus.None;
            this.IsNegative = false;
        }

        public void UpdateStatus(AuditBuildPhase phase, bool valueOnly = false)
        {
            // Reset comes first, so a null phase leaves the status None and IsNegative false.
            this.ResetStatus();

            if (phase == null)
            {
                return;
            }

            // With valueOnly set, the outlier count is ignored and only the value decides the
            // colour.
            if (!valueOnly)
            {
                this.IsNegative = this.Outlier > phase.NegativeRangeOutlierCount;
            }

            // Red is tested first, so an outlier count above the red limit forces Red even when
            // the value alone would be green. Values up to StartYellowStatus are green. Values up
            // to EndYellowStatus are yellow.
            if (this.Value.IsGreaterThan(phase.EndYellowStatus) || (!valueOnly && this.Outlier > phase.RedRangeOutlierCount))
            { //Red
                this.Status = AuditValueStatus.Red;
            }
            else if (this.Value.IsLessThanOrEqualTo(phase.StartYellowStatus))
            { //Green
                this.Status = AuditValueStatus.Green;
            }
            else if (this.Value.IsLessThanOrEqualTo(phase.EndYellowStatus))
            { //Yellow
                this.Status = AuditValueStatus.Yellow;
            }
        }

        public void MergeWith(AuditValue value)
        {
            if (value == null)
            {
                return;
            }

            this.Outlier += value.Outlier;
            this.RelativeOutlierFactor += value.RelativeOutlierFactor;
            this.OutOfTolerance += value.OutOfTolerance;
            // A null or unknown (-1) nominal count falls back to the actual count, so summed missing
            // points stay correct. This must run before ActualMeasPoints is updated because it reads the old
            // value. Example: (null, 10 actual) merged with (12 nominal, 9 actual) gives nominal
            // 22, actual 19, missing 3.
            this.NominalMeasPoints = (this.NominalMeasPoints >= 0 ? this.NominalMeasPoints.Value : this.ActualMeasPoints)
                                     + (value.NominalMeasPoints >= 0 ? value.NominalMeasPoints.Value : value.ActualMeasPoints);
            this.ActualMeasPoints += value.ActualMeasPoints;
            this.AverageDeviationFactor += value.AverageDeviationFactor;

            // The merged totals invalidate any earlier colour, so the caller must call
            // UpdateStatus again.
            this.ResetStatus();
        }

        public int MissingMeasPoints
        {
            get
            {
                // A null nominal count fails the lifted comparison, and so does -1. Both give 0
                // missing points.
                return (this.NominalMeasPoints > this.ActualMeasPoints)
                    ? this.NominalMeasPoints.Value - this.ActualMeasPoints
                    : 0;
            }
        }
        #endregion
    }
}
