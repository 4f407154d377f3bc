/*
 * White canvas that draws its assigned Element with display options on each render, scaled up
 * uniformly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	public class DrawingCanvas : Canvas
	{
		public Element.Element Element
		{
			get; set;
		}

		public DrawingCanvas()
		{
			Background = Brushes.White;
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			// Scales element coordinates about 3.78 times on both axes; the Pop below removes this
			// scale after the element is drawn.
			dc.PushTransform(new ScaleTransform(3.7795275590551185, 3.7795275590551185));
			this.Element.Render(dc, ReportRenderOptions.Display);
			dc.Pop();
		}
	}
}
