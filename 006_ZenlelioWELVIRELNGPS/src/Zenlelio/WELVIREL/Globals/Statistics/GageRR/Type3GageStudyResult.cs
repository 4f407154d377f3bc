/*
 * Holds the numbers of a type 3 study and derives percentages, total variation and the number of
 * distinct categories from them. Percentages divide by the reference length or by TV, depending on
 * the normalization mode that the calculator sets. PerformCheck rates the result against the
 * active checks of the type 3 configuration and sets the result text and the list of checked
 * figures.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
   internal class Type3GageStudyResult : IGageStudyResult
   {
      public double? EV { get; set; }
      public double? PercentEV => Normalize(EV);
      public double? PV { get; set; }
      public double? PercentPV => Normalize(PV);
      public double? RR { get; set; }
      public double? PercentRR => Normalize(RR);
      public double? K1 { get; set; }
      public double? K3 { get; set; }
      public int? NumberOfTrials { get; set; }
      public int? NumberOfParts { get; set; }
      public NormalizationMode Normalization { get; set; }
      public double? ReferenceLength { get; set; }

      public int? NDC
      {
         get
         {
            // The lifted arithmetic gives null if PV or RR is null. The value is truncated toward
            // zero and raised to at least 1; for example, PV 0.7 and RR 0.2 give 1.414 × 3.5 ≈
            // 4.95, so NDC is 4.
            double? number = Math.Sqrt(2) * PV / RR;
            if (number.HasValue)
               return Math.Max(1, (int)number.Value);

            return null;
         }
      }

      public double? TV
      {
         get
         {
            // TV is the root of RR² + PV²; for example, RR 0.3 and PV 0.4 give 0.5.
            if (RR != null && PV != null)
               return Math.Sqrt(RR.Value * RR.Value + PV.Value * PV.Value);

            return null;
         }
      }

      private double? Normalize(double? value)
      {
         // In ReferenceLength mode the divisor is the configured reference length, otherwise it is
         // TV. So in TotalVariation mode, RR 0.3 with TV 0.5 gives a PercentRR of 0.6.
         double? reference = Normalization == NormalizationMode.ReferenceLength ? ReferenceLength : TV;

         if (value.HasValue && reference.HasValue)
            return value.Value / reference.Value;

         return null;
      }

      /// <summary>
      /// Statuses are combined by keeping the larger enum value. An active R&amp;R, EV, trials or
      /// parts check whose input is missing sets the status to NotCapable at that point, while a
      /// missing NDC only skips that check.
      /// </summary>
      private void PerformCheckInternal(Type3GageStudyConfiguration configuration)
      {
         var studyResult = GageStudyResult.Unknown;

         var checkList = new List<string>();
         if (configuration.RRCheck.Active)
         {
            // Only R&R, EV and NDC are listed; the trial and part count checks affect the status
            // but do not appear in the list.
            checkList.Add("R&R");

            if (PercentRR.HasValue)
               studyResult = (GageStudyResult)Math.Max((int)studyResult, (int)configuration.RRCheck.CalculateStatus(true, PercentRR.Value));
            else
               studyResult = GageStudyResult.NotCapable;
         }

         if (configuration.EVCheck.Active)
         {
            checkList.Add("EV");

            if (PercentEV.HasValue)
               studyResult = (GageStudyResult)Math.Max((int)studyResult, (int)configuration.EVCheck.CalculateStatus(true, PercentEV.Value));
            else
               studyResult = GageStudyResult.NotCapable;
         }

         if (configuration.NumberTrialsCheck.Active)
         {
            if (NumberOfTrials.HasValue)
               studyResult = (GageStudyResult)Math.Max((int)studyResult, (int)configuration.NumberTrialsCheck.CalculateStatus(NumberOfTrials.Value));
            else
               studyResult = GageStudyResult.NotCapable;
         }

         if (configuration.NumberPartsCheck.Active)
         {
            if (NumberOfParts.HasValue)
               studyResult = (GageStudyResult)Math.Max((int)studyResult, (int)configuration.NumberPartsCheck.CalculateStatus(NumberOfParts.Value));
            else
               studyResult = GageStudyResult.NotCapable;
         }

         if (configuration.NDCCheck.Active)
         {
            checkList.Add("NDC");

            if (NDC.HasValue)
               studyResult = (GageStudyResult)Math.Max((int)studyResult, (int)configuration.NDCCheck.CalculateStatus(false, NDC.Value));
         }

         StudyResultCheckList = string.Join(", ", checkList);

         // When no check is active, the status stays Unknown and the text stays empty.
         StudyResultText = "";
         switch (studyResult)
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
      public string? StudyDetailText { get; set; }
      public string StudyResultCheckList { get; set; }
      public int? NumberOfMeasurements { get; set; }

      public void PerformCheck(GageStudyConfiguration configuration)
      {
         PerformCheckInternal(configuration.Type3StudyConfiguration);
      }

      public enum NormalizationMode
      {
         TotalVariation,
         ReferenceLength
      }
   }
}
