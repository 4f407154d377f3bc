// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.InsertAdorner: draws a line where a dropped
// item would be inserted, above or below the adorned element.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class InsertAdorner : Adorner
	{
		public InsertAdorner(UIElement adornedElement) : base(adornedElement)
		{
			IsHitTestVisible = false;
		}

		/// <summary>True to draw the line below the element instead of above it.</summary>
		public bool IsBelow { get; set; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			var y = IsBelow ? AdornedElement.RenderSize.Height : 0;
			drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, y), new Point(AdornedElement.RenderSize.Width, y));
		}
	}
}
