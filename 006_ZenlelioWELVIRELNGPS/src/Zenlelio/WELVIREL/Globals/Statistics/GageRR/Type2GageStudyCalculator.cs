/*
 * Computes a type 2 gage study for one characteristic, giving repeatability (EV), appraiser
 * variation (AV), part variation (PV) and their combination (RR). It offers two ways: the
 * average-and-range method or analysis of variance. Both methods read measurements through the
 * measurement service and find the characteristic's common parent part through the inspection plan
 * lookup service. They then split the values by the part and appraiser identifiers held in
 * configured measurement attributes. Data that is not balanced, or that lacks an identifier,
 * raises InvalidOperationException with a localized message, while missing data or a missing part
 * returns an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;
using InspectionPlanService = Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using MeasurementService = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	/// <summary>
	/// This class provides calculation methods to compute GageRR data. 
	/// </summary>
	internal class Type2GageStudyCalculator
	{
		#region Fields

		/// <summary>
		/// Attribute key whose value is put into the missing-identifier error messages as the
		/// measurement time.
		/// </summary>
		private const ushort MeasurementTimeAttributeKey = 4;

		/// <summary>
		/// Both services are required: the constructor rejects null with ArgumentNullException.
		/// </summary>
		private readonly InspectionPlanService.IInspectionPlanLookupService _InspectionPlanService;
		private readonly MeasurementService.IMeasurementService _MeasurementService;

		#endregion Fields

		#region Constructor

		public Type2GageStudyCalculator( InspectionPlanService.IInspectionPlanLookupService inspectionPlanService, MeasurementService.IMeasurementService measurementService )
		{
			this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( "inspectionPlanService" );
			this._MeasurementService = measurementService ?? throw new ArgumentNullException( "measurementService" );
		}

		#endregion Constructor

		#region Methods

		#region Average and Range Method (ARM)

		/// <summary>
		/// This method calculates a GageRR study type 2 using the average and range method (ARM).
		/// </summary>
		/// <param name="entity">The <see cref="IInspectionPlanEntity"/>.</param>
		/// <returns>The <see cref="Type2GageStudyResult"/>.</returns>
		public Type2GageStudyResult Calculate_ARM( IDataBindingSource dataBindingSource, IInspectionPlanEntity entity, GageStudyConfiguration configuration )
		{
			// Returned unchanged, with all values unset, when the source has no data, no parent
			// part is found or the measurement list is empty.
			var result = new Type2GageStudyResult();
			if( !this._MeasurementService.ContainsData( dataBindingSource ) )
			{
				return result;
			}
			var measurements = this._MeasurementService.GetMeasurements( dataBindingSource );
			// The part's Uuid is passed to every GetMeasurementAttribute call below, so the
			// identifier attributes are read at the part level.
			var partEntity = this._InspectionPlanService.GetEntity( DataService.Rest.PathInformationExtension.FindCommonParentPart( new[] { entity.Path } ) );
			if( partEntity == null || measurements.IsNullOrEmpty() ) return result;
			Guid charUuid = entity.Uuid;
			// Adds up each appraiser's mean range over parts; after the loop it is divided by the
			// appraiser count to give the average range used for EV.
			double sumRanges = 0;
			// One entry per appraiser: the mean of that appraiser's part means, whose spread
			// drives AV.
			var singleBars = new List<double>();
			// Keyed by part identifier across all appraisers; it collects value totals that are
			// turned into part means once the trial and appraiser counts are known.
			var averagesPerPart = new Dictionary<object, double>();
			int numberOfAppraisers = 0;
			// Both stay null until the first group with data sets them, and every later group must
			// match them exactly.
			int? numberOfTrials = null;
			int? numberOfParts = null;
			int numberOfMeasurements = 0;
			ushort partIdentKey = configuration.PartIdentifierMeasurementAttributeKey;
			ushort appraiserIdentKey = configuration.OperatorIdentifierMeasurementAttributeKey;
			var type2Configuration = configuration.Type2StudyConfiguration;
			// Groups by the raw attribute object, so two identifiers count as the same appraiser
			// only if the values are equal.
			foreach( var appraiserGroup in measurements.GroupBy( m => m.GetMeasurementAttribute( appraiserIdentKey, partEntity.Uuid ) ) )
			{
				if( string.IsNullOrEmpty( appraiserGroup.Key?.ToString() ) )
					throw new InvalidOperationException(
						ResourceHelper.Format<GageRRSystemVars>(
							"Error_MissingOperatorMeasurementAttribute",
							appraiserGroup.First().Measurements.Last()[MeasurementTimeAttributeKey],
							appraiserIdentKey,
							this._InspectionPlanService.Configuration?.GetName( appraiserIdentKey ) ) );
				double currentSumRanges = 0;
				double currentCount = 0;
				int currentNumberOfParts = 0;
				double currentSingleBars = 0;
				// A part key whose text is null or empty raises the missing-attribute error.
				foreach( var partGroup in appraiserGroup.GroupBy( m => m.GetMeasurementAttribute( partIdentKey, partEntity.Uuid ) ) )
				{
					// Starting at the opposite extremes lets the first value replace both bounds,
					// so max minus min is the range of the part's trials.
					double maximumValue = double.MinValue;
					double minimumValue = double.MaxValue;
					double currentSum = 0;
					int currentMeasurements = 0;
					if( string.IsNullOrEmpty( partGroup.Key?.ToString() ) )
						throw new InvalidOperationException(
							ResourceHelper.Format<GageRRSystemVars>(
								"Error_MissingPartIdentMeasurementAttribute",
								partGroup.First().Measurements.First().Time,
								partIdentKey,
								this._InspectionPlanService.Configuration?.GetName( partIdentKey ) ) );
					// Values with no HasValue are skipped, so they do not count as trials.
					foreach( var cell in partGroup.SelectMany( m => m[charUuid] ).Where( v => v.Value.HasValue ) )
					{
						double measuredValue = cell.Value.Value;
						minimumValue = Math.Min( minimumValue, measuredValue );
						maximumValue = Math.Max( maximumValue, measuredValue );
						currentSum += measuredValue;
						if( !averagesPerPart.ContainsKey( partGroup.Key ) ) averagesPerPart[partGroup.Key] = measuredValue;
						else averagesPerPart[partGroup.Key] += measuredValue;
						numberOfMeasurements++;
						currentMeasurements++;
					}
					// The first part with values fixes the trial count. A part with zero values
					// always throws, even as the first one, because null != 0. For example, with 3
					// trials fixed, a part with 2 values throws with (3, 2, part).
					if( !numberOfTrials.HasValue && currentMeasurements > 0 ) numberOfTrials = currentMeasurements;
					else if( numberOfTrials != currentMeasurements || currentMeasurements == 0 )
						throw new InvalidOperationException(
							ResourceHelper.Format<GageRRSystemVars>(
								"Error_InvalidTrialCountForPart", numberOfTrials, currentMeasurements, partGroup.Key ) );
					currentNumberOfParts++;
					currentCount++;
					// Mean of this part's trials; currentMeasurements cannot be zero here because
					// that case already threw.
					currentSingleBars += currentSum / currentMeasurements;
					currentSumRanges += maximumValue - minimumValue;
				}
				// Same rule one level up: every appraiser must have the same number of parts with
				// values.
				if( !numberOfParts.HasValue && currentNumberOfParts > 0 ) numberOfParts = currentNumberOfParts;
				else if( numberOfParts != currentNumberOfParts || currentNumberOfParts == 0 )
					throw new InvalidOperationException(
						ResourceHelper.Format<GageRRSystemVars>(
							"Error_InvalidPartCountForOperator", numberOfParts, currentNumberOfParts, appraiserGroup.Key ) );
				// For example, part means 5.0, 5.2 and 5.1 give this appraiser 5.1.
				singleBars.Add( currentSingleBars / currentNumberOfParts );
				sumRanges += currentSumRanges / currentCount;
				numberOfAppraisers++;
			}
			if( numberOfMeasurements == 0 )
				throw new InvalidOperationException(
					ResourceHelper.Format<GageRRSystemVars>(
						"Error_InvalidMeasurementCount", ">0", numberOfMeasurements ) );
			// Balance check: 10 parts × 3 appraisers × 2 trials must equal 60 counted values.
			if( numberOfParts * numberOfAppraisers * numberOfTrials != numberOfMeasurements )
				throw new InvalidOperationException(
					ResourceHelper.Format<GageRRSystemVars>(
						"Error_InvalidMeasurementCount", numberOfParts * numberOfAppraisers * numberOfTrials, numberOfMeasurements ) );
			// Keys are copied to an array so the dictionary can be written while iterating; a part
			// total of 30.3 with 2 trials and 3 appraisers becomes 5.05.
			averagesPerPart.Keys.ToArray().ForEach( k => averagesPerPart[k] /= numberOfTrials.Value * numberOfAppraisers );
			double significanceFactor = configuration.SignificanceLevelFactor;
			result.NumberOfAppraisers = numberOfAppraisers;
			result.NumberOfParts = numberOfParts;
			result.NumberOfTrials = numberOfTrials;
			result.NumberOfMeasurements = numberOfMeasurements;
			result.ReferenceLength = type2Configuration.GetReferenceLength( entity );
			result.Normalization = type2Configuration.ReferenceFigure == ReferenceFigure.TotalVariation
				? Type2GageStudyResult.NormalizationMode.TotalVariation
				: Type2GageStudyResult.NormalizationMode.ReferenceLength;
			// Each K is the configured significance factor divided by a table correction value. K1
			// depends on all three counts, K2 on appraisers only and K3 on parts only.
			result.K1 = significanceFactor / GageRRARMFactorTable.GetCorrectionValueK1( numberOfParts.Value, numberOfAppraisers, numberOfTrials.Value );
			result.K2 = significanceFactor / GageRRARMFactorTable.GetCorrectionValueK2( numberOfAppraisers );
			result.K3 = significanceFactor / GageRRARMFactorTable.GetCorrectionValueK3( numberOfParts.Value );
			// Average of the appraisers' mean ranges, scaled by K1.
			result.EV = ( sumRanges / numberOfAppraisers ) * result.K1;
			// Spread between the highest and lowest appraiser average, scaled by K2.
			result.AV = ( singleBars.Max() - singleBars.Min() ) * result.K2;
			// Spread between the highest and lowest part mean, scaled by K3.
			result.PV = ( averagesPerPart.Values.Max() - averagesPerPart.Values.Min() ) * result.K3;
			// Root-sum-of-squares combination, for example EV 0.3 and AV 0.4 give RR 0.5.
			result.RR = Math.Sqrt( result.EV.Value * result.EV.Value + result.AV.Value * result.AV.Value );
			return result;
		}

		#endregion Average and Range Method (ARM)

		#region Analysis of Variations Method (ANOVA)

		/// <summary>
		/// This method calculates a GageRR study type 2 using the analysis of variations method (ANOVA).
		/// </summary>
		/// <param name="entity">The <see cref="IInspectionPlanEntity"/>.</param>
		/// <returns>The <see cref="Type2GageStudyResult"/>.</returns>
		public Type2GageStudyResult Calculate_ANOVA( IDataBindingSource dataBindingSource, IInspectionPlanEntity entity, GageStudyConfiguration configuration )
		{
			var result = new Type2GageStudyResult();
			if( !this._MeasurementService.ContainsData( dataBindingSource ) ) return result;
			var measurements = this._MeasurementService.GetMeasurements( dataBindingSource );
			var partEntity = this._InspectionPlanService.GetEntity( DataService.Rest.PathInformationExtension.FindCommonParentPart( new[] { entity.Path } ) );
			if( partEntity == null || measurements.IsNullOrEmpty() ) return result;

			int numberOfMeasurementValues = 0;
			// Each multi-dictionary maps an identifier to all of its values; the third uses
			// "appraiser|part" as a combined cell key.
			var sumsPerAppraiser = new MultiDictionary<string, double>();
			var sumsPerPart = new MultiDictionary<string, double>();
			var sumsPerAppraiserAndPart = new MultiDictionary<string, double>();
			Guid charUuid = entity.Uuid;
			ushort partIdentKey = configuration.PartIdentifierMeasurementAttributeKey;
			ushort appraiserIdentKey = configuration.OperatorIdentifierMeasurementAttributeKey;
			foreach( var measurement in measurements )
			{
				foreach( var measurementValue in measurement[charUuid].Where( v => v.Value.HasValue ) )
				{
					// A null attribute becomes "" and so triggers the missing-identifier error;
					// the check only runs for measurements that have a value for the
					// characteristic.
					string partIdent = Convert.ToString( measurement.GetMeasurementAttribute( partIdentKey, partEntity.Uuid ) ?? "" );
					string appraiserIdent = Convert.ToString( measurement.GetMeasurementAttribute( appraiserIdentKey, partEntity.Uuid ) ?? "" );
					if( string.IsNullOrEmpty( appraiserIdent ) )
						throw new InvalidOperationException(
							ResourceHelper.Format<GageRRSystemVars>(
								"Error_MissingOperatorMeasurementAttribute",
								measurement.GetMeasurementAttribute( MeasurementTimeAttributeKey, partEntity.Uuid ),
								appraiserIdentKey,
								this._InspectionPlanService.Configuration?.GetName( appraiserIdentKey ) ) );
					if( string.IsNullOrEmpty( partIdent ) )
						throw new InvalidOperationException(
							ResourceHelper.Format<GageRRSystemVars>(
								"Error_MissingPartIdentMeasurementAttribute",
								measurement.GetMeasurementAttribute( MeasurementTimeAttributeKey, partEntity.Uuid ),
								partIdentKey,
								this._InspectionPlanService.Configuration?.GetName( partIdentKey ) ) );
					sumsPerAppraiser.Add( appraiserIdent, measurementValue.Value.Value );
					sumsPerPart.Add( partIdent, measurementValue.Value.Value );
					sumsPerAppraiserAndPart.Add( appraiserIdent + "|" + partIdent, measurementValue.Value.Value );
					numberOfMeasurementValues++;
				}
			}
			if( numberOfMeasurementValues == 0 )
				throw new InvalidOperationException(
					ResourceHelper.Format<GageRRSystemVars>(
						"Error_InvalidMeasurementCount", ">0", numberOfMeasurementValues ) );

			int numberOfAppraisers = sumsPerAppraiser.Keys.Count;
			int numberOfParts = sumsPerPart.Keys.Count;
			// Integer division gives the trials per cell, for example 61 values over 3 appraisers
			// × 10 parts give 2. The loop below then rejects any cell whose count differs, so the
			// remainder cannot pass.
			int numberOfTrials = numberOfMeasurementValues / ( numberOfAppraisers * numberOfParts );
			foreach( string appraiserIdent in sumsPerAppraiser.Keys )
				foreach( string partIdent in sumsPerPart.Keys )
					if( sumsPerAppraiserAndPart[appraiserIdent + "|" + partIdent].Count != numberOfTrials )
						throw new InvalidOperationException(
							ResourceHelper.Format<GageRRSystemVars>(
								"Error_InvalidTrialCountForAppraiserAndPart", appraiserIdent, partIdent ) );

			// Grand total of all values.
			double sum = sumsPerAppraiser.Select( p => p.Value ).Sum();
			var sumPerAppraiser = new Dictionary<string, double>();
			double squaresSumPerAppraiser = 0;
			foreach( string appraiserIdent in sumsPerAppraiser.Keys )
			{
				sumPerAppraiser[appraiserIdent] = sumsPerAppraiser[appraiserIdent].Sum();
				// Squared deviation of each appraiser total from the mean appraiser total.
				// Dividing by parts × trials puts it on the per-value scale, giving the appraiser
				// sum of squares.
				squaresSumPerAppraiser += Math.Pow( sumPerAppraiser[appraiserIdent] - sum / numberOfAppraisers, 2 );
			}
			squaresSumPerAppraiser /= numberOfParts * numberOfTrials;
			double varianceAppraiser = squaresSumPerAppraiser / ( numberOfAppraisers - 1 );

			var sumPerPart = new Dictionary<string, double>();
			double squaresSumPerPart = 0;
			foreach( string partIdent in sumsPerPart.Keys )
			{
				sumPerPart[partIdent] = sumsPerPart[partIdent].Sum();
				squaresSumPerPart += Math.Pow( sumPerPart[partIdent] - sum / numberOfParts, 2 );
			}
			// Same construction for parts, using appraisers × trials.
			squaresSumPerPart /= numberOfAppraisers * numberOfTrials;
			double variancePart = squaresSumPerPart / ( numberOfParts - 1 );

			double squaresSumPerAppraiserAndPart = 0;
			double squaresSumPerMeasurement = 0;
			foreach( string appraiserIdent in sumsPerAppraiser.Keys )
			{
				foreach( string partIdent in sumsPerPart.Keys )
				{
					double appraiserAndPartSum = sumsPerAppraiserAndPart[appraiserIdent + "|" + partIdent].Sum();
					// Squared deviation of the cell total from the value expected from the
					// appraiser and part totals alone. After division by trials it becomes the
					// interaction sum of squares.
					squaresSumPerAppraiserAndPart += Math.Pow( appraiserAndPartSum - sumPerAppraiser[appraiserIdent] / numberOfParts - sumPerPart[partIdent] / numberOfAppraisers + sum / ( numberOfAppraisers * numberOfParts ), 2 );
					// Squared deviations of each trial from its cell mean, summed over all cells,
					// give the repeatability sum of squares.
					squaresSumPerMeasurement += sumsPerAppraiserAndPart[appraiserIdent + "|" + partIdent].Select( measuredValue => Math.Pow( measuredValue - appraiserAndPartSum / numberOfTrials, 2 ) ).Sum();
				}
			}
			squaresSumPerAppraiserAndPart /= numberOfTrials;
			// Degrees of freedom: (a−1)(p−1) for the interaction and a·p·(n−1) for repeatability.
			// For example, 3 appraisers, 10 parts and 2 trials give 18 and 30.
			int freedomPartAppraiser = ( numberOfAppraisers - 1 ) * ( numberOfParts - 1 );
			int freedomRepeatability = numberOfAppraisers * numberOfParts * ( numberOfTrials - 1 );
			double varianceAppraiserAndPart = squaresSumPerAppraiserAndPart / freedomPartAppraiser;
			double repeatability = squaresSumPerMeasurement / freedomRepeatability;
			bool effect = false;
			// The F-test runs only when both degrees of freedom are positive; otherwise the
			// interaction is treated as not significant and the pooled branch is used.
			if( freedomPartAppraiser > 0 && freedomRepeatability > 0 )
			{
				double f = varianceAppraiserAndPart / repeatability;
				// The critical value is looked up with each degree of freedom reduced by one,
				// exactly as passed here.
				double f95 = StatisticsTables.F_95Pc_Critical( freedomPartAppraiser - 1, freedomRepeatability - 1 );
				effect = f > f95;
			}

			double significanceFactor = configuration.SignificanceLevelFactor;
			double interactionWidth = 0;
			result.NumberOfAppraisers = numberOfAppraisers;
			result.NumberOfParts = numberOfParts;
			result.NumberOfTrials = numberOfTrials;
			result.NumberOfMeasurements = numberOfMeasurementValues;
			result.ReferenceLength = configuration.Type2StudyConfiguration.GetReferenceLength( entity );
			result.Normalization = configuration.Type2StudyConfiguration.ReferenceFigure == ReferenceFigure.TotalVariation
				? Type2GageStudyResult.NormalizationMode.TotalVariation
				: Type2GageStudyResult.NormalizationMode.ReferenceLength;
			// A significant interaction keeps repeatability separate and adds a separate
			// interaction width to RR.
			if( effect )
			{
				result.EV = significanceFactor * Math.Sqrt( repeatability );
				// Max with 0 clamps negative variance estimates so the square root never receives
				// a negative number.
				result.AV = significanceFactor * Math.Sqrt( Math.Max( varianceAppraiser - varianceAppraiserAndPart, 0 ) / ( numberOfParts * numberOfTrials ) );
				result.PV = significanceFactor * Math.Sqrt( Math.Max( variancePart - varianceAppraiserAndPart, 0 ) / ( numberOfAppraisers * numberOfTrials ) );
				interactionWidth = significanceFactor * Math.Sqrt( Math.Max( varianceAppraiserAndPart - repeatability, 0 ) / numberOfTrials );
				result.RR = Math.Sqrt( result.EV.Value * result.EV.Value + result.AV.Value * result.AV.Value + interactionWidth * interactionWidth );
			}
			else
			{
				// Without a significant interaction, the interaction and repeatability sums of
				// squares are pooled over their combined degrees of freedom, and the interaction
				// width stays 0.
				double meanSquare = ( squaresSumPerAppraiserAndPart + squaresSumPerMeasurement ) / ( freedomPartAppraiser + freedomRepeatability );
				result.EV = significanceFactor * Math.Sqrt( meanSquare );
				result.AV = significanceFactor * Math.Sqrt( Math.Max( varianceAppraiser - meanSquare, 0 ) / ( numberOfParts * numberOfTrials ) );
				result.PV = significanceFactor * Math.Sqrt( Math.Max( variancePart - meanSquare, 0 ) / ( numberOfAppraisers * numberOfTrials ) );
				result.RR = Math.Sqrt( result.EV.Value * result.EV.Value + result.AV.Value * result.AV.Value );
			}
			// Set on both paths, so IA is 0 whenever the interaction was pooled.
			result.IA = interactionWidth;
			return result;
		}

		#endregion Analysis of Variations Method (ANOVA)

		#endregion Methods
	}
}
