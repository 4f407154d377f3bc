using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Is responsible to create tool tips for an image element.
	/// </summary>
	public class ImageElementTooltipProvider : GenericElementTooltipProvider<ImageElement>
	{
		private readonly IInspectionPlanService _InspectionPlanService;

		private readonly IDataBindingService _DataBindingService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageElementTooltipProvider"/> class.
		/// </summary>
		/// <param name="inspectionPlanService">Provider for CAD data.</param>
		/// <param name="dataBindingService">Provider for workpiece name.</param>
		/// <exception cref="ArgumentNullException"><paramref name="inspectionPlanService"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="dataBindingService"/> is null.</exception>
		public ImageElementTooltipProvider( IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService )
		{
			// Both services are used every time a connection-point tooltip is built, so a null is
			// rejected here and not when the user hovers.
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService ) );
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException( nameof( dataBindingService ) );

			// Each tooltip is anchored at the center of its point shape, which is the global
			// location of the connection point.
			TooltipPointDetermination = TooltipPointDetermination.ShapeCenter;
		}

		/// <summary>
		/// Creates a tooltip of a connection point of the <see cref="ElementTooltipProvider{TElement}.TooltipElement"/>.
		/// </summary>
		/// <param name="selritraLineInformation">The connected element information.</param>
		/// <returns>The new created tooltip.</returns>
		private ElementTooltip GetTooltip( LineInformation selritraLineInformation )
		{
			// A missing line or a disconnected inspection-plan service gives no tooltip at all,
			// not an empty one.
			if ( selritraLineInformation == null ||
			     !_InspectionPlanService.IsConnected )
			{
				return null;
			}

			// The creator reads the CAD data from the element's SELRITRA info, so the tooltip shows
			// the CAD view currently attached to the image.
			var selritraLineTooltipCreator = new SelritraLineTooltipCreator( TooltipElement, _InspectionPlanService, _DataBindingService, TooltipElement.SelritraInfo.CAD, selritraLineInformation );
			TooltipCollection tooltipCollection = selritraLineTooltipCreator.CreateTooltipCollection();
			TooltipLine titleLine = selritraLineTooltipCreator.CreateTitle();
			ITooltipExtensionViewModel extensionViewModel = selritraLineTooltipCreator.CreateExtension();

			return new ElementTooltip( tooltipCollection, titleLine, extensionViewModel, SizeToContent.WidthAndHeight );
		}

		/// <inheritdoc cref="ElementTooltipProvider{TElement}.GetTooltipShapes(ToolTipShapesFilterType)"/>
		public override IEnumerable<TooltipShape> GetTooltipShapes( ToolTipShapesFilterType toolTipShapesFilter = ToolTipShapesFilterType.All )
		{
			// Image tooltips only come from connected lines, so any narrower filter yields an
			// empty array.
			if ( toolTipShapesFilter != ToolTipShapesFilterType.All )
			{
				return new TooltipShape[ 0 ];
			}

			var shapes = new List<TooltipShape>();

			var connectedElements = SelritraHelper.FindConnectedLines( TooltipElement );
			foreach ( var connectedElement in connectedElements )
			{
				// Only lines attached at a SELRITRA connection point get a tooltip, and a line whose
				// other end is this same image is skipped.
				if ( connectedElement.ConnectionPoint is SelritraConnectionPoint &&
				     !Equals( connectedElement.OtherElement, TooltipElement ) )
				{
					// The shape stores the line information and calls GetTooltip only when it is
					// hovered, so the inspection-plan service is queried lazily.
					shapes.Add( new TooltipPointShape<LineInformation>( connectedElement.ConnectionPoint.GetGlobalLocation( TooltipElement ), connectedElement, GetTooltip ) );
				}
			}

			return shapes;
		}
	}
}
