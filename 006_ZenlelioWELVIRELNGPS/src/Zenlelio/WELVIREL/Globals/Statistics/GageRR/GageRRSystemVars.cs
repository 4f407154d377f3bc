/*
 * Provides the named values that expressions can evaluate for gage studies of type 1, 2 and 3,
 * along with the study settings behind them. The constructor builds one fixed collection in which
 * every name is tied to an evaluator method of this instance. When a study value is requested, the
 * evaluator finds the calling element and an optional characteristic index. It runs the matching
 * calculator through one shared wrapper, then picks a single property of the result by the
 * variable's name. Settings values are read straight from the lazily created configuration. The
 * interface members only forward to the prebuilt collection.
 */
using Zenlelio.WELVIREL.Globals.Statistics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	/// <summary>
	/// Implements ISystemVarCollection on top of a private SystemVarCollection that is filled once
	/// in the constructor and never changed afterwards. Result variables are recomputed on every
	/// evaluation, because this class stores no calculated study results between calls.
	/// </summary>
	public class GageRRSystemVars : ISystemVarCollection
	{
		/// <summary>
		/// Root of the dotted naming scheme. Each constant below adds a segment, so Type1 becomes
		/// "Statistics.GageRR.Type1Study" and each public name extends one of these prefixes.
		/// </summary>
		private const String Region = "Statistics";
		private const String GageRR = Region + ".GageRR";
		/// <summary>
		/// Prefix for settings that apply to all three study types, such as the significance level
		/// and the attribute keys for operator and part.
		/// </summary>
		private const String General = GageRR + ".General";
		/// <summary>
		/// Type1, Type2 and Type3 are also the prefixes of the result variables, so a settings name
		/// and a result name for the same study share everything up to the last segments.
		/// </summary>
		private const String Type1 = GageRR + ".Type1Study";
		private const String Type2 = GageRR + ".Type2Study";
		private const String Type3 = GageRR + ".Type3Study";

		#region Configuration names

		/// <summary>
		/// Names of the settings variables, each answered by a case in GetGageRRConfigVariable.
		/// They are const because the switch statements in this class need constant string labels.
		/// For example, Config_General_Significance is
		/// "Statistics.GageRR.General.LevelOfSignificance".
		/// </summary>
		public const String Config_General_Significance = General + ".LevelOfSignificance";
		public const String Config_General_OperatorKey = General + ".OperatorKey";
		public const String Config_General_PartKey = General + ".PartKey";

		/// <summary>
		/// Each check comes as a group of three: an active flag, a capability limit and a partly
		/// capability limit. Config_Type1_BiasCheck_Active, for example, expands to
		/// "Statistics.GageRR.Type1Study.BIAS.CheckIsActive".
		/// </summary>
		public const String Config_Type1_BiasCheck_Active = Type1 + ".BIAS.CheckIsActive";
		public const String Config_Type1_BiasCheck_CapabilityLimit = Type1 + ".BIAS.CheckCondition";
		public const String Config_Type1_BiasCheck_PartlyCapabilityLimit = Type1 + ".BIAS.CheckConditionPartly";
		public const String Config_Type1_CgCheck_Active = Type1 + ".CG.CheckIsActive";
		public const String Config_Type1_CgCheck_CapabilityLimit = Type1 + ".CG.CheckCondition";
		public const String Config_Type1_CgCheck_PartlyCapabilityLimit = Type1 + ".CG.CheckConditionPartly";
		public const String Config_Type1_CgkCheck_Active = Type1 + ".CGK.CheckIsActive";
		public const String Config_Type1_CgkCheck_CapabilityLimit = Type1 + ".CGK.CheckCondition";
		public const String Config_Type1_CgkCheck_PartlyCapabilityLimit = Type1 + ".CGK.CheckConditionPartly";
		public const String Config_Type1_ResolutionCheck_Active = Type1 + ".RE.CheckIsActive";
		public const String Config_Type1_ResolutionCheck_CapabilityLimit = Type1 + ".RE.CheckCondition";
		public const String Config_Type1_ResolutionCheck_PartlyCapabilityLimit = Type1 + ".RE.CheckConditionPartly";
		/// <summary>
		/// Count checks use a lower and an upper limit (CheckMin and CheckMax) in place of the two
		/// capability limits.
		/// </summary>
		public const String Config_Type1_NumberMeasurementsCheck_Active = Type1 + ".NOM.CheckIsActive";
		public const String Config_Type1_NumberMeasurementsCheck_LowerLimit = Type1 + ".NOM.CheckMin";
		public const String Config_Type1_NumberMeasurementsCheck_UpperLimit = Type1 + ".NOM.CheckMax";
		/// <summary>
		/// Type 1 factors and the reference figure are single values, not check groups.
		/// </summary>
		public const String Config_Type1_CgDeviationFactor = Type1 + ".FactorDeviation";
		public const String Config_Type1_CgReferenceFigureFactor = Type1 + ".FactorReferenceFigure";
		public const String Config_Type1_ProcessVariationFactor = Type1 + ".FactorProcessVariation";
		public const String Config_Type1_ReferenceFigure = Type1 + ".ReferenceFigure";

		/// <summary>
		/// Type 2 settings repeat the check-group pattern for AV, EV and RR. The number checks
		/// cover appraisers, parts and trials.
		/// </summary>
		public const String Config_Type2_AVCheck_Active = Type2 + ".AV.CheckIsActive";
		public const String Config_Type2_AVCheck_CapabilityLimit = Type2 + ".AV.CheckCondition";
		public const String Config_Type2_AVCheck_PartlyCapabilityLimit = Type2 + ".AV.CheckConditionPartly";
		public const String Config_Type2_EVCheck_Active = Type2 + ".EV.CheckIsActive";
		public const String Config_Type2_EVCheck_CapabilityLimit = Type2 + ".EV.CheckCondition";
		public const String Config_Type2_EVCheck_PartlyCapabilityLimit = Type2 + ".EV.CheckConditionPartly";
		public const String Config_Type2_RRCheck_Active = Type2 + ".RR.CheckIsActive";
		public const String Config_Type2_RRCheck_CapabilityLimit = Type2 + ".RR.CheckCondition";
		public const String Config_Type2_RRCheck_PartlyCapabilityLimit = Type2 + ".RR.CheckConditionPartly";
		/// <summary>
		/// The NDC check has only an active flag and one limit, with no partly limit, in both Type
		/// 2 and Type 3.
		/// </summary>
		public const String Config_Type2_NDCCheck_Active = Type2 + ".NDC.CheckIsActive";
		public const String Config_Type2_NDCCheck_CapabilityLimit = Type2 + ".NDC.CheckCondition";
		public const String Config_Type2_NumberAppraisersCheck_Active = Type2 + ".NOA.CheckIsActive";
		public const String Config_Type2_NumberAppraisersCheck_LowerLimit = Type2 + ".NOA.CheckMin";
		public const String Config_Type2_NumberAppraisersCheck_UpperLimit = Type2 + ".NOA.CheckMax";
		public const String Config_Type2_NumberPartsCheck_Active = Type2 + ".NOP.CheckIsActive";
		public const String Config_Type2_NumberPartsCheck_LowerLimit = Type2 + ".NOP.CheckMin";
		public const String Config_Type2_NumberPartsCheck_UpperLimit = Type2 + ".NOP.CheckMax";
		public const String Config_Type2_NumberTrialsCheck_Active = Type2 + ".NOT.CheckIsActive";
		public const String Config_Type2_NumberTrialsCheck_LowerLimit = Type2 + ".NOT.CheckMin";
		public const String Config_Type2_NumberTrialsCheck_UpperLimit = Type2 + ".NOT.CheckMax";
		/// <summary>
		/// Type 2 evaluation also reads the calculation method at run time, to choose between the
		/// ANOVA and ARM calculator methods.
		/// </summary>
		public const String Config_Type2_CalculationMethod = Type2 + ".CalculationMethod";
		public const String Config_Type2_ProcessVariationFactor = Type2 + ".FactorProcessVariation";
		public const String Config_Type2_ReferenceFigure = Type2 + ".ReferenceFigure";

		/// <summary>
		/// Type 3 settings have no AV check and no appraiser-count check, which matches the smaller
		/// set of Type 3 result variables.
		/// </summary>
		public const String Config_Type3_EVCheck_Active = Type3 + ".EV.CheckIsActive";
		public const String Config_Type3_EVCheck_CapabilityLimit = Type3 + ".EV.CheckCondition";
		public const String Config_Type3_EVCheck_PartlyCapabilityLimit = Type3 + ".EV.CheckConditionPartly";
		public const String Config_Type3_RRCheck_Active = Type3 + ".RR.CheckIsActive";
		public const String Config_Type3_RRCheck_CapabilityLimit = Type3 + ".RR.CheckCondition";
		public const String Config_Type3_RRCheck_PartlyCapabilityLimit = Type3 + ".RR.CheckConditionPartly";
		public const String Config_Type3_NDCCheck_Active = Type3 + ".NDC.CheckIsActive";
		public const String Config_Type3_NDCCheck_CapabilityLimit = Type3 + ".NDC.CheckCondition";
		public const String Config_Type3_NumberPartsCheck_Active = Type3 + ".NOP.CheckIsActive";
		public const String Config_Type3_NumberPartsCheck_LowerLimit = Type3 + ".NOP.CheckMin";
		public const String Config_Type3_NumberPartsCheck_UpperLimit = Type3 + ".NOP.CheckMax";
		public const String Config_Type3_NumberTrialsCheck_Active = Type3 + ".NOT.CheckIsActive";
		public const String Config_Type3_NumberTrialsCheck_LowerLimit = Type3 + ".NOT.CheckMin";
		public const String Config_Type3_NumberTrialsCheck_UpperLimit = Type3 + ".NOT.CheckMax";
		public const String Config_Type3_CalculationMethod = Type3 + ".CalculationMethod";
		public const String Config_Type3_ProcessVariationFactor = Type3 + ".FactorProcessVariation";
		public const String Config_Type3_ReferenceFigure = Type3 + ".ReferenceFigure";

		#endregion Configuration names

		#region System variable names

		/// <summary>
		/// Older name that sits directly under "Statistics.GageRR" and not under Type1Study. It is
		/// published with IsLegacySystemVar set and returns the same RE value as Variable_Type1_RE.
		/// </summary>
		public const String Variable_Type1_RE_LEGACY = GageRR + ".RE";
		/// <summary>
		/// Names of the result variables. Each one must have a matching case in its study's
		/// evaluator switch, or evaluation returns null.
		/// </summary>
		public const String Variable_Type1_RE = Type1 + ".RE";
		public const String Variable_Type1_BIAS = Type1 + ".BIAS";
		public const String Variable_Type1_CG = Type1 + ".CG";
		public const String Variable_Type1_CGK = Type1 + ".CGK";
		/// <summary>
		/// The result text, detail text and check list are filled by PerformCheck or by the error
		/// handling in CalculateGageRRStudyResult, not only by the calculator.
		/// </summary>
		public const String Variable_Type1_StudyResultText = Type1 + ".ResultText";
		public const String Variable_Type1_StudyDetailText = Type1 + ".DetailText";
		public const String Variable_Type1_StudyResultCheckList = Type1 + ".ResultCheckList";
		public const String Variable_Type1_NumberOfMeasurements = Type1 + ".NumberOfMeasurements";

		/// <summary>
		/// Names ending in _P map to the Percent… properties of the result, for example EV_P to
		/// PercentEV. The unsuffixed names map to the plain values.
		/// </summary>
		public const String Variable_Type2_EV = Type2 + ".EV";
		public const String Variable_Type2_EV_P = Type2 + ".EV_P";
		public const String Variable_Type2_AV = Type2 + ".AV";
		public const String Variable_Type2_AV_P = Type2 + ".AV_P";
		public const String Variable_Type2_IA = Type2 + ".IA";
		public const String Variable_Type2_PV = Type2 + ".PV";
		public const String Variable_Type2_PV_P = Type2 + ".PV_P";
		public const String Variable_Type2_RR = Type2 + ".RR";
		public const String Variable_Type2_RR_P = Type2 + ".RR_P";
		public const String Variable_Type2_TV = Type2 + ".TV";
		public const String Variable_Type2_NDC = Type2 + ".NDC";
		public const String Variable_Type2_K1 = Type2 + ".K1";
		public const String Variable_Type2_K2 = Type2 + ".K2";
		public const String Variable_Type2_K3 = Type2 + ".K3";
		public const String Variable_Type2_NumberOfParts = Type2 + ".NumberOfParts";
		public const String Variable_Type2_NumberOfTrials = Type2 + ".NumberOfTrials";
		public const String Variable_Type2_NumberOfAppraisers = Type2 + ".NumberOfAppraisers";
		public const String Variable_Type2_NumberOfMeasurements = Type2 + ".NumberOfMeasurements";
		public const String Variable_Type2_StudyResultText = Type2 + ".ResultText";
		public const String Variable_Type2_StudyDetailText = Type2 + ".DetailText";
		public const String Variable_Type2_StudyResultCheckList = Type2 + ".ResultCheckList";

		/// <summary>
		/// Type 3 has no AV, IA, K2 or appraiser-count variables. Its evaluator switch has no cases
		/// for them either.
		/// </summary>
		public const String Variable_Type3_EV = Type3 + ".EV";
		public const String Variable_Type3_EV_P = Type3 + ".EV_P";
		public const String Variable_Type3_PV = Type3 + ".PV";
		public const String Variable_Type3_PV_P = Type3 + ".PV_P";
		public const String Variable_Type3_RR = Type3 + ".RR";
		public const String Variable_Type3_RR_P = Type3 + ".RR_P";
		public const String Variable_Type3_TV = Type3 + ".TV";
		public const String Variable_Type3_NDC = Type3 + ".NDC";
		public const String Variable_Type3_K1 = Type3 + ".K1";
		public const String Variable_Type3_K3 = Type3 + ".K3";
		public const String Variable_Type3_NumberOfParts = Type3 + ".NumberOfParts";
		public const String Variable_Type3_NumberOfTrials = Type3 + ".NumberOfTrials";
		public const String Variable_Type3_NumberOfMeasurements = Type3 + ".NumberOfMeasurements";
		public const String Variable_Type3_StudyResultText = Type3 + ".ResultText";
		public const String Variable_Type3_StudyDetailText = Type3 + ".DetailText";
		public const String Variable_Type3_StudyResultCheckList = Type3 + ".ResultCheckList";

		#endregion System variable names

		#region Private fields

		/// <summary>
		/// Built once by CreateVariables and used by every ISystemVarCollection member below.
		/// </summary>
		private readonly SystemVarCollection _Variables;
		/// <summary>
		/// Resolved on first access to Value. Both settings and result evaluations go through it,
		/// so the first evaluation of either kind creates the configuration.
		/// </summary>
		private readonly Lazy<GageStudyConfiguration> _Configuration;
		/// <summary>
		/// Used only to find the entities bound to the calling element in
		/// CalculateGageRRStudyResult.
		/// </summary>
		private readonly IDataBindingService _DataBindingService;
		/// <summary>
		/// One calculator per study type. They are created in the constructor and reused by every
		/// evaluation.
		/// </summary>
		private readonly Type1GageStudyCalculator _Type1Calculator;
		private readonly Type2GageStudyCalculator _Type2Calculator;
		private readonly Type3GageStudyCalculator _Type3Calculator;

		#endregion Private fields

		#region Public constructor

		/// <summary>
		/// Only configuration and dataBindingService are null-checked here. The inspection plan,
		/// measurement and settings services are passed straight to the calculators without a check
		/// in this class.
		/// </summary>
		public GageRRSystemVars(Lazy<GageStudyConfiguration> configuration, IInspectionPlanLookupService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ISettingsService settingsService)
		{
			// These checks run before any field is set, so a null argument throws before the
			// calculators or the variable collection are built.
			if (configuration == null) throw new ArgumentNullException("configuration");
			if (dataBindingService == null) throw new ArgumentNullException("dataBindingService");

			_Configuration = configuration;
			_DataBindingService = dataBindingService;
			// The Type 1 calculator takes the measurement and settings services. The Type 2 and
			// Type 3 calculators take the inspection plan and measurement services.
			_Type1Calculator = new Type1GageStudyCalculator(measurementService, settingsService);
			_Type2Calculator = new Type2GageStudyCalculator(inspectionPlanService, measurementService);
			_Type3Calculator = new Type3GageStudyCalculator(inspectionPlanService, measurementService);

			// Called last. The variable entries created here hold delegates to this instance's
			// evaluator methods, which later read _Configuration and the calculators.
			_Variables = CreateVariables();
		}

		#endregion Public constructor

		#region Private variable calcuation functions

		/// <summary>
		/// Shared wrapper for all three study types. It starts from a default result, computes a
		/// real one only when exactly one entity is bound, applies the configured checks, and turns
		/// any exception into result and detail texts. Because of this, callers always get a result
		/// object rather than an exception from the calculator, the entity lookup or PerformCheck.
		/// </summary>
		private T CalculateGageRRStudyResult<T>(Element consumer, Int32[] characteristicIndices, Func<IDataBindingSource, IInspectionPlanEntity, GageStudyConfiguration, T> calculateGageRRStudyResult) where T : IGageStudyResult
		{
			// T is constrained only to IGageStudyResult. Activator.CreateInstance<T> needs a
			// public parameterless constructor at run time. This instance is what gets returned
			// when the early exit is taken, when the entity count is wrong, or when the calculator
			// throws.
			var result = Activator.CreateInstance<T>();

			// With no element, or an element without a page, the default result is returned as is.
			// No entities are looked up, PerformCheck is not called, and no detail text is set.
			if (consumer?.Page == null)
				return result;

			try
			{
				// Reading the lazy value inside the try means a failure while creating the
				// configuration ends in the catch block with its message as the detail text.
				var configuration = _Configuration.Value;
				// The characteristic indices come from the evaluator: an empty array when no index
				// was given, or a single element such as { 2 } for an index of 2.
				var entites = MeasurementDataHelper.GetConsumerEntities(_DataBindingService, consumer, characteristicIndices);

				// IsSingle decides between the two branches. Exactly one entity runs the
				// calculator. Zero or several entities leave the default result in place and only
				// set the insufficient-binding message.
				if (entites.IsSingle())
					result = calculateGageRRStudyResult(consumer, entites.Single(), configuration);
				else
					result.StudyDetailText = ResourceHelper.Get<GageRRSystemVars>("Error_InsufficientDataBinding");

				// Runs in both branches, so checks are also applied to the default result that
				// carries the insufficient-binding message.
				result.PerformCheck(configuration);
			}
			catch (Exception ex)
			{
				// If the calculator threw, result is still the default instance from
				// CreateInstance, so only these two texts are meaningful. If PerformCheck threw,
				// the calculated values remain and just the texts are overwritten.
				result.StudyResultText = ResourceHelper.Get<GageRRSystemVars>("StudyResultNotAcceptable");
				result.StudyDetailText = ex.Message;
			}

			return result;
		}

		#endregion Private variable calcuation functions

		#region Private functions to create system variables

		/// <summary>
		/// Builds the complete variable list in a fixed order. For each study there is a
		/// subcategory, then its result variables, then its settings. All share the Statistics
		/// category and get their display text from a resource looked up by the variable name.
		/// </summary>
		private SystemVarCollection CreateVariables()
		{
			// Every variable gets this top-level category. Grouping within it comes from the
			// subcategories created below.
			var category = ReportingSystemVarCategories.Statistics;

			var variables = new SystemVarCollection();

			#region General

			// General and Type 1 subcategories use SystemVarOrdering.Functions, while Type 2 and
			// Type 3 use SystemVarOrdering.Variables.
			var subCategory = new SystemVarCategory("GageRRStatisticsGeneral", ResourceHelper.Get<GageRRSystemVars>("GageRRStatisticsGeneralCategory"), SystemVarOrdering.Functions);
			// Settings variables are added once, with no index parameter, and read only the
			// configuration.
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_General_Significance);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_General_OperatorKey);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_General_PartKey);

			#endregion General

			#region Type 1 variable

			// The subCategory local is reassigned for each study. Every call after this one,
			// including the Type 1 settings, goes into the Type 1 group.
			subCategory = new SystemVarCategory("GageRRStatisticsType1", ResourceHelper.Get<GageRRSystemVars>("GageRRStatisticsType1Category"), SystemVarOrdering.Functions);
			// Each call adds two entries with the same name: one without parameters and one that
			// takes an optional characteristic index.
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_BIAS);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_RE);
			// The legacy RE name is registered in the same subcategory, and its isLegacy flag is
			// copied onto both of its entries.
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_RE_LEGACY, isLegacy: true);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_CG);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_CGK);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_StudyResultText);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_StudyDetailText);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_StudyResultCheckList);
			PublishType1StudySystemVariable(variables, category, subCategory, Variable_Type1_NumberOfMeasurements);

			// Parameter configuration
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_BiasCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_BiasCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_BiasCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgkCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgkCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgkCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_ResolutionCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_ResolutionCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_ResolutionCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_NumberMeasurementsCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_NumberMeasurementsCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_NumberMeasurementsCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgDeviationFactor);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_CgReferenceFigureFactor);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_ProcessVariationFactor);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type1_ReferenceFigure);

			#endregion Type 1 variable

			#region Type 2 variable

			// Type 2 results and settings go into their own subcategory. Adding a name here also
			// needs a case in CalculateGageRRType2StudyValue.
			subCategory = new SystemVarCategory("GageRRStatisticsType2", ResourceHelper.Get<GageRRSystemVars>("GageRRStatisticsType2Category"), SystemVarOrdering.Variables);
			// These names are evaluated by CalculateGageRRType2StudyValue, which chooses the ANOVA
			// or ARM calculation from the current configuration on every call.
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_EV);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_EV_P);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_AV);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_AV_P);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_IA);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_PV);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_PV_P);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_RR);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_RR_P);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_TV);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_NDC);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_StudyResultText);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_StudyDetailText);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_StudyResultCheckList);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_NumberOfMeasurements);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_K1);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_K2);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_K3);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_NumberOfParts);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_NumberOfTrials);
			PublishType2StudySystemVariable(variables, category, subCategory, Variable_Type2_NumberOfAppraisers);

			// Parameter configuration
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_AVCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_AVCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_AVCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_EVCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_EVCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_EVCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_RRCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_RRCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_RRCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NDCCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NDCCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberAppraisersCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberAppraisersCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberAppraisersCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberPartsCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberPartsCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberPartsCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberTrialsCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberTrialsCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_NumberTrialsCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_CalculationMethod);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_ProcessVariationFactor);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type2_ReferenceFigure);

			#endregion Type 2 variable

			#region Type 3 variable

			// Type 3 group. Its list leaves out the AV, IA, K2 and appraiser entries that Type 2
			// has.
			subCategory = new SystemVarCategory("GageRRStatisticsType3", ResourceHelper.Get<GageRRSystemVars>("GageRRStatisticsType3Category"), SystemVarOrdering.Variables);
			// These names are evaluated by CalculateGageRRType3StudyValue, which chooses between
			// ANOVA and ARM in the same way as Type 2.
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_EV);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_EV_P);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_PV);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_PV_P);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_RR);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_RR_P);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_TV);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_NDC);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_StudyResultText);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_StudyDetailText);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_StudyResultCheckList);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_NumberOfMeasurements);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_K1);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_K3);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_NumberOfParts);
			PublishType3StudySystemVariable(variables, category, subCategory, Variable_Type3_NumberOfTrials);

			// Parameter configuration
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_EVCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_EVCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_EVCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_RRCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_RRCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_RRCheck_PartlyCapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NDCCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NDCCheck_CapabilityLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberPartsCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberPartsCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberPartsCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberTrialsCheck_Active);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberTrialsCheck_LowerLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_NumberTrialsCheck_UpperLimit);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_CalculationMethod);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_ProcessVariationFactor);
			PublishConfigurationSystemVariable(variables, category, subCategory, Config_Type3_ReferenceFigure);

			#endregion Type 3 variable

			// The finished collection is stored in _Variables by the constructor and never changed
			// afterwards.
			return variables;
		}

		/// <summary>
		/// Adds the two Type 1 entries for one name, both routed to the Type 1 evaluator overloads.
		/// isLegacy defaults to false and is set only for the old RE name.
		/// </summary>
		private void PublishType1StudySystemVariable(
			SystemVarCollection variables,
			SystemVarCategory category,
			SystemVarCategory subCategory,
			String name,
			Boolean isLegacy = false)
		{
			// Entry without parameters. It is built with the two-argument evaluator, which
			// forwards to the index overload with a null index.
			variables.Add(ParameterSystemVarBuilder
				.Build(new DataProviderSystemVar(name,
				                                 category,
				                                 ResourceHelper.Get<GageRRSystemVars>(name),
				                                 SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory,
					               IsLegacySystemVar = isLegacy
				               }, CalculateGageRRType1StudyValue));

			// Entry with a parameter. The Build<Object, int?> form binds the overload that takes a
			// nullable index and describes that parameter with the "CharacteristicIndexDesc"
			// resource text.
			variables.Add(ParameterSystemVarBuilder
				.Build<Object, int?>(new DataProviderSystemVar(name, category, ResourceHelper.Get<GageRRSystemVars>(name), SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory,
					               IsLegacySystemVar = isLegacy
				               }, CalculateGageRRType1StudyValue, ResourceHelper.Get<GageRRSystemVars>("CharacteristicIndexDesc")));
		}

		/// <summary>
		/// Same two-entry pattern as Type 1, without a legacy flag, and routed to the Type 2
		/// evaluator overloads.
		/// </summary>
		private void PublishType2StudySystemVariable(
			SystemVarCollection variables,
			SystemVarCategory category,
			SystemVarCategory subCategory,
			String name)
		{
			// Entry without parameters for a Type 2 name. It evaluates with a null characteristic
			// index.
			variables.Add(ParameterSystemVarBuilder
				.Build(new DataProviderSystemVar(name,
				                                 category,
				                                 ResourceHelper.Get<GageRRSystemVars>(name),
				                                 SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory
				               }, CalculateGageRRType2StudyValue));

			// Entry with the optional index parameter for the same Type 2 name.
			variables.Add(ParameterSystemVarBuilder
				.Build<Object, int?>(new DataProviderSystemVar(name, category, ResourceHelper.Get<GageRRSystemVars>(name), SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory
				               }, CalculateGageRRType2StudyValue, ResourceHelper.Get<GageRRSystemVars>("CharacteristicIndexDesc")));
		}

		/// <summary>
		/// Same two-entry pattern, routed to the Type 3 evaluator overloads.
		/// </summary>
		private void PublishType3StudySystemVariable(
			SystemVarCollection variables,
			SystemVarCategory category,
			SystemVarCategory subCategory,
			String name)
		{
			// Entry without parameters for a Type 3 name. It evaluates with a null characteristic
			// index.
			variables.Add(ParameterSystemVarBuilder
				.Build(new DataProviderSystemVar(name,
				                                 category,
				                                 ResourceHelper.Get<GageRRSystemVars>(name),
				                                 SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory
				               }, CalculateGageRRType3StudyValue));

			// Entry with the optional index parameter for the same Type 3 name.
			variables.Add(ParameterSystemVarBuilder
				.Build<Object, int?>(new DataProviderSystemVar(name, category, ResourceHelper.Get<GageRRSystemVars>(name), SystemVarMeasurementDataType.MeasurementValues)
				               {
					               SubCategory = subCategory
				               }, CalculateGageRRType3StudyValue, ResourceHelper.Get<GageRRSystemVars>("CharacteristicIndexDesc")));
		}

		/// <summary>
		/// Evaluator for the entry without parameters. It passes a null index, so the entity lookup
		/// receives an empty index array.
		/// </summary>
		private Object CalculateGageRRType1StudyValue(SystemVar systemVar, CallingContext context)
		{
			return CalculateGageRRType1StudyValue(systemVar, context, default(Int32?));
		}

		/// <summary>
		/// Runs the full Type 1 study for the calling element and returns one property of the
		/// result, chosen by the variable's name. Each call repeats the whole calculation, even
		/// when several Type 1 variables are evaluated for the same element.
		/// </summary>
		private Object CalculateGageRRType1StudyValue(
			       SystemVar systemVar, 
			       CallingContext context,
			[I18NDescription("CharacteristicIndex", typeof(GageRRSystemVars))]
			       Int32? characteristicIndex)
		{
			// The element found in the calling context may be null. CalculateGageRRStudyResult
			// then returns a default result and skips all calculation.
			var dataSource = context.ExtractElement();
			// A given index becomes a one-element array, for example 3 becomes { 3 }. Null becomes
			// an empty array, never an array holding null.
			var indices = characteristicIndex != null
				? new Int32[] { characteristicIndex.Value }
				: new Int32[0];

			// Type 1 has a single calculation method, so no configuration lookup is needed before
			// this call.
			var result = CalculateGageRRStudyResult(dataSource, indices, _Type1Calculator.Calculate);

			// The switch works on the name only, because both entries of a name share this method
			// and the result object.
			switch (systemVar.Name)
			{
				case Variable_Type1_BIAS:
					return result.Bias;

				// The current and legacy RE names share one case and return the same RE property.
				case Variable_Type1_RE:
				case Variable_Type1_RE_LEGACY:
					return result.RE;

				case Variable_Type1_CG:
					return result.CG;

				case Variable_Type1_CGK:
					return result.CGK;

				case Variable_Type1_StudyResultText:
					return result.StudyResultText;

				case Variable_Type1_StudyDetailText:
					return result.StudyDetailText;

				case Variable_Type1_StudyResultCheckList:
					return result.StudyResultCheckList;

				case Variable_Type1_NumberOfMeasurements:
					return result.NumberOfMeasurements;
			}

			// Reached only for a name with no case above, for example a name added to
			// CreateVariables without a matching case.
			return null;
		}

		/// <summary>
		/// Evaluator for Type 2 entries without parameters. It passes a null characteristic index.
		/// </summary>
		private Object CalculateGageRRType2StudyValue(SystemVar systemVar, CallingContext context)
		{
			return CalculateGageRRType2StudyValue(systemVar, context, default(Int32?));
		}

		/// <summary>
		/// Runs the Type 2 study for the calling element and returns one property chosen by name.
		/// The result also carries counts and the K factors, not only the variation values.
		/// </summary>
		private Object CalculateGageRRType2StudyValue(
			       SystemVar systemVar, 
			       CallingContext context,
			[I18NDescription("CharacteristicIndex", typeof(GageRRSystemVars))]
			       Int32? characteristicIndex)
		{
			// As in Type 1, a null element leads to a default result rather than an exception.
			var dataSource = context.ExtractElement();
			var indices = characteristicIndex != null
				? new Int32[] { characteristicIndex.Value }
				: new Int32[0];

			// This configuration read happens outside the try in CalculateGageRRStudyResult, so a
			// failure while resolving it reaches the caller. Any method other than ANOVA takes the
			// ARM path.
			var result = _Configuration.Value.Type2StudyConfiguration.CalculationMethod == CalculationMethod.ANOVA
				? CalculateGageRRStudyResult(dataSource, indices, _Type2Calculator.Calculate_ANOVA)
				: CalculateGageRRStudyResult(dataSource, indices, _Type2Calculator.Calculate_ARM);

			// Maps each Type 2 name to its result property. The _P names return the Percent…
			// counterparts.
			switch (systemVar.Name)
			{
				case Variable_Type2_EV:
					return result.EV;

				// Percent values come from separate result properties, and this method does not
				// derive them from EV, AV, PV or RR.
				case Variable_Type2_EV_P:
					return result.PercentEV;

				case Variable_Type2_AV:
					return result.AV;

				case Variable_Type2_AV_P:
					return result.PercentAV;

				case Variable_Type2_IA:
					return result.IA;

				case Variable_Type2_PV:
					return result.PV;

				case Variable_Type2_PV_P:
					return result.PercentPV;

				case Variable_Type2_RR:
					return result.RR;

				case Variable_Type2_RR_P:
					return result.PercentRR;

				case Variable_Type2_TV:
					return result.TV;

				case Variable_Type2_NDC:
					return result.NDC;

				case Variable_Type2_StudyResultText:
					return result.StudyResultText;

				case Variable_Type2_StudyDetailText:
					return result.StudyDetailText;

				case Variable_Type2_StudyResultCheckList:
					return result.StudyResultCheckList;

				case Variable_Type2_NumberOfMeasurements:
					return result.NumberOfMeasurements;

				case Variable_Type2_K1:
					return result.K1;

				case Variable_Type2_K2:
					return result.K2;

				case Variable_Type2_K3:
					return result.K3;

				case Variable_Type2_NumberOfParts:
					return result.NumberOfParts;

				case Variable_Type2_NumberOfTrials:
					return result.NumberOfTrials;

				case Variable_Type2_NumberOfAppraisers:
					return result.NumberOfAppraisers;
			}

			// Null for names with no case here, the same as in the Type 1 evaluator.
			return null;
		}

		/// <summary>
		/// Evaluator for Type 3 entries without parameters. It passes a null characteristic index.
		/// </summary>
		private Object CalculateGageRRType3StudyValue(SystemVar systemVar, CallingContext context)
		{
			return CalculateGageRRType3StudyValue(systemVar, context, default(Int32?));
		}

		/// <summary>
		/// Runs the Type 3 study and returns one property chosen by name. It has the same structure
		/// as the Type 2 evaluator but fewer cases.
		/// </summary>
		private Object CalculateGageRRType3StudyValue(
			       SystemVar systemVar,
			       CallingContext context,
			[I18NDescription("CharacteristicIndex", typeof(GageRRSystemVars))]
			       Int32? characteristicIndex)
		{
			// A null element leads to the default result inside the shared wrapper.
			var dataSource = context.ExtractElement();
			var indices = characteristicIndex != null
				? new Int32[] { characteristicIndex.Value }
				: new Int32[0];

			// Chooses ANOVA only on an exact match. Every other configured method takes the ARM
			// calculation, and this read also happens outside the wrapper's try.
			var result = _Configuration.Value.Type3StudyConfiguration.CalculationMethod == CalculationMethod.ANOVA
				? CalculateGageRRStudyResult(dataSource, indices, _Type3Calculator.Calculate_ANOVA)
				: CalculateGageRRStudyResult(dataSource, indices, _Type3Calculator.Calculate_ARM);

			// Cases cover only the Type 3 names published in CreateVariables. A Type 2-only name
			// such as AV would fall through to null.
			switch (systemVar.Name)
			{
				case Variable_Type3_EV:
					return result.EV;

				case Variable_Type3_EV_P:
					return result.PercentEV;

				case Variable_Type3_PV:
					return result.PV;

				case Variable_Type3_PV_P:
					return result.PercentPV;

				case Variable_Type3_RR:
					return result.RR;

				case Variable_Type3_RR_P:
					return result.PercentRR;

				case Variable_Type3_TV:
					return result.TV;

				case Variable_Type3_NDC:
					return result.NDC;

				case Variable_Type3_StudyResultText:
					return result.StudyResultText;

				case Variable_Type3_StudyDetailText:
					return result.StudyDetailText;

				case Variable_Type3_StudyResultCheckList:
					return result.StudyResultCheckList;

				case Variable_Type3_NumberOfMeasurements:
					return result.NumberOfMeasurements;

				case Variable_Type3_K1:
					return result.K1;

				case Variable_Type3_K3:
					return result.K3;

				case Variable_Type3_NumberOfParts:
					return result.NumberOfParts;

				case Variable_Type3_NumberOfTrials:
					return result.NumberOfTrials;
			}

			// Null for names with no case here.
			return null;
		}

		/// <summary>
		/// Settings variables get one entry each, with no index parameter and
		/// SystemVarMeasurementDataType.None, in contrast to the MeasurementValues type of the
		/// study results.
		/// </summary>
		private void PublishConfigurationSystemVariable(
			SystemVarCollection variables,
			SystemVarCategory category,
			SystemVarCategory subCategory,
			String name)
		{
			// Every settings entry shares GetGageRRConfigVariable, which separates them by name.
			variables.Add(ParameterSystemVarBuilder
				.Build(new DataProviderSystemVar(name,
				                                 category,
				                                 ResourceHelper.Get<GageRRSystemVars>(name),
				                                 SystemVarMeasurementDataType.None)
				               {
					               SubCategory = subCategory
				               }, GetGageRRConfigVariable));
		}

		/// <summary>
		/// Returns the configured value for a settings name. The calling context is not used, so
		/// the result is the same for every element.
		/// </summary>
		private Object GetGageRRConfigVariable(SystemVar systemVar, CallingContext context)
		{
			// The first settings or study evaluation creates the configuration through the Lazy.
			// Later calls reuse that same instance.
			var configuration = _Configuration.Value;

			switch (systemVar.Name)
			{
				// General settings are read from the top level of the configuration, not from a
				// per-study section.
				case Config_General_Significance:
					return configuration.SignificanceLevel;

				case Config_General_OperatorKey:
					return configuration.OperatorIdentifierMeasurementAttributeKey;

				case Config_General_PartKey:
					return configuration.PartIdentifierMeasurementAttributeKey;

				// Type 1 check settings come from the Type1StudyConfiguration check objects:
				// Active, CapabilityLimit and PartlyCapabilityLimit, or LowerLimit and UpperLimit
				// for counts.
				case Config_Type1_BiasCheck_Active:
					return configuration.Type1StudyConfiguration.BiasCheck.Active;

				case Config_Type1_BiasCheck_CapabilityLimit:
					return configuration.Type1StudyConfiguration.BiasCheck.CapabilityLimit;

				case Config_Type1_BiasCheck_PartlyCapabilityLimit:
					return configuration.Type1StudyConfiguration.BiasCheck.PartlyCapabilityLimit;

				case Config_Type1_CgCheck_Active:
					return configuration.Type1StudyConfiguration.CgCheck.Active;

				case Config_Type1_CgCheck_CapabilityLimit:
					return configuration.Type1StudyConfiguration.CgCheck.CapabilityLimit;

				case Config_Type1_CgCheck_PartlyCapabilityLimit:
					return configuration.Type1StudyConfiguration.CgCheck.PartlyCapabilityLimit;

				case Config_Type1_CgkCheck_Active:
					return configuration.Type1StudyConfiguration.CgkCheck.Active;

				case Config_Type1_CgkCheck_CapabilityLimit:
					return configuration.Type1StudyConfiguration.CgkCheck.CapabilityLimit;

				case Config_Type1_CgkCheck_PartlyCapabilityLimit:
					return configuration.Type1StudyConfiguration.CgkCheck.PartlyCapabilityLimit;

				case Config_Type1_ResolutionCheck_Active:
					return configuration.Type1StudyConfiguration.ResolutionCheck.Active;

				case Config_Type1_ResolutionCheck_CapabilityLimit:
					return configuration.Type1StudyConfiguration.ResolutionCheck.CapabilityLimit;

				case Config_Type1_ResolutionCheck_PartlyCapabilityLimit:
					return configuration.Type1StudyConfiguration.ResolutionCheck.PartlyCapabilityLimit;

				case Config_Type1_NumberMeasurementsCheck_Active:
					return configuration.Type1StudyConfiguration.NumberMeasurementsCheck.Active;

				case Config_Type1_NumberMeasurementsCheck_LowerLimit:
					return configuration.Type1StudyConfiguration.NumberMeasurementsCheck.LowerLimit;

				case Config_Type1_NumberMeasurementsCheck_UpperLimit:
					return configuration.Type1StudyConfiguration.NumberMeasurementsCheck.UpperLimit;

				case Config_Type1_CgDeviationFactor:
					return configuration.Type1StudyConfiguration.CgDeviationFactor;

				case Config_Type1_CgReferenceFigureFactor:
					return configuration.Type1StudyConfiguration.CgReferenceFigureFactor;

				case Config_Type1_ProcessVariationFactor:
					return configuration.Type1StudyConfiguration.ProcessVariationFactor;

				case Config_Type1_ReferenceFigure:
					return configuration.Type1StudyConfiguration.ReferenceFigure;

				// Type 2 settings are read from Type2StudyConfiguration. Its CalculationMethod is
				// the same value the Type 2 evaluator tests for ANOVA.
				case Config_Type2_AVCheck_Active:
					return configuration.Type2StudyConfiguration.AVCheck.Active;

				case Config_Type2_AVCheck_CapabilityLimit:
					return configuration.Type2StudyConfiguration.AVCheck.CapabilityLimit;

				case Config_Type2_AVCheck_PartlyCapabilityLimit:
					return configuration.Type2StudyConfiguration.AVCheck.PartlyCapabilityLimit;

				case Config_Type2_EVCheck_Active:
					return configuration.Type2StudyConfiguration.EVCheck.Active;

				case Config_Type2_EVCheck_CapabilityLimit:
					return configuration.Type2StudyConfiguration.EVCheck.CapabilityLimit;

				case Config_Type2_EVCheck_PartlyCapabilityLimit:
					return configuration.Type2StudyConfiguration.EVCheck.PartlyCapabilityLimit;

				case Config_Type2_RRCheck_Active:
					return configuration.Type2StudyConfiguration.RRCheck.Active;

				case Config_Type2_RRCheck_CapabilityLimit:
					return configuration.Type2StudyConfiguration.RRCheck.CapabilityLimit;

				case Config_Type2_RRCheck_PartlyCapabilityLimit:
					return configuration.Type2StudyConfiguration.RRCheck.PartlyCapabilityLimit;

				case Config_Type2_NDCCheck_Active:
					return configuration.Type2StudyConfiguration.NDCCheck.Active;

				case Config_Type2_NDCCheck_CapabilityLimit:
					return configuration.Type2StudyConfiguration.NDCCheck.CapabilityLimit;

				case Config_Type2_NumberAppraisersCheck_Active:
					return configuration.Type2StudyConfiguration.NumberAppraisersCheck.Active;

				case Config_Type2_NumberAppraisersCheck_LowerLimit:
					return configuration.Type2StudyConfiguration.NumberAppraisersCheck.LowerLimit;

				case Config_Type2_NumberAppraisersCheck_UpperLimit:
					return configuration.Type2StudyConfiguration.NumberAppraisersCheck.UpperLimit;

				case Config_Type2_NumberPartsCheck_Active:
					return configuration.Type2StudyConfiguration.NumberPartsCheck.Active;

				case Config_Type2_NumberPartsCheck_LowerLimit:
					return configuration.Type2StudyConfiguration.NumberPartsCheck.LowerLimit;

				case Config_Type2_NumberPartsCheck_UpperLimit:
					return configuration.Type2StudyConfiguration.NumberPartsCheck.UpperLimit;

				case Config_Type2_NumberTrialsCheck_Active:
					return configuration.Type2StudyConfiguration.NumberTrialsCheck.Active;

				case Config_Type2_NumberTrialsCheck_LowerLimit:
					return configuration.Type2StudyConfiguration.NumberTrialsCheck.LowerLimit;

				case Config_Type2_NumberTrialsCheck_UpperLimit:
					return configuration.Type2StudyConfiguration.NumberTrialsCheck.UpperLimit;

				case Config_Type2_CalculationMethod:
					return configuration.Type2StudyConfiguration.CalculationMethod;

				case Config_Type2_ProcessVariationFactor:
					return configuration.Type2StudyConfiguration.ProcessVariationFactor;

				case Config_Type2_ReferenceFigure:
					return configuration.Type2StudyConfiguration.ReferenceFigure;

				// Type 3 settings are read from Type3StudyConfiguration, which has no AV or
				// appraiser checks to expose.
				case Config_Type3_EVCheck_Active:
					return configuration.Type3StudyConfiguration.EVCheck.Active;

				case Config_Type3_EVCheck_CapabilityLimit:
					return configuration.Type3StudyConfiguration.EVCheck.CapabilityLimit;

				case Config_Type3_EVCheck_PartlyCapabilityLimit:
					return configuration.Type3StudyConfiguration.EVCheck.PartlyCapabilityLimit;

				case Config_Type3_RRCheck_Active:
					return configuration.Type3StudyConfiguration.RRCheck.Active;

				case Config_Type3_RRCheck_CapabilityLimit:
					return configuration.Type3StudyConfiguration.RRCheck.CapabilityLimit;

				case Config_Type3_RRCheck_PartlyCapabilityLimit:
					return configuration.Type3StudyConfiguration.RRCheck.PartlyCapabilityLimit;

				case Config_Type3_NDCCheck_Active:
					return configuration.Type3StudyConfiguration.NDCCheck.Active;

				case Config_Type3_NDCCheck_CapabilityLimit:
					return configuration.Type3StudyConfiguration.NDCCheck.CapabilityLimit;

				case Config_Type3_NumberPartsCheck_Active:
					return configuration.Type3StudyConfiguration.NumberPartsCheck.Active;

				case Config_Type3_NumberPartsCheck_LowerLimit:
					return configuration.Type3StudyConfiguration.NumberPartsCheck.LowerLimit;

				case Config_Type3_NumberPartsCheck_UpperLimit:
					return configuration.Type3StudyConfiguration.NumberPartsCheck.UpperLimit;

				case Config_Type3_NumberTrialsCheck_Active:
					return configuration.Type3StudyConfiguration.NumberTrialsCheck.Active;

				case Config_Type3_NumberTrialsCheck_LowerLimit:
					return configuration.Type3StudyConfiguration.NumberTrialsCheck.LowerLimit;

				case Config_Type3_NumberTrialsCheck_UpperLimit:
					return configuration.Type3StudyConfiguration.NumberTrialsCheck.UpperLimit;

				case Config_Type3_CalculationMethod:
					return configuration.Type3StudyConfiguration.CalculationMethod;

				case Config_Type3_ProcessVariationFactor:
					return configuration.Type3StudyConfiguration.ProcessVariationFactor;

				case Config_Type3_ReferenceFigure:
					return configuration.Type3StudyConfiguration.ReferenceFigure;
			}

			// Null for any name without a case, including study result names if one were routed
			// here.
			return null;
		}

		#endregion Private functions to create system variables

		#region ISystemVarCollection members

		/// <summary>
		/// Enumerates every entry in _Variables, including both forms of each study name and the
		/// legacy RE entries.
		/// </summary>
		public IEnumerator<SystemVar> GetEnumerator()
		{
			return _Variables.GetEnumerator();
		}

		/// <summary>
		/// Non-generic form, required by IEnumerable and forwarded to the same collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)_Variables).GetEnumerator();
		}

		/// <summary>
		/// Forwarded to the inner collection. Which entries count as defaults is decided there, not
		/// in this class.
		/// </summary>
		public IEnumerable<SystemVar> DefaultVariables
		{
			get { return _Variables.DefaultVariables; }
		}

		/// <summary>
		/// Returns every entry with the given name. For a study name that means both the form
		/// without parameters and the form with an index.
		/// </summary>
		public IList<SystemVar> GetVariables(String name)
		{
			return _Variables.GetVariables(name);
		}

		/// <summary>
		/// Forwarded lookup by name alone, for callers that do not care how many parameters the
		/// entry takes.
		/// </summary>
		public SystemVar GetAnyVariable(String name)
		{
			return _Variables.GetAnyVariable(name);
		}

		/// <summary>
		/// The two registrations of a study name differ only in the optional index parameter, which
		/// paramCount can tell apart. Settings names have only the form without parameters.
		/// </summary>
		public SystemVar GetVariable(String name, Int32 paramCount)
		{
			return _Variables.GetVariable(name, paramCount);
		}

		#endregion ISystemVarCollection members
	}
}
