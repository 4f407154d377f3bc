/*
 * Abstract base for tooltip hit regions: subclasses supply distance, outline, closest-point and
 * tooltip creation, while the base holds the display settings that every shape shares.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	public abstract class TooltipShape
	{
		/// <summary>
		/// By default the tooltip is shown with a green border and no fill, and both IDs start as
		/// Guid.Empty.
		/// </summary>
		protected TooltipShape()
		{
			DesiredFillBrush = null;
			DesiredBorderBrush = Brushes.Green;
			ShowTooltip = true;
		}

		public bool ShowTooltip { get; set; }

		public Brush DesiredBorderBrush { get; set; }

		public Brush DesiredFillBrush { get; set; }

		public Guid MeasurementID { get; set; } = Guid.Empty;

		public Guid CharacteristicID { get; set; } = Guid.Empty;

		public abstract UnitValue DistanceTo(UnitPoint pt);

		public abstract Geometry GetOutline(double zoom);

		public abstract UnitPoint GetClosestPointOnOutlinePath(UnitPoint pt, double zoom = 1.0);
		
		public abstract ElementTooltip GetTooltip();
	}
}
