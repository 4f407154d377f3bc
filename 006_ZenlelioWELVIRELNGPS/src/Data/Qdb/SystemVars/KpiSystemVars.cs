/*
 * Exposes three KPI system variables (GCI, GSI and GPI), each as a plain value, a category
 * contribution over a lower/upper bound and a category count, and each form comes as an indexed
 * overload and a list overload. Every public method resolves a data provider from the calling
 * context through the instance resolver and hands it to ComputeKpi or CountKpiCategory. Those
 * helpers build an ElementValuesProvider, choose a calculator by KPI type and a reducer by whether
 * a range was given, then run a GroupedWorkflow and keep only the non-null group values. The
 * indexed overloads then pass the list through PrepareIndexedResult, which returns only the first
 * element when an index was supplied. The only shared state is the three injected services, which
 * are read but never replaced, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Calculator;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValueModifier;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Workflow;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;


namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    /// <summary>
    /// The instance keeps no per-call state beyond its constructor arguments, so one instance can
    /// serve repeated evaluations of any of these variables.
    /// </summary>
    [ReportingCategory(EnumReportingSystemVarCategory.Statistics)]
    [ReportingSubCategory(EnumReportingSystemVarSubCategory.Kpi)]
    [ReportHint(SystemVarMeasurementDataType.MeasurementValues)]
    [TextsFromResource]
    [ExcludeFromCmm]
    public class KpiSystemVars
    {
        /// <summary>
        /// Supplies Configuration and Catalogs, which both helpers read on every call and treat as
        /// a reason to return null when either is missing; it is also forwarded to each
        /// ElementValuesProvider.
        /// </summary>
        private readonly IInspectionPlanService _InspectionPlanService;
        /// <summary>
        /// GetKpiCalculator reads its tolerance limits configuration for the geometry calculators
        /// and passes the whole service to the process index calculator.
        /// </summary>
        private readonly ISettingsService _SettingsService;
        /// <summary>
        /// Turns a CallingContext into the ISystemVarDataProvider that every public method needs
        /// before any computation.
        /// </summary>
        private readonly IInstanceResolver _InstanceResolver;

        public KpiSystemVars(IInspectionPlanService inspectionPlanService, ISettingsService settingsService,
            IInstanceResolver instanceResolver)
        {
            // These guards fail at construction, which is why the helpers dereference the fields
            // without checking them again.
            if (inspectionPlanService == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanService));
            }

            if (settingsService == null)
            {
                throw new ArgumentNullException(nameof(settingsService));
            }

            if (instanceResolver == null)
            {
                throw new ArgumentNullException(nameof(instanceResolver));
            }

            _InspectionPlanService = inspectionPlanService;
            _SettingsService = settingsService;
            _InstanceResolver = instanceResolver;
        }

        // GCI
        //____________________________________________________________________________________________________________________________

        [SysVarName("KPI.GCI")]
        [DefaultOverload]
        public object GCI
            (CallingContext context,
                [DefValue(-1)] int? index = null)
        {
            // A null provider is not rejected here; ComputeKpi returns null for it, and
            // PrepareIndexedResult then yields null whether or not an index was given.
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            // Whenever index has a value (any number, including -1), only the first remaining
            // element is returned; for example, if ComputeKpi yields [0.8, 0.6], the result is 0.8
            // boxed as object, and with index null it is the whole list.
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GCI, null, provider, index),
                    index.HasValue);
        }

        /// <summary>
        /// No index reaches ComputeKpi here, so ElementValuesProvider gets null and every group
        /// contributes to the returned list.
        /// </summary>
        [SysVarName("KPI.GCI")]
        public List<double?> GCI
            (CallingContext context)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);

            return
                ComputeKpi(KpiType.GCI, null, provider);
        }

        /// <summary>
        /// Same pipeline as GCI, but the non-null range makes ComputeKpi use a ContributionReducer
        /// instead of averaging.
        /// </summary>
        [SysVarName("KPI.GCICategoryContribution")]
        [Internal]
        public object GCICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            // The range is built with the flags true and false; the list overload below builds it
            // the same way, so both forms reduce over the same category.
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GCI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.GCICategoryContribution")]
        [Internal]
        public List<double?> GCICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                ComputeKpi(KpiType.GCI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }

        /// <summary>
        /// Uses CountKpiCategory, so the reduction is a CountingReducer and the values are int?
        /// rather than double?.
        /// </summary>
        [SysVarName("KPI.CountGCICategory")]
        [Internal]
        public object CountGCICategory
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    CountKpiCategory(KpiType.GCI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.CountGCICategory")]
        [Internal]
        public List<int?> CountGCICategory
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                CountKpiCategory(KpiType.GCI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }

        //  GSI
        //____________________________________________________________________________________________________________________________
        [SysVarName("KPI.GSI")]
        [DefaultOverload]
        public object GSI
            (CallingContext context,
                [DefValue(-1)] int? index = null)
        {
            // GSI runs the GCI pipeline unchanged except that GetKpiCalculator configures the
            // geometry calculator with the WithinSize tolerance limit instead of Tt.
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GSI, null, provider, index),
                    index.HasValue);
        }

        [SysVarName("KPI.GSI")]
        public List<double?> GSI
            (CallingContext context)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                ComputeKpi(KpiType.GSI, null, provider);
        }

        [SysVarName("KPI.GSICategoryContribution")]
        [Internal]
        public object GSICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GSI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.GSICategoryContribution")]
        [Internal]
        public List<double?> GSICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                ComputeKpi(KpiType.GSI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }

        [SysVarName("KPI.CountGSICategory")]
        [Internal]
        public object CountGSICategory
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    CountKpiCategory(KpiType.GSI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.CountGSICategory")]
        [Internal]
        public List<int?> CountGSICategory
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                CountKpiCategory(KpiType.GSI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }

        //  GPI
        //____________________________________________________________________________________________________________________________
        [SysVarName("KPI.GPI")]
        [DefaultOverload]
        public object GPI
            (CallingContext context,
                [DefValue(-1)] int? index = null)
        {
            // For GPI, passing an index switches off group merging in the helpers; with index null
            // and measurements that are not all attribute-grouped, groups are merged before
            // reduction.
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GPI, null, provider, index),
                    index.HasValue);
        }

        /// <summary>
        /// With no index, this overload always meets the index condition for merging, so the result
        /// depends on MeasurementsAreGrouped for the provider.
        /// </summary>
        [SysVarName("KPI.GPI")]
        public List<double?> GPI
            (CallingContext context)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                ComputeKpi(KpiType.GPI, null, provider);
        }

        /// <summary>
        /// Contribution and count variants for GPI go through the same merging decision, so their
        /// category figures line up with KPI.GPI.
        /// </summary>
        [SysVarName("KPI.GPICategoryContribution")]
        [Internal]
        public object GPICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    ComputeKpi(KpiType.GPI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.GPICategoryContribution")]
        [Internal]
        public List<double?> GPICategoryContribution
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                ComputeKpi(KpiType.GPI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }

        [SysVarName("KPI.CountGPICategory")]
        [Internal]
        public object CountGPICategory
            (CallingContext context,
                double lowerBound,
                double upperBound,
                [DefValue(-1)] int? index = null)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                KpiSystemVars.PrepareIndexedResult(
                    CountKpiCategory(KpiType.GPI, new KpiRange(lowerBound, upperBound, true, false), provider,
                        index), index.HasValue);
        }

        [SysVarName("KPI.CountGPICategory")]
        [Internal]
        public List<int?> CountGPICategory
            (CallingContext context,
                double lowerBound,
                double upperBound)
        {
            var provider = CallingContextHelper.ExtractSystemVarDataProvider(_InstanceResolver, context);
            return
                CountKpiCategory(KpiType.GPI, new KpiRange(lowerBound, upperBound, true, false), provider);
        }


        //Helpers
        //============================================================================================================================


        private List<double?> ComputeKpi(
            KpiType type,
            KpiRange range,
            ISystemVarDataProvider provider,
            int? index = null)
        {
            // Both properties are read fresh on each call rather than cached, so a change in the
            // inspection plan service shows up on the next evaluation.
            var configuration = _InspectionPlanService.Configuration;
            var catalogs = _InspectionPlanService.Catalogs;
            // Null, not an empty list, signals missing input; callers pass it on, and
            // PrepareIndexedResult turns it into null for indexed calls.
            if (provider == null || configuration == null || catalogs == null)
            {
                return null;
            }

            // The index goes to the values provider, so it selects which values are fed to the
            // calculator rather than which result is picked afterwards.
            var valuesProvider =
                new ElementValuesProvider(_InspectionPlanService, provider, configuration, catalogs, index);

            var calculator = GetKpiCalculator(type, _SettingsService);
            IReducer<double?> reducer;
            // A range selects a contribution reduction; without one, the group values are
            // averaged.
            if (range != null)
            {
                reducer = new ContributionReducer(range);
            }
            else
            {
                reducer = new AverageReducer();
            }

            var workflow = new GroupedWorkflow<double?>(valuesProvider, calculator, reducer);
            // Merging applies only to GPI, only without an index, and only when
            // MeasurementsAreGrouped is false, which includes the case of no measurements at all.
            if (type == KpiType.GPI && index == null && !MeasurementsAreGrouped(provider))
            {
                workflow.SetValueModificator(new GroupMergingValueModificator());
            }

            var groupResults = workflow.ComputeValues();
            if (groupResults == null)
            {
                return null;
            }

            // Null group values are dropped, so the list can be shorter than the number of groups;
            // for example, group results [0.7, null, 0.9] become [0.7, 0.9], and an indexed caller
            // then receives 0.7.
            return new List<double?>(groupResults.Select(r => r.Value).Where(v => v.HasValue));
        }


        /// <summary>
        /// Mirrors ComputeKpi step for step, except that the reducer always counts within the given
        /// range and the results are int?.
        /// </summary>
        private List<int?> CountKpiCategory(KpiType type, KpiRange range, ISystemVarDataProvider provider,
            int? index = null)
        {
            var configuration = _InspectionPlanService.Configuration;
            var catalogs = _InspectionPlanService.Catalogs;
            if (provider == null || configuration == null || catalogs == null)
            {
                return null;
            }

            var valuesProvider =
                new ElementValuesProvider(_InspectionPlanService, provider, configuration, catalogs, index);

            var calculator = GetKpiCalculator(type, _SettingsService);
            // All callers pass a non-null range here, unlike ComputeKpi where null means
            // averaging.
            var reducer = new CountingReducer(range);
            var workflow = new GroupedWorkflow<int?>(valuesProvider, calculator, reducer);
            // Groups are merged under the same condition ComputeKpi uses, so counts align with
            // contributions.
            if (type == KpiType.GPI && index == null && !MeasurementsAreGrouped(provider))
            {
                workflow.SetValueModificator(new GroupMergingValueModificator());
            }

            var groupResults = workflow.ComputeValues();
            if (groupResults == null)
            {
                return null;
            }

            // As in ComputeKpi, groups whose count is null are left out of the list.
            return
                new List<int?>(groupResults.Select(r => r.Value).Where(v => v.HasValue));
        }


        /// <summary>
        /// Maps each KPI type to its calculator; both geometry indices share one calculator class
        /// and differ only in the tolerance limit they evaluate.
        /// </summary>
        private ICalculator GetKpiCalculator(KpiType type, ISettingsService settingsService)
        {
            var toleranceLimitsConfiguration = settingsService.ToleranceLimitsConfiguration;
            switch (type)
            {
                case KpiType.GCI:
                    return new GeometryIndexCalculator(toleranceLimitsConfiguration, Common.WellKnownToleranceLimits.Tt);
                case KpiType.GSI:
                    return new GeometryIndexCalculator(toleranceLimitsConfiguration, Common.WellKnownToleranceLimits.WithinSize);
                case KpiType.GPI:
                    return new ProcessIndexCalculator(settingsService);
                default:
                    // Only GCI, GSI and GPI are handled, so any other KpiType value fails here
                    // before a workflow is built.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Returns object so one signature can return either a single element or the whole list,
        /// which suits the object-returning indexed overloads.
        /// </summary>
        private static object PrepareIndexedResult<T>(IReadOnlyList<T> values, bool onlyFirstElement)
        {
            if (onlyFirstElement)
            {
                // A null or empty list yields null instead of throwing on values[0].
                if (values == null || values.Count <= 0)
                {
                    return null;
                }

                return values[0];
            }

            // Without onlyFirstElement the list is returned as is, including null when the helper
            // returned null.
            return values;
        }

        /// <summary>
        /// True only when at least one measurement exists and every measurement has
        /// GroupingType.Attribute; for example, [Attribute, Attribute] gives true, [Attribute,
        /// other] gives false, and an empty sequence gives false.
        /// </summary>
        private static bool MeasurementsAreGrouped(ISystemVarDataProvider provider)
        {
            // The measurements sequence is enumerated once and fully, with no early exit when a
            // non-attribute measurement is found.
            var measurements = provider.GetMeasurements();
            if (measurements == null)
            {
                return false;
            }

            // This flag keeps an empty sequence from counting as grouped, which would otherwise
            // disable merging for GPI when there is no data.
            var atLeastOneMeasurement = false;
            var allGrouped = true;

            foreach (var measurement in measurements)
            {
                atLeastOneMeasurement = true;
                if (measurement.GroupingType != GroupingType.Attribute)
                {
                    allGrouped = false;
                }
            }

            return atLeastOneMeasurement && allGrouped;
        }
    }
}
