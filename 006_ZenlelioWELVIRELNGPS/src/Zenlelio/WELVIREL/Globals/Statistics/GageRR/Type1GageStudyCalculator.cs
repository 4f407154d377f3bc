/*
 * Computes the raw type 1 gage study figures for one inspection plan entity. It derives the
 * resolution ratio from a gage resolution attribute and the tolerance width. It then loads the
 * bound measurements and builds a statistics context. From that context it takes the count, the
 * mean, the bias against a nominal attribute, and Cg and Cgk from sigma and the
 * Type1StudyConfiguration reference length. Calculate only fills values; rating them against the
 * checks happens in the result's PerformCheck.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
    internal class Type1GageStudyCalculator
    {
        #region Fields
        private readonly IMeasurementService _MeasurementService;
        private readonly ISettingsService _SettingsService;
        #endregion

        #region Constructor
        public Type1GageStudyCalculator(IMeasurementService measurementService, ISettingsService settingsService)
        {
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }
        #endregion

        #region Methods

        public Type1GageStudyResult Calculate(IDataBindingSource dataBindingSource, IInspectionPlanEntity entity,
            GageStudyConfiguration configuration)
        {
            var result = new Type1GageStudyResult();
            var tolerances = entity.GetTolerances();

            // Resolution (RE).
            var rGage = entity.GetNumber(TypeSpecificGageStudyConfiguration.GageResolutionAttributeKey);

            // The width must be positive before dividing by it. For example, a resolution of 0.001
            // over a width of 0.1 gives RE 0.01. RE is set even when no measurements exist.
            if (rGage.HasValue && tolerances.Length > 0)
            {
                result.RE = rGage / tolerances.Length;
            }

            var measurements = _MeasurementService.GetMeasurements(dataBindingSource);

            // Statistics and CG/CGK
            if (!measurements.IsNullOrEmpty())
            {
                var context = StatisticsEvaluationContextFactory.CreateContext(_SettingsService, entity, measurements);
                result.NumberOfMeasurements = context.Count;

                var avg = StatisticsEvaluation.Mean(context);

                // Bias
                var nominalValue = entity.GetNumber(2073);

                // Bias is the absolute distance of the mean from the nominal attribute, so nominal
                // 10.000 and mean 10.003 give 0.003. A NaN mean leaves Bias null. The key 2073 is
                // the same number as the default CalibrationMasterAttributeKey.
                if (nominalValue != null && !double.IsNaN(avg))
                {
                    result.Bias = Math.Abs(nominalValue.Value - avg);
                }

                // CG CGK
                (result.CG, result.CGK) = CalculateCapabilityValues(context, entity, configuration, result.Bias);
            }
            else
            {
                // In this branch NumberOfMeasurements, Bias, CG and CGK stay null, so any of those
                // checks that is active rates NotCapable in PerformCheck.
                result.StudyDetailText = ResourceHelper.Format<GageRRSystemVars>("Error_MissingMeasurementData", entity.Path);
            }

            return result;
        }

        private static (double? CG, double? CGK) CalculateCapabilityValues(StatisticsEvaluationContext context, IInspectionPlanEntity entity, GageStudyConfiguration configuration, double? bias)
        {
            // A zero range means all values are equal and sigma would be zero, so both indices
            // stay null instead of dividing by zero.
            if (StatisticsEvaluation.Range(context).IsEqualTo(0))
            {
                return (null, null);
            }

            var sigma = StatisticsEvaluation.Sigma(context);

            var reference = configuration.Type1StudyConfiguration.GetReferenceLength(entity);
            if (reference == null || double.IsNaN(sigma))
            {
                return (null, null);
            }

            // Example with defaults: a width of 0.1 gives a reference of 0.02. With factor 4 and
            // sigma 0.001, Cg is 0.02 / 0.004 = 5. With bias 0.003, Cgk is (0.01 - 0.003) / (2 ×
            // 0.001) = 3.5. Cgk is null whenever bias is null.
            double? cg = reference.Value / (configuration.Type1StudyConfiguration.CgDeviationFactor * sigma);
            double? cgk = bias.HasValue ? (reference / 2 - bias.Value) / ((configuration.Type1StudyConfiguration.CgDeviationFactor / 2) * sigma) : null;

            return (cg, cgk);
        }
        #endregion
    }
}
