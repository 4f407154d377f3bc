/*
 * Supplies system-variable data for a single defect: measurements are narrowed to the defect's
 * measurement UUID within the element's page search criteria, and entities are the one
 * characteristic looked up by the defect's characteristic UUID. The constructor receives only the
 * lookup and measurement services. The nested definition class fills in the element and defect
 * through Initialize. Both query methods dereference those two fields, so they must be set this
 * way before either method is called.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect {
	public class DefectSystemVarDataProvider : ISystemVarDataProvider {
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IMeasurementService _MeasurementService;
		/// <summary>
		/// Assigned only by the nested definition's Initialize; it stays null until then.
		/// </summary>
		private DefectItem _Defect;
		private Element _Element;

		public DefectSystemVarDataProvider(IInspectionPlanLookupService inspectionPlanLookupService,
										   IMeasurementService measurementService) {
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
		}

		public IMeasurementViewCollection GetMeasurements(int? measurementIndex) {
			Guid measurementUuid = _Defect.MeasurementUuid;

			// The selector scopes the search to the element's page, and the UUID filter then keeps
			// only the measurement this defect belongs to.
			SearchCriteriaSelector selector = SearchCriteriaSelector.Create(_Element.Page, _Element);
			return _MeasurementService.GetFilteredMeasurements(selector, new List<IPlotDataFilter>() { new MeasurementUuidFilterEntry(new[] { measurementUuid }) }, (MeasurementComparer)null);
		}

		/// <summary>
		/// Returns null, not an empty list, when the characteristic UUID resolves to no entity.
		/// Otherwise it returns a one-element array.
		/// </summary>
		IList<IInspectionPlanEntity> ISystemVarDataProvider.GetEntities(bool fallbackToPageEntities, bool sort) {
			Guid characteristicUuid = _Defect.CharacteristicUuid;
			IInspectionPlanEntity entity = _InspectionPlanLookupService.GetEntity(characteristicUuid);

			if (entity == null) {
				return null;
			}

			return new[] { entity };
		}

		public class DefectSystemVarDataProviderDefinition
			: SystemVarDataProviderDefinition<DefectSystemVarDataProvider> {
			private readonly Element _Element;
			private readonly DefectItem _Defect;

			public DefectSystemVarDataProviderDefinition(Element element, DefectItem defect)
				: base() {
				_Element = element ?? throw new ArgumentNullException(nameof(element));
				_Defect = defect ?? throw new ArgumentNullException(nameof(defect));
			}

			/// <summary>
			/// Being nested, the definition can write the provider's private fields directly. This
			/// is how each created provider is bound to one element and defect.
			/// </summary>
			protected override void Initialize(DefectSystemVarDataProvider instance) {
				instance._Element = _Element;
				instance._Defect = _Defect;
			}
		}
	}
}
