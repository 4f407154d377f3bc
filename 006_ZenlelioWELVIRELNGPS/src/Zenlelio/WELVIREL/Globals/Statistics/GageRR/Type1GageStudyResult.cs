/*
 * Carries the type 1 figures produced by the calculator and rates them when PerformCheck is
 * called. PerformCheckInternal visits the bias, resolution, Cg, Cgk and count checks in that order
 * and skips inactive ones. It lists each active check and folds its rating into one overall
 * status, then turns that status into a localized result text.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    class Type1GageStudyResult : IGageStudyResult
    {
        public double? RE { get; set; }
        public double? Bias { get; set; }
        public double? CG { get; set; }
        public double? CGK { get; set; }
        
        private void PerformCheckInternal(Type1GageStudyConfiguration configuration)
        {
            // The status stays Unknown only when no check is active. In that case the check list
            // and StudyResultText both end up empty, because the switch has no Unknown case.
            GageStudyResult result = GageStudyResult.Unknown;

            var checkList = new List<string>();

            if (configuration.BiasCheck.Active)
            {
                checkList.Add("Bias");
                if (Bias.HasValue)
                {
                    // Ratings combine by keeping the larger underlying enum value. A missing value
                    // for an active check assigns NotCapable outright rather than going through
                    // Max. Bias and RE are rated lower-is-better.
                    result = (GageStudyResult)System.Math.Max((int)result, (int)configuration.BiasCheck.CalculateStatus(true, Bias.Value));
                }
                else
                {
                    result = GageStudyResult.NotCapable;
                }
            }

            if (configuration.ResolutionCheck.Active)
            {
                checkList.Add("RE");
                if (RE.HasValue)
                {
                    result = (GageStudyResult)System.Math.Max((int)result, (int)configuration.ResolutionCheck.CalculateStatus(true, RE.Value));
                }
                else
                {
                    result = GageStudyResult.NotCapable;
                }
            }

            if (configuration.CgCheck.Active)
            {
                checkList.Add("CG");
                if (CG.HasValue)
                {
                    // Cg and Cgk are rated higher-is-better.
                    result = (GageStudyResult)System.Math.Max((int)result, (int)configuration.CgCheck.CalculateStatus(false, CG.Value));
                }
                else
                {
                    result = GageStudyResult.NotCapable;
                }
            }

            if (configuration.CgkCheck.Active)
            {
                checkList.Add("CGK");
                if (CGK.HasValue)
                {
                    result = (GageStudyResult)System.Math.Max((int)result, (int)configuration.CgkCheck.CalculateStatus(false, CGK.Value));
                }
                else
                {
                    result = GageStudyResult.NotCapable;
                }
            }

            if (configuration.NumberMeasurementsCheck.Active)
            {
                checkList.Add("No. Measurements");
                if (NumberOfMeasurements.HasValue)
                {
                    // The count is tested against the inclusive lower and upper limits of the
                    // range check.
                    result = (GageStudyResult)System.Math.Max((int)result, (int)configuration.NumberMeasurementsCheck.CalculateStatus(NumberOfMeasurements.Value));
                }
                else
                {
                    result = GageStudyResult.NotCapable;
                }
            }

            // With every default check active, the list reads Bias, RE, CG, CGK, No. Measurements.
            StudyResultCheckList = string.Join(", ", checkList);
            StudyResultText = string.Empty;
            switch (result)
            {
                case GageStudyResult.Capable:
                    StudyResultText = ResourceHelper.Get<GageRRSystemVars>("StudyResultAcceptable");
                    break;
                case GageStudyResult.PartlyCapable:
                    StudyResultText = ResourceHelper.Get<GageRRSystemVars>("StudyResultPartlyAcceptable");
                    break;
                case GageStudyResult.NotCapable:
                    StudyResultText = ResourceHelper.Get<GageRRSystemVars>("StudyResultNotAcceptable");
                    break;
            }
        }


        /// <inheritdoc/>
        public string StudyResultText { get; set; }

        /// <inheritdoc/>
        public string StudyDetailText { get; set; }

        /// <inheritdoc/>
        public string StudyResultCheckList { get; set; }

        /// <inheritdoc/>
        public int? NumberOfMeasurements { get; set; }

        /// <inheritdoc/>
        public void PerformCheck(GageStudyConfiguration configuration)
        {
            // Only the type 1 part of the shared configuration is used.
            PerformCheckInternal(configuration.Type1StudyConfiguration);
        }
    }
}
