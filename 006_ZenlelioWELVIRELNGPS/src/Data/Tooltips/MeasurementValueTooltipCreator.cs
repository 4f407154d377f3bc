/*
 * A tooltip creator for a single measurement value. The value's characteristic becomes the only
 * inspection plan entity. Tooltip entries come from the measurement value provider, and the
 * extension is built by TooltipFactory from the data binding service, element and entities.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	public class MeasurementValueTooltipCreator : InspectionPlanEntityTooltipCreator<Element.Element>
	{
		private readonly IMeasurementValueTooltipProvider _MeasurementValueTooltipProvider;
		private readonly IDataBindingService _DataBindingService;
		
		public MeasurementValueTooltipCreator(Element.Element element, IMeasurementValueTooltipProvider measurementValueTooltipProvider, IDataBindingService dataBindingService)
			: base(element, measurementValueTooltipProvider?.Value?.Characteristic)
		{
			_MeasurementValueTooltipProvider = measurementValueTooltipProvider ?? throw new ArgumentNullException(nameof(measurementValueTooltipProvider));
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
		}

		public override TooltipCollection CreateTooltipCollection()
		{
			return new TooltipCollection(_MeasurementValueTooltipProvider.CreateTooltipEntries());
		}

		public override ITooltipExtensionViewModel CreateExtension()
		{
			return TooltipFactory.CreateExtension(_DataBindingService, Element, Entities);
		}
	}
}
