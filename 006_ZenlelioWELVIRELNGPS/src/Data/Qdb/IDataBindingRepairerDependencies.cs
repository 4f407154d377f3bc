/*
 * What the binding repairer needs from its surroundings: the current report version, whether a
 * database is connected, whether deserialization is running, a binding converter, entity lookups,
 * and a check of AMS IDs.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface IDataBindingRepairerDependencies {
		Version CurrentReportVersion { get; }

		bool IsConnectedToDatabase { get; }

		bool IsDeserializing { get; }

		DataBindingConverter DataBindingConverter { get; }

		/// <summary>
		/// Entities are looked up by Guid or by path, with the online lookups separate from the
		/// offline ones. Online lookups are presumably usable only while IsConnectedToDatabase
		/// holds.
		/// </summary>
		IInspectionPlanEntity GetEntity(Guid uuid);

		IInspectionPlanEntity GetEntity(PathInformation path);

		IInspectionPlanEntity GetOfflineEntity(Guid uuid);

		IInspectionPlanEntity GetOfflineEntity(PathInformation path);

		bool IsValidAmsID(SearchCriteriaSelector searchCriteriaSelector);
	}
}
