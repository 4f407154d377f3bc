/*
 * Collapses any number of value groups into one group, appending each characteristic's values from
 * every input group under that characteristic, in input order.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValueModifier
{
	public class GroupMergingValueModificator : IValueModificator
	{
		public List<KpiValueGroup> ModifyValues(List<KpiValueGroup> input)
		{
			// DataSource of the merged group is left null.
			var merged = new KpiValueGroup();
			merged.Values = new Zenlelio.WELVIREL.PiWeb.Common.Collections.MultiDictionary<Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity, double?>();

			foreach (var valueGroup in input)
			{
				foreach (var valueEntry in valueGroup.Values.KeyValues)
				{
					var characteristic = valueEntry.Key;
					var values = valueEntry.Value;

					merged.Values.AddRange(characteristic, values);
				}
			}

			// Always a one-element list; an empty input yields one group with no values.
			return new List<KpiValueGroup> { merged };
		}
	}
}
