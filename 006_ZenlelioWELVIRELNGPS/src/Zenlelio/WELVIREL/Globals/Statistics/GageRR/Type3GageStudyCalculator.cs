/*
 * Computes the results of a type 3 gage study for one characteristic in two ways: by the
 * average-and-range method or by ANOVA. Both methods load the measurements of the data binding
 * source and find the common parent part of the characteristic, which holds the part identifier
 * attribute. They then group the values by part and require every part to have the same number of
 * values. Finally they fill a Type3GageStudyResult with the counts, the reference length, the
 * normalization mode and EV, PV and RR. Missing data or a missing part yields an empty result,
 * while inconsistent data throws InvalidOperationException with a localized message.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
   /// <summary>
   /// Holds no state other than the two services passed to the constructor, so one instance can
   /// serve repeated calculations.
   /// </summary>
   internal class Type3GageStudyCalculator
   {
      private readonly IInspectionPlanLookupService _InspectionPlanService;
      private readonly IMeasurementService _MeasurementService;


      public Type3GageStudyCalculator([NotNull] IInspectionPlanLookupService inspectionPlanService, [NotNull] IMeasurementService measurementService)
      {
         _InspectionPlanService = inspectionPlanService ?? throw new System.ArgumentNullException(nameof(inspectionPlanService));
         _MeasurementService = measurementService ?? throw new System.ArgumentNullException(nameof(measurementService));
      }

      /// <summary>
      /// Average-and-range method. For example, with two parts and two trials, part A gives 10.0
      /// and 10.2 and part B gives 10.4 and 10.8. The ranges 0.2 and 0.4 give R = 0.3 and the part
      /// averages are 10.1 and 10.6, so EV = 0.3 × K1 and PV = 0.5 × K3.
      /// </summary>
      public Type3GageStudyResult Calculate_ARM(IDataBindingSource dataBindingSource, IInspectionPlanEntity entity, GageStudyConfiguration configuration)
      {
         var result = new Type3GageStudyResult();

         // When there is no data, the result comes back with all values null and no exception is
         // thrown.
         if (!_MeasurementService.ContainsData(dataBindingSource))
            return result;

         IMeasurementViewCollection measurements = _MeasurementService.GetMeasurements(dataBindingSource);

         // Get the part with all its attributes
         IInspectionPlanEntity partEntity = _InspectionPlanService.GetEntity(DataService.Rest.PathInformationExtension.FindCommonParentPart(entity.Path));
         if (partEntity == null || measurements.IsNullOrEmpty())
            return result;

         System.Guid charUuid = entity.Uuid;

         // Holds the running sum of values for each part key; the sums are divided by the trial
         // count after the loop.
         var averagesPerPart = new Dictionary<object, double>();
         // Set from the first part that has values; every later part must match it.
         int? numberOfTrials = null;
         int measurementCount = 0;

         ushort partIdentKey = configuration.PartIdentifierMeasurementAttributeKey;
         Type3GageStudyConfiguration type3StudyConfiguration = configuration.Type3StudyConfiguration;
         double rangeSum = 0.0;
         int partCount = 0;

         // Groups by the part identifier attribute read from the common parent part; measurements
         // without that attribute (null key) raise the missing-identifier error below.
         foreach (System.Linq.IGrouping<object, IMeasurementView> partGroup in measurements.GroupBy(m => m.GetMeasurementAttribute(partIdentKey, partEntity.Uuid)))
         {
            // Both start at the opposite extreme, so the first value sets both min and max; the
            // part's range is max minus min.
            double measurementTempMin = double.MaxValue;
            double measurementTempMax = double.MinValue;

            int trialSum = 0;

            if (string.IsNullOrEmpty(partGroup.Key?.ToString()))
               throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_MissingPartIdentMeasurementAttribute", partGroup.First().Measurements.First().Time, partIdentKey, _InspectionPlanService.Configuration?.GetName(partIdentKey)));

            // Values without a number are skipped, so they count neither as trials nor in the
            // range.
            foreach (double nominalValue in partGroup.SelectMany(m => m[charUuid]).Where(v => v.Value.HasValue).Select(v => v.Value!.Value))
            {
               measurementTempMax = System.Math.Max(measurementTempMax, nominalValue);
               measurementTempMin = System.Math.Min(measurementTempMin, nominalValue);

               if (!averagesPerPart.ContainsKey(partGroup.Key))
                  averagesPerPart[partGroup.Key] = nominalValue;
               else
                  averagesPerPart[partGroup.Key] += nominalValue;

               measurementCount += 1;
               trialSum += 1;
            }

            // A part with no usable values throws, and so does any part whose count differs from
            // the first part's count.
            if (!numberOfTrials.HasValue && trialSum > 0)
               numberOfTrials = trialSum;
            else if (trialSum == 0)
               throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_ZeroTrialCountForPart", partGroup.Key));
            else if (numberOfTrials != trialSum)
               throw new System.InvalidOperationException(ResourceHelper.Get<GageRRSystemVars>("Error_InvalidTrialCountForPart"));

            partCount += 1;
            rangeSum += measurementTempMax - measurementTempMin;
         }

         if (measurementCount == 0)
            throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_InvalidMeasurementCount", ">0", measurementCount));

         // check if numberOfParts (partCount) * numberOfTrials (trialCount) equals measurementCount
         if (partCount * numberOfTrials != measurementCount)
            throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_InvalidMeasurementCount", partCount * numberOfTrials, measurementCount));

         // Mean of the per-part ranges.
         double R = rangeSum / partCount;

         // The keys are copied to an array first because the dictionary values change during the
         // loop; each part sum becomes the part mean.
         averagesPerPart.Keys.ToArray().ForEach(k => averagesPerPart[k] /= numberOfTrials!.Value);

         double multiplicator = configuration.SignificanceLevelFactor;

         result.NumberOfParts = partCount;
         result.NumberOfTrials = numberOfTrials;
         result.NumberOfMeasurements = measurementCount;
         // The reference length and normalization mode are stored so the result can compute its
         // percentages later.
         result.ReferenceLength = type3StudyConfiguration.GetReferenceLength(entity);
         result.Normalization = type3StudyConfiguration.ReferenceFigure == ReferenceFigure.TotalVariation ? Type3GageStudyResult.NormalizationMode.TotalVariation : Type3GageStudyResult.NormalizationMode.ReferenceLength;
         // K1 comes from the range-method table for partCount parts, one operator and
         // numberOfTrials trials, scaled by the significance factor. EV = R * K1.
         result.K1 = multiplicator / GageRRARMFactorTable.GetCorrectionValueK1(partCount, 1, numberOfTrials!.Value);
         // K3 depends only on the number of parts.
         result.K3 = multiplicator / GageRRARMFactorTable.GetCorrectionValueK3(partCount);

         result.EV = R * result.K1;
         // PV is the spread between the largest and the smallest part mean, scaled by K3.
         result.PV = (averagesPerPart.Values.Max() - averagesPerPart.Values.Min()) * result.K3;
         // No appraiser term is computed, so R&R equals EV.
         result.RR = result.EV.Value;

         return result;
      }

      /// <summary>
      /// ANOVA method over parts. For example, with parts A = {1, 3} and B = {5, 7}: sum = 16,
      /// sumSquared = 4² + 12² = 160 and sumOfSquaresSum = 84. So MSTrial = (160/2 − 256/4)/1 = 16
      /// and MSE = (84 − 80)/2 = 2, giving EV = factor × √2 and PV = factor × √((16 − 2)/2) =
      /// factor × √7.
      /// </summary>
      public Type3GageStudyResult Calculate_ANOVA(IDataBindingSource dataBindingSource, IInspectionPlanEntity entity, GageStudyConfiguration configuration)
      {
         var result = new Type3GageStudyResult();

         if (!_MeasurementService.ContainsData(dataBindingSource))
            return result;

         IMeasurementViewCollection measurements = _MeasurementService.GetMeasurements(dataBindingSource);

         // Get the part with all its attributes
         IInspectionPlanEntity partEntity = _InspectionPlanService.GetEntity(DataService.Rest.PathInformationExtension.FindCommonParentPart(entity.Path));
         if (partEntity == null || measurements.IsNullOrEmpty())
            return result;

        // Keeps each part's values under its identifier string; it is used afterwards to count the
        // parts and to check every part's trial count.
        MultiDictionary<string, double> values = new MultiDictionary<string, double>();

         System.Guid charUuid = entity.Uuid;
         ushort partIdentKey = configuration.PartIdentifierMeasurementAttributeKey;

         int measurementCount = 0;

         // sum is the grand total, sumSquared is the sum of the squared part totals, and
         // sumOfSquaresSum is the sum of the squared single values.
         double sum = 0.0;
         double sumSquared = 0.0;
         double sumOfSquaresSum = 0.0;

        // Split the measurements in buckets, each for a specific part
        foreach (System.Linq.IGrouping<string, IMeasurementView> partGroup in measurements.GroupBy(m => System.Convert.ToString(m.GetMeasurementAttribute(partIdentKey, partEntity.Uuid))))
        {
            // Convert.ToString turns a missing (null) attribute into an empty string, which is
            // caught here; the error reports the time attribute of the group's first measurement.
            if (string.IsNullOrEmpty(partGroup.Key))
            {
                var measurementDataString = partGroup.First().GetMeasurementAttribute(WellKnownKeys.Measurement.Time, partEntity.Uuid);
                throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_MissingPartIdentMeasurementAttribute", measurementDataString, partIdentKey, _InspectionPlanService.Configuration?.GetName(partIdentKey)));
            }

            // Only values that carry a number are used.
            double[] valueArray = partGroup.SelectMany(m => m[charUuid]).Where(v => v.Value.HasValue).Select(v => v.Value!.Value).ToArray();
            values.AddRange(partGroup.Key, valueArray);

            double sumTemp = 0.0;
            foreach (double nominalValue in valueArray)
            {
               sumTemp += nominalValue;
               sumOfSquaresSum += nominalValue * nominalValue;
            }

            sum += sumTemp;
            sumSquared += sumTemp * sumTemp;
            measurementCount += valueArray.Length;
         }

         // Square of the grand total. It is divided by N only in the formula below.
         double grandTotalSquared = sum * sum;

         if (measurementCount == 0)
            throw new System.InvalidOperationException(ResourceHelper.Format<GageRRSystemVars>("Error_InvalidMeasurementCount", ">0", measurementCount));

         int numberOfParts = values.Keys.Count;
         // Integer division; the loop below rejects uneven splits. For example, 13 values over 3
         // parts gives 4 trials, and a part holding 5 values fails.
         int numberOfTrials = measurementCount / numberOfParts;

         foreach (var keyValue in values.KeyValues)
         {
            if (keyValue.Value.Count != numberOfTrials)
               throw new System.InvalidOperationException(ResourceHelper.Get<GageRRSystemVars>("Error_InvalidTrialCountForPart"));
         }

         // Between-part mean square from the part totals: (Σ Tᵢ²/r − G²/(p·r)) / (p − 1), where r
         // is the number of trials and p the number of parts.
         double MSTrial = (sumSquared / numberOfTrials - grandTotalSquared / (numberOfParts * numberOfTrials)) / (numberOfParts - 1);

         // Within-part mean square: (Σ x² − Σ Tᵢ²/r) / (p·(r − 1)).
         double MSE = (sumOfSquaresSum - sumSquared / numberOfTrials) / (numberOfParts * (numberOfTrials - 1));

         double multiplicator = configuration.SignificanceLevelFactor;

         // A negative estimate is clamped to zero before the square root.
         double EV = multiplicator * System.Math.Sqrt(System.Math.Max(MSE, 0.0));
         // The part variance component is (MSTrial − MSE)/r, clamped at zero when MSE exceeds
         // MSTrial.
         double PV = multiplicator * System.Math.Sqrt(System.Math.Max(MSTrial - MSE, 0.0) / numberOfTrials);
         double RR = EV;

         result.NumberOfParts = numberOfParts;
         result.NumberOfTrials = numberOfTrials;
         result.NumberOfMeasurements = measurementCount;
         result.ReferenceLength = configuration.Type3StudyConfiguration.GetReferenceLength(entity);
         result.Normalization = configuration.Type3StudyConfiguration.ReferenceFigure == ReferenceFigure.TotalVariation ? Type3GageStudyResult.NormalizationMode.TotalVariation : Type3GageStudyResult.NormalizationMode.ReferenceLength;

         result.EV = EV;
         result.PV = PV;
         result.RR = RR;

         return result;
      }
   }
}
