using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	/// <summary>
	/// Hover shape that covers a whole element: its path placed on the page through the element's
	/// global render transform, in millimetres.
	/// </summary>
	public class TooltipElementShape : TaggedTooltipShape<Element>
	{
		public TooltipElementShape(Element element, Func<Element, ElementTooltip> tooltipCreator) : base(element, tooltipCreator)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));
		}

		public Element Element => Data;

		public override Geometry GetOutline(double zoom)
		{
			// Built on each call, so a moved or resized element is followed; zoom does not change
			// the page size of the outline.
			var outline = Data.ElementPath.Clone();
			outline.Transform = Data.GlobalRenderTransform;
			outline.Freeze();
			return outline;
		}

		public override UnitValue DistanceTo(UnitPoint pt)
		{
			return TooltipGeometryHelper.DistanceTo(GetOutline(1d), pt);
		}

		public override UnitPoint GetClosestPointOnOutlinePath(UnitPoint pt, double zoom = 1d)
		{
			return TooltipGeometryHelper.GetClosestPointOnOutlinePath(GetOutline(zoom), pt);
		}

		public override bool Equals(object obj)
		{
			// Two shapes of one element are the same hover target (HighlightInfo compares them).
			return obj is TooltipElementShape other && Equals(other.Data, Data);
		}

		public override int GetHashCode()
		{
			return Data.GetHashCode();
		}
	}
}
