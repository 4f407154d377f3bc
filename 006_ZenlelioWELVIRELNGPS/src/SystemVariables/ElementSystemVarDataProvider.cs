/*
 * Supplies inspection-plan entities and measurements for one report element to system variables. A
 * definition object carries the element and copies it into a provider instance in Initialize,
 * while the services come in through the constructor, so the element is null until Initialize has
 * run. Entities come from the element's own data binding, or, when the element has no data names
 * but wants them, optionally from the page's data binding for the element's AMS layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class ElementSystemVarDataProvider : ISystemVarDataProvider
	{
		public class ElementSystemVarDataProviderDefinition : SystemVarDataProviderDefinition<ElementSystemVarDataProvider>
		{
			private readonly Element.Element _Element;

			public ElementSystemVarDataProviderDefinition(Element.Element element)
			{
				_Element = element ?? throw new ArgumentNullException(nameof(element));
			}

			protected override void Initialize(ElementSystemVarDataProvider instance)
			{
				instance._Element = _Element;
			}
		}

		private readonly IDataBindingService _DataBindingService;
		private readonly IMeasurementService _MeasurementService;
		private static readonly IList<IInspectionPlanEntity> EmptyEntityList = new List<IInspectionPlanEntity>();

		private Element.Element _Element;

		public ElementSystemVarDataProvider(IDataBindingService dataBindingService, IMeasurementService measurementService)
		{
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
		}

		public IMeasurementViewCollection GetMeasurements(int? measurementIndex)
		{
			return _MeasurementService.GetMeasurementsByIndex(_Element, measurementIndex);
		}

		public IList<IInspectionPlanEntity> GetEntities(bool fallBackToPageEntities, bool sort = false)
		{
			var dataNames = _Element.GetResultingDataNames();
			// Uses the element's own binding when it has data names, or when its
			// multi-characteristic type does not want any; for example, an element with two data
			// names always takes this path.
			if (dataNames.DataNames.Count > 0 || !MultiCharacteristicTypeHelper.WantsDataName(dataNames.MultiType))
				return _DataBindingService.GetEntities(_Element, sort).ToArray();

			// Without fallback, or for an element not placed on a page, the result is a shared
			// empty list.
			if (!fallBackToPageEntities || _Element.Page == null)
				return EmptyEntityList;

			var searchCriteriaSelector = SearchCriteriaSelector.Create(_Element.Page, _Element);
			// Asks the page for the entities of the layer identified by the selector's AMS id,
			// including irregular timestamps.
			var dataBindingInformation = _Element.Page.GetPageDataBindingInformationForSpecificLayer(amsID: searchCriteriaSelector.AmsID, addIrregularTimeStamps: true);
			return dataBindingInformation.Entities;
		}
	}
}
