/*
 * Serves as the base for tooltip providers of defect elements. A subclass supplies the tooltip
 * content for one defect, and this class places one tooltip point for each defect the element
 * reports. The constructor rejects null services and sets tooltip points to shape centers.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	public abstract class DefectTooltipProvider<T> : GenericElementTooltipProvider<T> where T : Element, IDefectTooltipElement
	{
		protected readonly IInspectionPlanService InspectionPlanService;
		protected readonly IDataBindingService DataBindingService;
		protected readonly IMeasurementService MeasurementService;

		protected DefectTooltipProvider( IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService )
		{
			InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService ) );
			DataBindingService = dataBindingService ?? throw new ArgumentNullException( nameof( dataBindingService ) );
			MeasurementService = measurementService ?? throw new ArgumentNullException( nameof( measurementService ) );

			TooltipPointDetermination = TooltipPointDetermination.ShapeCenter;
		}

		/// <summary>
		/// ToArray builds the shapes once for each call. Each shape stores GetTooltip as a callback
		/// and does not build the tooltip itself.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<TooltipShape> GetTooltipShapes( ToolTipShapesFilterType toolTipShapesFilter = ToolTipShapesFilterType.All )
		{
			// Define TooltipPoints for all defects
			return TooltipElement.GetTooltips().Select( geo => new TooltipPointShape<DefectItem>( geo.Item1, geo.Item2, GetTooltip ) ).ToArray();
		}

		protected abstract ElementTooltip GetTooltip( DefectItem defect );

		/// <summary>
		/// Returns null when either argument is null or no measurement matches. Otherwise it
		/// searches the measurements of every view and returns the first one whose UUID equals the
		/// given guid.
		/// </summary>
		protected static GroupedMeasurement GetMatchingMeasurement( IMeasurementViewCollection measurements, Guid? measurementGuid )
		{
			if ( measurementGuid == null || measurements == null ) return null;
			return measurements.SelectMany( v => v.Measurements ).FirstOrDefault( m => m.UUID == measurementGuid.Value );
		}
	}
}
