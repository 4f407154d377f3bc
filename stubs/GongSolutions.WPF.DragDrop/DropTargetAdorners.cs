// Stand-in for the outside class GongSolutions.Wpf.DragDrop.DropTargetAdorners: the adorners that show where a drop
// would go (a highlight of the target item, an insertion line).
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
	public static class DropTargetAdorners
	{
		public static Type Highlight => typeof(DropTargetHighlightAdorner);

		public static Type Insert => typeof(DropTargetInsertionAdorner);
	}

	/// <summary>Frames the element that the drop goes into.</summary>
	public class DropTargetHighlightAdorner : Adorner
	{
		public DropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
		{
			IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 2), new Rect(AdornedElement.RenderSize));
		}
	}

	/// <summary>Draws a line at the top of the element before which the drop is inserted.</summary>
	public class DropTargetInsertionAdorner : Adorner
	{
		public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
		{
			IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, 0), new Point(AdornedElement.RenderSize.Width, 0));
		}
	}
}
