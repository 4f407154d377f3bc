/*
 * Places 2D label elements over a 3D CAD view by projecting each label's 3D position through the
 * camera's model-to-view transform. Children are measured at the full available size. During
 * arrange, each child is projected, shifted by a zoom-scaled Offset and by the content alignment,
 * hidden unless it fits entirely inside the panel, and then stacked by depth. A child must have an
 * IInteractiveCadElementLabelViewModel as DataContext to be shown at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.DortaRa.SimpleX;
using Math = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	public class InteractiveCadElementLabelPanel : Panel
	{
		public CameraState CameraState
		{
			get => (CameraState)GetValue(CameraStateProperty);
			set => SetValue(CameraStateProperty, value);
		}

		public Vector Offset
		{
			get => (Vector)GetValue(OffsetProperty);
			set => SetValue(OffsetProperty, value);
		}

		public HorizontalAlignment HorizontalContentAlignment
		{
			get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
			set => SetValue(HorizontalContentAlignmentProperty, value);
		}

		public VerticalAlignment VerticalContentAlignment
		{
			get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty);
			set => SetValue(VerticalContentAlignmentProperty, value);
		}

		/// <summary>
		/// All four properties use AffectsArrange, so changing the camera, offset or alignment
		/// reruns ArrangeOverride without remeasuring the children.
		/// </summary>
		public static readonly DependencyProperty CameraStateProperty = DependencyProperty.Register("CameraState", typeof(CameraState), typeof(InteractiveCadElementLabelPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange));
		public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(Vector), typeof(InteractiveCadElementLabelPanel), new FrameworkPropertyMetadata(default(Vector), FrameworkPropertyMetadataOptions.AffectsArrange));
		public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(InteractiveCadElementLabelPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));
		public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(InteractiveCadElementLabelPanel), new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Each child may size itself against the whole panel, and the panel asks for all of the
		/// space it was offered.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(availableSize);
			}

			return availableSize;
		}

		private Matrix3D? GetMatrix(double width, double height, out double zoomFactor)
		{
			// The viewport is built from the arranged pixel size cast to uint, so fractional
			// pixels are dropped.
			var view = new View(CameraState, new ViewPort((uint)width, (uint)height));

			// The reciprocal of the view's unit length scales Offset in ArrangeOverride, so label
			// offsets grow and shrink with the zoom.
			zoomFactor = 1d / view.UnitLength;

			var matrix = Math.ToArray(view.ModelToViewTransform);

			// The array is copied transposed: its last column ([0,3], [1,3], [2,3]) becomes the
			// Matrix3D translation row. This matches WPF's row-vector convention, where Transform
			// multiplies the point on the left.
			return new Matrix3D()
			{
				M11 = matrix[0, 0],
				M12 = matrix[1, 0],
				M13 = matrix[2, 0],
				M14 = matrix[3, 0],
				M21 = matrix[0, 1],
				M22 = matrix[1, 1],
				M23 = matrix[2, 1],
				M24 = matrix[3, 1],
				M31 = matrix[0, 2],
				M32 = matrix[1, 2],
				M33 = matrix[2, 2],
				M34 = matrix[3, 2],
				OffsetX = matrix[0, 3],
				OffsetY = matrix[1, 3],
				OffsetZ = matrix[2, 3],
				M44 = matrix[3, 3]
			};
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var transformNullable = GetMatrix(finalSize.Width, finalSize.Height, out var zoomFactor);

			if (!transformNullable.HasValue)
			{
				return finalSize;
			}

			var transform = transformNullable.Value;

			var list = new List<Tuple<double, UIElement>>();

			foreach (UIElement child in InternalChildren)
			{
				// A child without a label view model has no position to project, so it is hidden
				// and skipped, and it takes no part in the z-ordering.
				var viewModel = (child as FrameworkElement)?.DataContext as IInteractiveCadElementLabelViewModel;
				if (viewModel == null)
				{
					child.Visibility = Visibility.Hidden;
					continue;
				}

				var projection = transform.Transform(viewModel.Position);

				// Maps the projected -1..1 range to 0..1 and flips Y because screen Y grows
				// downward. For example, projection (0, 0) on an 800x600 panel lands at (400,
				// 300), and (1, 1) lands at (800, 0).
				var x = 0.5 * (projection.X + 1d);
				var y = 0.5 * (-projection.Y + 1d);

				var offset = new Point(x * finalSize.Width + Offset.X * zoomFactor, y * finalSize.Height + Offset.Y * zoomFactor);
				// The anchor is the projected point. Center puts the label's midpoint on it, Left
				// places the label entirely to the left of it, and any other horizontal value
				// leaves the label's left edge on the anchor.
				if (HorizontalContentAlignment == HorizontalAlignment.Center)
				{
					offset.X -= 0.5 * child.DesiredSize.Width;
				}
				if (HorizontalContentAlignment == HorizontalAlignment.Left)
				{
					offset.X -= child.DesiredSize.Width;
				}

				// Center puts the label's middle on the anchor, Top places the label entirely
				// above it, and any other vertical value leaves the label's top edge on the
				// anchor.
				if (VerticalContentAlignment == VerticalAlignment.Center)
				{
					offset.Y -= 0.5 * child.DesiredSize.Height;
				}
				if (VerticalContentAlignment == VerticalAlignment.Top)
				{
					offset.Y -= child.DesiredSize.Height;
				}

				// A label is shown only if its whole desired rectangle fits inside the panel; a
				// partly clipped label is hidden rather than cut off.
				var isVisible = offset.X.IsGreaterThanOrEqualTo(0) && (offset.X + child.DesiredSize.Width).IsLessThanOrEqualTo(finalSize.Width) && offset.Y.IsGreaterThanOrEqualTo(0) && (offset.Y + child.DesiredSize.Height).IsLessThanOrEqualTo(finalSize.Height);

				if (!isVisible)
				{
					child.Visibility = Visibility.Hidden;
					continue;
				}

				child.Visibility = Visibility.Visible;
				child.Arrange(new Rect(offset, child.DesiredSize));
				list.Add(new Tuple<double, UIElement>(projection.Z, child));
			}

			// Visible labels are sorted by projected Z, largest first, and numbered from 1. The
			// smallest Z therefore gets the highest ZIndex and is drawn on top. Hidden labels keep
			// whatever ZIndex they had before.
			var zIndex = 1;
			foreach (var item in list.OrderByDescending(e => e.Item1))
			{
				item.Item2.SetValue(ZIndexProperty, zIndex++);
			}

			return finalSize;
		}
	}
}
