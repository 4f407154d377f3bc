/*
 * Exposes Nelson rule results to system expressions in two forms: a list of rule descriptions and
 * a list of rule numbers. Both overload pairs go through one private method. That method turns the
 * optional indices into a set of rule types, falls back to every defined rule type when none are
 * given, and passes the set, the context's element and the injected services to a shared
 * calculation helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;

namespace Zenlelio.WELVIREL.Globals.Statistics
{
	[TextsFromResource]
	[ReportingSubCategory(EnumReportingSystemVarSubCategory.Misc)]
	[ReportingCategory(EnumReportingSystemVarCategory.Statistics)]
	[ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
	public class NelsonRulesSystemVars
	{
		readonly IDataBindingService _DataBindingService;
		readonly IMeasurementService _MeasurementService;
		readonly ISettingsService _SettingsService;

		/// <summary>
		/// All three services are required, so a null argument fails here with
		/// ArgumentNullException rather than later during evaluation.
		/// </summary>
		public NelsonRulesSystemVars(
			[NotNull] IDataBindingService dataBindingService,
			[NotNull] IMeasurementService measurementService,
			[NotNull] ISettingsService settingsService)
		{
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			_SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
		}

		/// <summary>
		/// Passing null indices means no rule is picked explicitly, so every rule type is
		/// evaluated.
		/// </summary>
		[DefaultOverload]
		public IList<string> NelsonRuleNames(CallingContext context)
		{
			return NelsonRuleNames(context, null);
		}

		public IList<string> NelsonRuleNames(CallingContext context, IEnumerable? indices)
		{
			// Each rule type returned by the helper is mapped to its description text, keeping the
			// helper's order.
			return GetNelsonRules(context, indices)
				.Select(NelsonRule.GetDescription)
				.ToList();
		}

		[DefaultOverload]
		public IList<int> NelsonRules(CallingContext context)
		{
			return NelsonRules(context, null);
		}

		public IList<int> NelsonRules(CallingContext context, IEnumerable? indices)
		{
			// Casting yields the enum's numeric value, the same numbering that the indices
			// argument uses.
			return GetNelsonRules(context, indices)
				.Select(rule => (int)rule)
				.ToList();
		}

		IEnumerable<NelsonRuleType> GetNelsonRules(CallingContext context, IEnumerable? indices)
		{
			// The element is taken from the calling context and handed to the calculation at the
			// end.
			var element = context.ExtractElement();

			// A set, so duplicate indices such as 2, 2, 5 collapse to two rule types.
			var rules = new HashSet<NelsonRuleType>();

			if(indices != null)
			{
				// OfType<object> turns the untyped enumerable into objects, and null entries are
				// skipped instead of failing conversion.
				foreach(var number in indices.OfType<object>().FilterNull())
				{
					try
					{
						// Convert.ToInt32 accepts numbers and numeric strings, e.g. 3 or "3"; a
						// double such as 2.6 is rounded to 3.
						var ruleNumber = Convert.ToInt32(number);
						rules.Add((NelsonRuleType)ruleNumber);
					}
					catch(Exception exception)
					{
						// Any conversion failure, such as a non-numeric string, is rethrown as
						// EvaluationException with the same message and the original as inner
						// exception.
						throw new SystemExpressions.Exceptions.EvaluationException(exception.Message, exception);
					}
				}
			}

			// An empty set comes from null indices, an empty list or a list holding only nulls,
			// and selects every defined rule type.
			if(rules.Count == 0)
			{
				foreach(var nelsonRuleType in ((NelsonRuleType[])Enum.GetValues(typeof(NelsonRuleType))).Cast<NelsonRuleType>())
				{
					rules.Add(nelsonRuleType);
				}
			}

			return StatisticCalculationHelper.CalculateNelsonRules(_DataBindingService, _MeasurementService, _SettingsService, rules, element);
		}
	}
}
