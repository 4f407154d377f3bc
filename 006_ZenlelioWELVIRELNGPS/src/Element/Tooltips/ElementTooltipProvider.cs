using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	/// <summary>
	/// Base of the tooltip providers that serve one element: the element whose tooltips are shown
	/// and how the tooltip point on a shape is found.
	/// </summary>
	/// <typeparam name="TElement">The element type served.</typeparam>
	public abstract class ElementTooltipProvider<TElement> : ITooltipProvider where TElement : Element
	{
		/// <summary>
		/// The element whose tooltips this provider builds.
		/// </summary>
		public TElement TooltipElement { get; protected set; }

		/// <summary>
		/// How the tooltip point on a shape is found; <see cref="Tooltips.TooltipPointDetermination.ShapeCenter"/>
		/// unless a provider sets another.
		/// </summary>
		public TooltipPointDetermination TooltipPointDetermination { get; protected set; }

		/// <inheritdoc />
		public abstract IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All);
	}
}
