/*
 * Holds the variance components and study counts of a type-2 gage study and derives the normalized
 * percentages, the total variation and the number of distinct categories from them. PerformCheck
 * passes the Type2 configuration to PerformCheckInternal, which checks each active criterion and
 * keeps the worst state. It then sets the checked-criteria list and a localized verdict text.
 * Normalize reads Normalization and ReferenceLength, so these should be set before the percentage
 * properties are read.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	internal class Type2GageStudyResult : IGageStudyResult
    {
	    #region IGageStudyResult

	    public double? EV { get; set; }
		/// <summary>
		/// The percentage values are fractions, not multiplied by 100: an EV of 0.01 against a
		/// normalizer of 0.05 gives 0.2.
		/// </summary>
		public double? PercentEV => Normalize(EV);

        public double? AV { get; set; }
        public double? PercentAV => Normalize(AV);

        public double? PV { get; set; }
        public double? PercentPV => Normalize(PV);

        public double? IA { get; set; }

        public double? RR { get; set; }
        public double? PercentRR => Normalize(RR);

        public double? K1 { get; set; }
        public double? K2 { get; set; }
        public double? K3 { get; set; }

        public int? NumberOfAppraisers { get; set; }
        public int? NumberOfTrials { get; set; }
        public int? NumberOfParts { get; set; }

		public NormalizationMode Normalization { get; set; }
        public double? ReferenceLength { get; set; }
        /// <summary>
        /// Casting to int truncates the value, and the floor is 1. Example: PV 0.2 and RR 0.03 give
        /// about 9.43, so NDC is 9; PV 0.04 and RR 0.03 give about 1.89, so NDC is 1. NDC is null
        /// if either value is null.
        /// </summary>
        public int? NDC { get { var ndc = Math.Sqrt(2) * PV / RR; return ndc != null ? Math.Max(1, (int)ndc.Value) : (int?)null; } }
        /// <summary>
        /// This is the root sum of squares: RR 0.03 and PV 0.04 give 0.05.
        /// </summary>
        public double? TV { get { return (RR != null && PV != null ? Math.Sqrt(RR.Value * RR.Value + PV.Value * PV.Value) : (double?)null); } }
        private double? Normalize(double? value)
        {
            // The default mode is TotalVariation, because it is the enum's zero value. If the
            // chosen normalizer is null, every percentage is null.
            var normalizer = (Normalization == NormalizationMode.ReferenceLength) ? ReferenceLength : TV;
            if (value != null && normalizer != null)
            {
                return value / normalizer;
            }
            return null;
        }

        private void PerformCheckInternal(Type2GageStudyConfiguration configuration)
        {
            // The state starts at Unknown and is raised through Math.Max, so a later check cannot
            // lower a worse state set earlier.
            var checkState = GageStudyResult.Unknown;
            var checkList = new List<string>();

            if (configuration.RRCheck.Active)
            {
                checkList.Add("R&R");

                // A missing percentage sets NotCapable directly instead of going through Math.Max.
                if (PercentRR != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.RRCheck.CalculateStatus(true, PercentRR.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }

            if (configuration.AVCheck.Active)
            {
                checkList.Add("AV");

                if (PercentAV != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.AVCheck.CalculateStatus(true, PercentAV.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }

            if (configuration.EVCheck.Active)
            {
                checkList.Add("EV");

                if (PercentEV != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.EVCheck.CalculateStatus(true, PercentEV.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }

            // The count checks still affect the state, but nothing adds them to checkList, so they
            // never appear in StudyResultCheckList.
            if(configuration.NumberTrialsCheck.Active)
            {
                if(NumberOfTrials != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.NumberTrialsCheck.CalculateStatus(NumberOfTrials.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }

            if (configuration.NumberPartsCheck.Active)
            {
                if (NumberOfParts != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.NumberPartsCheck.CalculateStatus(NumberOfParts.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }

            if (configuration.NumberAppraisersCheck.Active)
            {
                if (NumberOfAppraisers != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.NumberAppraisersCheck.CalculateStatus(NumberOfAppraisers.Value));
                }
                else
                {
                    checkState = GageStudyResult.NotCapable;
                }
            }
            if (configuration.NDCCheck.Active)
            {
                checkList.Add("NDC");

                // Unlike the other checks, a null NDC leaves the state unchanged rather than
                // forcing NotCapable.
                if (NDC != null)
                {
                    checkState = (GageStudyResult)Math.Max((int)checkState, (int)configuration.NDCCheck.CalculateStatus(false, NDC.Value));
                }
            }

            StudyResultCheckList = string.Join(", ", checkList);

            // This starts empty so that an Unknown state (no active check gave a result) leaves no
            // verdict text.
            StudyResultText = "";
            
            switch (checkState)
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

        public string StudyResultText { get; set; }

        public string StudyDetailText { get; set; }

        public string StudyResultCheckList { get; set; }

        public int? NumberOfMeasurements { get; set; }

        public void PerformCheck(GageStudyConfiguration configuration)
        {
            // Only the Type2 part of the shared configuration is used.
            PerformCheckInternal(configuration.Type2StudyConfiguration);
        }

        #endregion
        
        #region public enum NormalizationMode

        /// <summary>
        /// This selects the divisor in Normalize: either the total variation TV or the stored
        /// ReferenceLength.
        /// </summary>
        public enum NormalizationMode
        {
            TotalVariation,
            ReferenceLength
        }

        #endregion
    }
}
