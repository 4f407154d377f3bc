/*
 * Tests the type 1, 2 and 3 gage study calculators and their results entirely through reflection.
 * StudyType finds each class by name in the assembly and namespace of GageStudyConfiguration.
 * Calculate builds a calculator over a StudyValues object and calls one of its calculation methods
 * with the values, the characteristic and the configuration. Check then calls PerformCheck on the
 * result, which fills in the rating texts, and Get reads any result property by name. Invoke
 * unwraps reflection's TargetInvocationException, so the engine's own InvalidOperationException
 * reaches Assert.Throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Xunit;
using Zenlelio.WELVIREL.Globals.Statistics.GageRR;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Report.Tests.Core
{
	/// <summary>
	/// The type 1, 2 and 3 gage studies computed from given values. The calculators and results are
	/// internal to the engine and are reached by name; in the program the gage study variables call
	/// them for the element they are evaluated on, which needs WPF.
	/// </summary>
	public class GageStudyTests
	{
		/// <summary>
		/// The factor every expected EV, AV and PV below multiplies its standard deviation or
		/// corrected range by, under the default configuration.
		/// </summary>
		private const double Significance99 = 5.1516;

		[Fact]
		public void Type1StudyRatesResolutionBiasAndCapability()
		{
			var configuration = new GageStudyConfiguration();
			var values = new StudyValues(Characteristic(10.0, 0.001));
			// Ten calls of two values each give 20 measurements with mean 10.002, and each one
			// lies 0.001 from that mean.
			for (var i = 0; i < 10; i++)
				values.Add("1", "A", 10.001, 10.003);

			var result = Calculate("Type1GageStudyCalculator", "Calculate", values, configuration);
			Check(result, configuration);

			// tolerance 0.1: resolution 0.001 / 0.1, bias |10.0 - 10.002|, sigma of +-0.001 over 20 values
			var sigma = 0.001 * Math.Sqrt(20.0 / 19.0);
			// RE is the resolution over the tolerance: 0.001 / 0.1 = 0.01.
			Assert.Equal(0.01, Get<double?>(result, "RE").Value, 9);
			Assert.Equal(0.002, Get<double?>(result, "Bias").Value, 9);
			// The type 1 reference length is 0.2 times the tolerance (see
			// ReferenceLengthFollowsTheReferenceFigure). With sigma ≈ 0.0010260, CG = 0.02 /
			// 0.0041039 ≈ 4.873.
			Assert.Equal(0.2 * 0.1 / (4 * sigma), Get<double?>(result, "CG").Value, 6);
			// CGK uses half of that reference length less the bias: (0.01 - 0.002) / 0.0020520 ≈
			// 3.899.
			Assert.Equal((0.1 * 0.1 - 0.002) / (2 * sigma), Get<double?>(result, "CGK").Value, 6);
			Assert.Equal(20, Get<int?>(result, "NumberOfMeasurements"));
			Assert.Equal("StudyResultAcceptable", Get<string>(result, "StudyResultText"));
			// The check list names the active checks in this order. Under the default limits all
			// of them pass, which gives the acceptable rating above.
			Assert.Equal("Bias, RE, CG, CGK, No. Measurements", Get<string>(result, "StudyResultCheckList"));
		}

		[Fact]
		public void Type1StudyWithoutValuesOrSpreadIsNotAcceptable()
		{
			var configuration = new GageStudyConfiguration();

			// With no measurements at all, CG is left null and the detail text names the missing
			// data, yet the rating still comes out as not acceptable.
			var empty = Calculate("Type1GageStudyCalculator", "Calculate", new StudyValues(Characteristic(10.0, 0.001)), configuration);
			Check(empty, configuration);
			Assert.Equal("Error_MissingMeasurementData", Get<string>(empty, "StudyDetailText"));
			Assert.Null(Get<double?>(empty, "CG"));
			Assert.Equal("StudyResultNotAcceptable", Get<string>(empty, "StudyResultText"));

			// Twenty identical values have no spread, so sigma is 0, and both CG and CGK are
			// expected to be null rather than infinite.
			var constant = new StudyValues(Characteristic(10.0, 0.001));
			for (var i = 0; i < 20; i++)
				constant.Add("1", "A", 10.0);
			var flat = Calculate("Type1GageStudyCalculator", "Calculate", constant, configuration);
			Assert.Null(Get<double?>(flat, "CG"));
			Assert.Null(Get<double?>(flat, "CGK"));
		}

		[Fact]
		public void Type1RatingIsTheWorstActiveCheck()
		{
			var configuration = new GageStudyConfiguration();
			configuration.Type1StudyConfiguration.CgCheck.PartlyCapabilityLimit = 1.0;
			// Result sets the properties directly without any calculation, so only the check logic
			// is exercised here. The int 50 can be stored in the nullable NumberOfMeasurements
			// because a boxed int is accepted for an int? property.
			var result = Result("Type1GageStudyResult", ("RE", 0.01), ("Bias", 0.002), ("CG", 1.2), ("CGK", 2.0), ("NumberOfMeasurements", 50));

			Check(result, configuration);
			// CG 1.2 clears the lowered partly limit of 1.0 but not the default capability limit,
			// so the rating drops to partly acceptable.
			Assert.Equal("StudyResultPartlyAcceptable", Get<string>(result, "StudyResultText"));

			configuration.Type1StudyConfiguration.NumberMeasurementsCheck.UpperLimit = 40;
			// 50 measurements now break the upper limit of 40. The worse rating, not acceptable,
			// wins over the partly acceptable CG.
			Check(result, configuration);
			Assert.Equal("StudyResultNotAcceptable", Get<string>(result, "StudyResultText"));

			configuration.Type1StudyConfiguration.CgCheck.Active = false;
			configuration.Type1StudyConfiguration.NumberMeasurementsCheck.Active = false;
			// Once both failing checks are inactive, the remaining checks all pass and the rating
			// returns to acceptable.
			Check(result, configuration);
			Assert.Equal("StudyResultAcceptable", Get<string>(result, "StudyResultText"));
		}

		[Fact]
		public void Type2StudyByAverageAndRange()
		{
			var configuration = new GageStudyConfiguration();
			// Each appraiser-part cell has two trials with range 0.2. Appraiser means 10.6 and
			// 10.7 differ by 0.1, and part means 10.15 and 11.15 differ by 1.0.
			var result = Calculate("Type2GageStudyCalculator", "Calculate_ARM", TwoAppraisersTwoParts(), configuration);
			Check(result, configuration);

			// d2* for 2 x 2 ranges of 2 trials is 1.206, for one range of 2 appraisers or parts 1.414
			var ev = 0.2 * Significance99 / 1.206;
			var av = 0.1 * Significance99 / 1.414;
			// ev ≈ 1.03032 / 1.206 ≈ 0.8543 and av ≈ 0.51516 / 1.414 ≈ 0.3643, so rr ≈ sqrt(0.7299
			// + 0.1327) ≈ 0.9288.
			var rr = Math.Sqrt(ev * ev + av * av);
			Assert.Equal(ev, Get<double?>(result, "EV").Value, 9);
			Assert.Equal(av, Get<double?>(result, "AV").Value, 9);
			Assert.Equal(1.0 * Significance99 / 1.414, Get<double?>(result, "PV").Value, 9);
			Assert.Equal(rr, Get<double?>(result, "RR").Value, 9);
			// 2 appraisers × 2 parts × 2 trials gives 8 measurements.
			Assert.Equal(8, Get<int?>(result, "NumberOfMeasurements"));
			// PercentRR is RR over the tolerance of 0.1, so about 9.29 here, and the rating is not
			// acceptable.
			Assert.Equal(rr / 0.1, Get<double?>(result, "PercentRR").Value, 9);
			Assert.Equal(5, Get<int?>(result, "NDC"));
			Assert.Equal("StudyResultNotAcceptable", Get<string>(result, "StudyResultText"));
		}

		[Fact]
		public void Type2StudyByAnalysisOfVariance()
		{
			var configuration = new GageStudyConfiguration();
			// The cell means 10.1, 11.1, 10.2 and 11.2 are exactly additive, so the interaction
			// sum of squares is 0. Its one degree of freedom is then pooled with the 4 error
			// degrees of freedom, which gives 0.08 / 5.
			var result = Calculate("Type2GageStudyCalculator", "Calculate_ANOVA", TwoAppraisersTwoParts(), configuration);

			// no interaction: appraiser, part and pooled error mean squares 0.02, 2 and 0.08 / 5
			var ev = Significance99 * Math.Sqrt(0.016);
			// Each appraiser mean covers 4 values (2 parts × 2 trials), hence the division by 4.
			// In the same way PV divides by the 4 values behind each part mean.
			var av = Significance99 * Math.Sqrt((0.02 - 0.016) / 4);
			Assert.Equal(ev, Get<double?>(result, "EV").Value, 9);
			Assert.Equal(av, Get<double?>(result, "AV").Value, 9);
			Assert.Equal(Significance99 * Math.Sqrt((2 - 0.016) / 4), Get<double?>(result, "PV").Value, 9);
			Assert.Equal(0.0, Get<double?>(result, "IA").Value, 9);
			Assert.Equal(Math.Sqrt(ev * ev + av * av), Get<double?>(result, "RR").Value, 9);
		}

		[Fact]
		public void Type3StudyByAverageAndRangeAndByAnalysisOfVariance()
		{
			var configuration = new GageStudyConfiguration();

			// ThreeParts has no appraiser, so there is no AV term and RR is expected to equal EV.
			var arm = Calculate("Type3GageStudyCalculator", "Calculate_ARM", ThreeParts(), configuration);
			// mean range 0.2; d2* for 3 ranges of 2 trials 1.231, for one range of 3 parts 1.912
			Assert.Equal(0.2 * Significance99 / 1.231, Get<double?>(arm, "EV").Value, 9);
			// The part means span 12.15 - 10.1 = 2.05.
			Assert.Equal(2.05 * Significance99 / 1.912, Get<double?>(arm, "PV").Value, 9);
			Assert.Equal(Get<double?>(arm, "EV"), Get<double?>(arm, "RR"));
			Assert.Equal(3, Get<int?>(arm, "NumberOfParts"));
			Assert.Equal(2, Get<int?>(arm, "NumberOfTrials"));

			var anova = Calculate("Type3GageStudyCalculator", "Calculate_ANOVA", ThreeParts(), configuration);
			// error mean square 0.07 / 3, part mean square 2.105
			Assert.Equal(Significance99 * Math.Sqrt(0.07 / 3), Get<double?>(anova, "EV").Value, 9);
			Assert.Equal(Significance99 * Math.Sqrt((2.105 - 0.07 / 3) / 2), Get<double?>(anova, "PV").Value, 9);
		}

		[Fact]
		public void Type3StudyWithoutSpreadIsNotAcceptableAgainstTheTotalVariation()
		{
			var configuration = new GageStudyConfiguration();
			// Measures R&R against the study's own total variation instead of the tolerance, which
			// is 0 when every value is the same.
			configuration.Type3StudyConfiguration.ReferenceFigure = ReferenceFigure.TotalVariation;
			var identical = new StudyValues(Characteristic(10.0, 0.001))
				.Add("P1", null, 10.0, 10.0).Add("P2", null, 10.0, 10.0).Add("P3", null, 10.0, 10.0);

			var result = Calculate("Type3GageStudyCalculator", "Calculate_ARM", identical, configuration);
			Check(result, configuration);

			// R&R over a total variation of 0 is not a number, which no limit accepts
			Assert.True(double.IsNaN(Get<double?>(result, "PercentRR").Value));
			Assert.Equal("StudyResultNotAcceptable", Get<string>(result, "StudyResultText"));
		}

		[Fact]
		public void StudiesRefuseTooFewOrUnevenValues()
		{
			var configuration = new GageStudyConfiguration();

			// Part P3 gets two trials by appraiser A but only one by B. The range method reports
			// this per part and the variance method per appraiser and part.
			var missingTrial = TwoAppraisersTwoParts().Add("P3", "A", 12.0, 12.1).Add("P3", "B", 12.0);
			var error = Assert.Throws<InvalidOperationException>(() => Calculate("Type2GageStudyCalculator", "Calculate_ARM", missingTrial, configuration));
			Assert.Equal("Error_InvalidTrialCountForPart", error.Message);
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type2GageStudyCalculator", "Calculate_ANOVA", missingTrial, configuration));
			Assert.Equal("Error_InvalidTrialCountForAppraiserAndPart", error.Message);

			// With a single appraiser the range method has no correction value for the appraiser
			// range, so it refuses the data.
			var oneAppraiser = new StudyValues(Characteristic(10.0, 0.001)).Add("P1", "A", 10.0, 10.2).Add("P2", "A", 11.0, 11.2);
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type2GageStudyCalculator", "Calculate_ARM", oneAppraiser, configuration));
			Assert.Equal("Error_InvalidOperatorCountForCorrectionValue", error.Message);

			// One value per part leaves no range within a part.
			var oneTrial = new StudyValues(Characteristic(10.0, 0.001)).Add("P1", null, 10.0).Add("P2", null, 11.0);
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type3GageStudyCalculator", "Calculate_ARM", oneTrial, configuration));
			Assert.Equal("Error_InvalidRepetitionCountForCorrectionValue", error.Message);

			// An empty part identifier is treated like a missing one. StudyValues keeps "" as an
			// attribute and drops only null.
			var noPart = new StudyValues(Characteristic(10.0, 0.001)).Add("", null, 10.0, 10.1);
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type3GageStudyCalculator", "Calculate_ANOVA", noPart, configuration));
			Assert.Equal("Error_MissingPartIdentMeasurementAttribute", error.Message);

			// measurements without a part identifier are not skipped by the range methods either
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type3GageStudyCalculator", "Calculate_ARM", ThreeParts().Add(null, null, 13.0, 13.1), configuration));
			Assert.Equal("Error_MissingPartIdentMeasurementAttribute", error.Message);
			error = Assert.Throws<InvalidOperationException>(() => Calculate("Type2GageStudyCalculator", "Calculate_ARM", TwoAppraisersTwoParts().Add(null, "A", 12.0, 12.1), configuration));
			Assert.Equal("Error_MissingPartIdentMeasurementAttribute", error.Message);
		}

		[Fact]
		public void ReferenceLengthFollowsTheReferenceFigure()
		{
			// The characteristic has limits 9.95 and 10.05, so its tolerance is 0.1, and it
			// carries the process variation attribute 0.02 under the key the type 2 configuration
			// reads.
			var configuration = new GageStudyConfiguration();
			var type1 = configuration.Type1StudyConfiguration;
			var type2 = configuration.Type2StudyConfiguration;
			var characteristic = Characteristic(10.0, 0.001, (type2.ProcessVariationAttributeKey, 0.02));

			Assert.Equal(0.1, type2.GetReferenceLength(characteristic).Value, 9);
			Assert.Equal(0.2 * 0.1, type1.GetReferenceLength(characteristic).Value, 9);
			// The type 1 reference range is 0.02 wide around the master of 10.0, which puts its
			// lower limit at 9.99.
			Assert.Equal(10.0 - 0.01, type1.GetReferenceRange(characteristic).LowerTol.Value, 9);

			type1.ReferenceFigure = type2.ReferenceFigure = ReferenceFigure.ProcessVariation;
			// Under ProcessVariation the reference length is 6 × 0.02 = 0.12, and type 1 again
			// takes 0.2 of that, 0.024.
			Assert.Equal(6 * 0.02, type2.GetReferenceLength(characteristic).Value, 9);
			Assert.Equal(0.2 * 6 * 0.02, type1.GetReferenceLength(characteristic).Value, 9);
			// A characteristic without the process variation attribute has no reference length at
			// all.
			Assert.Null(type2.GetReferenceLength(Characteristic(10.0, 0.001)));
		}

		[Fact]
		public void ConfigurationIsKeptWithTheReport()
		{
			var configuration = new GageStudyConfiguration { PartIdentifierMeasurementAttributeKey = 1005, SignificanceLevel = SignificanceLevel.SignificanceLevel9973Percent };
			configuration.Type1StudyConfiguration.ReferenceFigure = ReferenceFigure.ProcessVariation;
			configuration.Type1StudyConfiguration.CgkCheck.PartlyCapabilityLimit = 1.0;
			configuration.Type2StudyConfiguration.CalculationMethod = CalculationMethod.ANOVA;
			configuration.Type2StudyConfiguration.NDCCheck.CapabilityLimit = 7;
			configuration.Type3StudyConfiguration.EVCheck.CapabilityLimit = 0.1;

			// as the report keeps its user data
			var stream = new MemoryStream();
			// Writes the configuration as a node carrying its type info, then its content. That
			// type info is what lets the reading side create the right object before filling it.
			using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
			{
				serializer.PushNode("Item");
				serializer.WriteTypeInfo(configuration);
				configuration.Serialize(serializer);
				serializer.PopNode();
			}
			// MemoryStream.ToArray still works after the stream is closed, so the bytes are copied
			// out after the using block and read back from a new stream.
			var item = Deserializer.CreateXmlStreamDeserializer(new MemoryStream(stream.ToArray()));
			var read = Assert.IsType<GageStudyConfiguration>(item.CreateObjectFromTypeInfo());
			item.Deserialize(read);

			// The int literal 1005 assigned above is stored as a ushort, so the expected value
			// must be a ushort too for Equal to match.
			Assert.Equal((ushort)1005, read.PartIdentifierMeasurementAttributeKey);
			Assert.Equal(SignificanceLevel.SignificanceLevel9973Percent, read.SignificanceLevel);
			Assert.Equal(ReferenceFigure.ProcessVariation, read.Type1StudyConfiguration.ReferenceFigure);
			Assert.Equal(1.0, read.Type1StudyConfiguration.CgkCheck.PartlyCapabilityLimit);
			Assert.Equal(CalculationMethod.ANOVA, read.Type2StudyConfiguration.CalculationMethod);
			Assert.Equal(7, read.Type2StudyConfiguration.NDCCheck.CapabilityLimit);
			Assert.Equal(0.1, read.Type3StudyConfiguration.EVCheck.CapabilityLimit);
		}

		/// <summary>
		/// Two appraisers measure two parts twice: each range 0.2, appraiser means 10.6 and 10.7,
		/// part means 10.15 and 11.15.
		/// </summary>
		private static StudyValues TwoAppraisersTwoParts()
		{
			// Each value passed to Add becomes one measurement, so this yields 8 measurements in a
			// fresh StudyValues on every call. Tests can therefore append to it without affecting
			// one another.
			return new StudyValues(Characteristic(10.0, 0.001))
				.Add("P1", "A", 10.0, 10.2).Add("P2", "A", 11.0, 11.2)
				.Add("P1", "B", 10.1, 10.3).Add("P2", "B", 11.1, 11.3);
		}

		/// <summary>
		/// Three parts measured twice: ranges 0.2, 0.1 and 0.3, part means 10.1, 11.05 and 12.15.
		/// </summary>
		private static StudyValues ThreeParts()
		{
			return new StudyValues(Characteristic(10.0, 0.001))
				.Add("P1", null, 10.0, 10.2).Add("P2", null, 11.0, 11.1).Add("P3", null, 12.0, 12.3);
		}

		/// <summary>
		/// A characteristic with the limits master -+ 0.05 (tolerance 0.1), and the master value
		/// (2073) and gage resolution (2404) that the type 1 study reads.
		/// </summary>
		private static IInspectionPlanEntity Characteristic(double master, double resolution, params (ushort Key, double Value)[] more)
		{
			// The entries in more are applied after the defaults, so they can add a key or replace
			// one of the four given here.
			var attributes = new Dictionary<ushort, object> { [WellKnownKeys.Characteristic.LowerSpecificationLimit] = master - 0.05, [WellKnownKeys.Characteristic.UpperSpecificationLimit] = master + 0.05, [2073] = master, [2404] = resolution };
			foreach (var (key, value) in more)
				attributes[key] = value;
			// StudyValues takes this path's parent as the path of its part entity.
			var path = new PathInformation(PathElement.Part("Gage"), PathElement.Char("Diameter"));
			return new SimpleInspectionPlanEntity(Guid.NewGuid(), 0, DateTime.MinValue, null, path, InspectionPlanEntity.Characteristic, attributes);
		}

		private static object Calculate(string calculator, string method, StudyValues values, GageStudyConfiguration configuration)
		{
			// Both constructor arguments are the same StudyValues object, which implements every
			// service interface the test gives the calculator.
			var instance = Activator.CreateInstance(StudyType(calculator), values, values);
			return Invoke(instance, method, values, values.Characteristic, configuration);
		}

		private static object Result(string type, params (string Name, object Value)[] values)
		{
			// Uses the parameterless constructor, then sets each named property. The value's
			// runtime type must suit the property, because SetValue does not convert.
			var result = Activator.CreateInstance(StudyType(type));
			foreach (var (name, value) in values)
				result.GetType().GetProperty(name).SetValue(result, value);
			return result;
		}

		private static void Check(object result, GageStudyConfiguration configuration)
		{
			// Rates the result against the configuration as it is at this moment. Calling it again
			// after changing the configuration rates the result anew.
			Invoke(result, "PerformCheck", configuration);
		}

		private static T Get<T>(object result, string property)
		{
			// A null property value casts to null for the nullable and string types used here.
			return (T)result.GetType().GetProperty(property).GetValue(result);
		}

		private static Type StudyType(string name)
		{
			// Passing true makes a misspelled type name throw instead of returning null.
			return typeof(GageStudyConfiguration).Assembly.GetType(typeof(GageStudyConfiguration).Namespace + "." + name, true);
		}

		private static object Invoke(object instance, string method, params object[] arguments)
		{
			try
			{
				return instance.GetType().GetMethod(method).Invoke(instance, arguments);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the engine's own exception with its stack trace, so tests see
				// InvalidOperationException and its message instead of TargetInvocationException.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
