/*
 * Runs a grouped KPI pipeline. The values provider supplies groups of values per entity, the value
 * modificator may rewrite the group list, the calculator turns each entity's values into one
 * number, and these numbers are collected under the entity's weight and passed to the reducer,
 * which yields a T for each group. SetValueModificator must be called before ComputeValues to
 * affect it; until then a no-op modificator is used.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Calculator;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValueModifier;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Workflow
{
    public class GroupedWorkflow<T>
    {
        private readonly IValuesProvider _ValuesProvider;
        /// <summary>
        /// Not readonly, because SetValueModificator replaces it; it starts as a
        /// NoopValueModificator.
        /// </summary>
        private IValueModificator _ValueModificator;
        private readonly ICalculator _Calculator;
        private readonly IReducer<T> _Reducer;

        public GroupedWorkflow(IValuesProvider valuesProvider, ICalculator calculator, IReducer<T> reducer)
        {
            if (valuesProvider == null)
            {
                throw new ArgumentNullException("valuesProvider");
            }

            if (calculator == null)
            {
                throw new ArgumentNullException("calculator");
            }

            if (reducer == null)
            {
                throw new ArgumentNullException("reducer");
            }

            _ValuesProvider = valuesProvider;
            _Calculator = calculator;
            _Reducer = reducer;
            _ValueModificator = new NoopValueModificator();
        }

        public void SetValueModificator(IValueModificator valueModificator)
        {
            if (valueModificator == null)
            {
                throw new ArgumentNullException("valueModificator");
            }

            _ValueModificator = valueModificator;
        }

        /// <summary>
        /// Queries the provider again on every call and returns one result per group of the
        /// modified list, in the same order; a group is never dropped, even when all its entities
        /// are skipped.
        /// </summary>
        public List<GroupResult<T>> ComputeValues()
        {
            List<KpiValueGroup> groupedValues = _ValuesProvider.GetGroupedValues();
            groupedValues = _ValueModificator.ModifyValues(groupedValues);

            List<GroupResult<T>> groupedResults = new List<GroupResult<T>>();

            foreach (KpiValueGroup group in groupedValues)
            {
                GroupResult<T> result = new GroupResult<T>();
                result.DataSource = group.DataSource;
                result.Value = ComputeGroupValue(group.Values);

                groupedResults.Add(result);
            }

            return groupedResults;
        }

        private T ComputeGroupValue(IMultiDictionary<IInspectionPlanEntity, double?> group)
        {
            MultiDictionary<int, double?> weightedValues = new MultiDictionary<int, double?>();

            foreach (KeyValuePair<IInspectionPlanEntity, List<double?>> kvp in group.KeyValues)
            {
                IInspectionPlanEntity entity = kvp.Key;
                List<double?> values = kvp.Value;

                // Entities without a weight are skipped. Any integer weight, including zero or a
                // negative value, is kept as a key.
                int? weight = _ValuesProvider.GetWeight(entity);
                if (weight == null)
                {
                    continue;
                }

                // A null from the calculator also skips the entity, so it neither adds a value nor
                // counts towards its weight.
                double? computedValue = _Calculator.ComputeValue(entity, values);
                if (computedValue == null)
                {
                    continue;
                }

                // Entities sharing a weight collect their values under one key, so the reducer
                // sees a list per weight.
                weightedValues.Add(weight.Value, computedValue.Value);
            }

            // The reducer may get an empty map when every entity of the group was skipped.
            return _Reducer.ReduceValues(weightedValues);
        }
    }
}
