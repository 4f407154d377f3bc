/*
 * Gathers measured values per characteristic and per measurement group for KPI computation, and
 * supplies each characteristic's KPI weight. GetGroupedValues takes characteristic entities from
 * the system-variable data provider. It checks that the inspection plan configuration defines
 * characteristic attribute 1 as an AttributeDefinition and fetches measurements for the optional
 * measurement index. It then builds one KpiValueGroup per measurement group. GetWeight reads the
 * weight through KpiInspectionPlanHelper and turns negative weights into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.ValuesProvider
{
	public class ElementValuesProvider : IValuesProvider
	{
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISystemVarDataProvider _SystemVarDataProvider;
		private readonly Configuration _Configuration;
		private readonly CatalogCollection _Catalogs;
		/// <summary>
		/// Passed unchanged to GetMeasurements, so null is a valid value here.
		/// </summary>
		private readonly int? _MeasurementIndex;


		public ElementValuesProvider(IInspectionPlanService inspectionPlanService, ISystemVarDataProvider systemVarDataProvider,
			Configuration configuration, CatalogCollection catalogs, int? measurementIndex)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_SystemVarDataProvider = systemVarDataProvider ?? throw new ArgumentNullException(nameof(systemVarDataProvider));
			_Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_Catalogs = catalogs ?? throw new ArgumentNullException(nameof(catalogs));
			_MeasurementIndex = measurementIndex;
		}


		/// <summary>
		/// This method returns all characteristics from the inspection plan. These are either characteristics or gauges.
		/// </summary>
		private ICollection<IInspectionPlanEntity> GetCharacteristics()
		{
			// A null result from the provider leads to an empty list rather than an exception.
			var entities = _SystemVarDataProvider.GetEntities(false, false);
			var result = new List<IInspectionPlanEntity>();

			if (entities != null)
			{
				foreach (var entity in entities)
					if (entity.Type == InspectionPlanEntity.Characteristic)
						result.Add(entity);
			}

			return result;
		}


		/// <summary>
		///     This method will return the measurement values for all elements that are included in the inspection plan.
		/// </summary>
		public List<KpiValueGroup> GetGroupedValues()
		{
			var valueGroups = new List<KpiValueGroup>();
			var charList = GetCharacteristics();

			// If characteristic attribute 1 is not an AttributeDefinition, an empty list is
			// returned before any measurements are fetched.
			if (!(_InspectionPlanService.Configuration.GetDefinition(Entity.Characteristic, (ushort)1) is AttributeDefinition))
				return valueGroups;

			var mViewCollection = _SystemVarDataProvider.GetMeasurements(_MeasurementIndex);

			// A null measurement collection also gives an empty list, not null.
			if (mViewCollection == null)
				return valueGroups;

			foreach (var groupedValues in mViewCollection)
			{
				var valueGroup = new KpiValueGroup();
				valueGroup.Values = new MultiDictionary<IInspectionPlanEntity, double?>();

				// A group without measurements still adds an empty KpiValueGroup, so the output
				// holds one entry per measurement group and keeps their order.
				if (groupedValues.Measurements.IsEmpty())
				{
					valueGroups.Add(valueGroup);
					continue;
				}

				foreach (var characteristic in charList)
				{
					// Gauging characteristics are excluded here, so none of their values reach any
					// group.
					if (characteristic != null && characteristic.Type == InspectionPlanEntity.Characteristic && characteristic.GetCharacteristicType() != WellKnownCatalogEntries.Characteristic.Type.Gauging)
					{
						// Values are looked up by the characteristic's Uuid and may include nulls,
						// which the calculators later skip.
						var values = groupedValues[characteristic.Uuid].Select(mv => mv.Value);
						valueGroup.Values.AddRange(characteristic, values);
					}
				}
				valueGroups.Add(valueGroup);
			}

			return valueGroups;
		}


		public int? GetWeight(IInspectionPlanEntity characteristic)
		{
			var weight = KpiInspectionPlanHelper.GetKpiWeight(characteristic, _Configuration, _Catalogs);
			// A negative weight, for example -1, becomes null, while 0 is returned as a real
			// weight.
			if (weight < 0)
				return null;
			return weight;
		}
	}

	/// <summary>
	/// A data structure to keep track of the on which characteristics with what value/values a kpi was computed.
	/// </summary>
	public class KpiValueGroup
	{
		/// <summary>
		/// GetGroupedValues leaves this null.
		/// </summary>
		public object DataSource;
		/// <summary>
		/// One characteristic key can hold several values, one per measurement value in the group.
		/// </summary>
		public MultiDictionary<IInspectionPlanEntity, double?> Values;
	}
}
