/*
 * Computes a process-capability KPI for one characteristic. Null values are dropped, and the rest
 * go into a statistics context built from the settings service and the characteristic. Cp and Cpk
 * are evaluated from that context and both feed KpiAlgorithm.ComputeProcessKpi; if either fails
 * GeoHelper.IsValid, the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Calculator
{
    public class ProcessIndexCalculator : ICalculator
    {
        private readonly ISettingsService _SettingsService;
        public ProcessIndexCalculator(ISettingsService settingsService)
        {
            _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }


        public double? ComputeValue(IInspectionPlanEntity characteristic, IEnumerable<double?> values)
        {
            if (characteristic == null)
            {
                throw new ArgumentNullException("characteristic");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Removes nulls, so an all-null input reaches the context factory as an empty array.
            var preparedValues = values.Where(v => v.HasValue).Select(v => v.Value).ToArray();
            
            var context = StatisticsEvaluationContextFactory.CreateContext(_SettingsService, characteristic, preparedValues);

            var cpk = StatisticsEvaluation.SimpleCpk(context);
            var cp = StatisticsEvaluation.SimpleCp(context);

            // Both indices must pass validation; one valid index alone still yields null.
            if (GeoHelper.IsValid(cpk) && GeoHelper.IsValid(cp))
            {
                return KpiAlgorithm.ComputeProcessKpi(cp, cpk);
            }

            return null;
        }
    }
}
