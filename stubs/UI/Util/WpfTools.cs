// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.WpfTools: helpers for WPF drawing, colors and
// the text form of points and vectors.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using DrawingColor = System.Drawing.Color;
using DrawingDashStyle = System.Drawing.Drawing2D.DashStyle;
using KnownColor = System.Drawing.KnownColor;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class WpfTools
	{
		#region geometry

		/// <summary>A filled figure through the points; <paramref name="isClosed"/> joins the last point to the first,
		/// <paramref name="isStroked"/> lets a pen draw the outline.</summary>
		public static Geometry CreatePolygonGeometry(bool isClosed, bool isStroked, params Point[] points)
		{
			return CreatePolygonGeometry(isClosed, isStroked, (IEnumerable<Point>)points);
		}

		public static Geometry CreatePolygonGeometry(bool isClosed, bool isStroked, IEnumerable<Point> points)
		{
			var list = points?.ToList() ?? new List<Point>();
			var geometry = new StreamGeometry();
			if (list.Count > 0)
			{
				using (var context = geometry.Open())
				{
					context.BeginFigure(list[0], true, isClosed);
					context.PolyLineTo(list.Skip(1).ToList(), isStroked, true);
				}
			}

			geometry.Freeze();
			return geometry;
		}

		/// <summary>Draws a line from each point to the next one.</summary>
		public static void DrawPolygonAsConnectedLines(this DrawingContext dc, Pen pen, IList<Point> points)
		{
			for (var i = 1; i < points.Count; i++)
				dc.DrawLine(pen, points[i - 1], points[i]);
		}

		#endregion

		#region colors and pens

		/// <summary>True when the brush paints nothing: no brush, zero opacity or a fully transparent solid color.</summary>
		public static bool IsTransparentBrush(this Brush brush)
		{
			return brush == null || brush.Opacity <= 0 || (brush is SolidColorBrush solid && solid.Color.A == 0);
		}

		public static DrawingColor ConvertColor(this Color color)
		{
			return DrawingColor.FromArgb(color.A, color.R, color.G, color.B);
		}

		public static Color ConvertColor(this DrawingColor color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		/// <summary>The named color with the same value, or the color itself when no color of that value has a name.</summary>
		public static DrawingColor CreateNamedColor(DrawingColor color)
		{
			foreach (KnownColor known in System.Enum.GetValues(typeof(KnownColor)))
			{
				var candidate = DrawingColor.FromKnownColor(known);
				if (!candidate.IsSystemColor && candidate.ToArgb() == color.ToArgb())
					return candidate;
			}

			return color;
		}

		public static DashStyle ConvertDashStyle(DrawingDashStyle dashStyle)
		{
			switch (dashStyle)
			{
				case DrawingDashStyle.Dash:
					return DashStyles.Dash;
				case DrawingDashStyle.Dot:
					return DashStyles.Dot;
				case DrawingDashStyle.DashDot:
					return DashStyles.DashDot;
				case DrawingDashStyle.DashDotDot:
					return DashStyles.DashDotDot;
				default:
					return DashStyles.Solid;
			}
		}

		#endregion

		#region parsing

		/// <summary>Reads a point written in the invariant culture, e.g. "1.5,2".</summary>
		public static Point ParsePoint(string text)
		{
			var values = ParseNumbers(text, 2);
			return new Point(values[0], values[1]);
		}

		public static Point3D ParsePoint3D(string text)
		{
			var values = ParseNumbers(text, 3);
			return new Point3D(values[0], values[1], values[2]);
		}

		public static Vector3D ParseVector3D(string text)
		{
			var values = ParseNumbers(text, 3);
			return new Vector3D(values[0], values[1], values[2]);
		}

		/// <summary>The rectangle from its invariant text form ("x, y, width, height").</summary>
		public static Rect ParseRect(this string text)
		{
			var values = ParseNumbers(text, 4);
			return new Rect(values[0], values[1], values[2], values[3]);
		}

		private static double[] ParseNumbers(string text, int count)
		{
			var parts = (text ?? string.Empty).Split(new[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != count)
				throw new System.FormatException($"\"{text}\" does not hold {count} numbers.");

			return parts.Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
		}

		#endregion

		#region rectangles, bitmaps and the visual tree

		public static Point GetCenter(this Rect rect)
		{
			return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
		}

		public static System.Drawing.PointF ConvertPoint(this Point point)
		{
			return new System.Drawing.PointF((float)point.X, (float)point.Y);
		}

		public static Point ConvertPoint(this System.Drawing.PointF point)
		{
			return new Point(point.X, point.Y);
		}

		public static System.Drawing.RectangleF ConvertRect(this Rect rect)
		{
			return new System.Drawing.RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
		}

		/// <summary>Renders the drawing, scaled to fill <paramref name="width"/> x <paramref name="height"/> pixels, into a bitmap.</summary>
		public static BitmapSource ToBitmap(this Drawing drawing, int width, int height, double dpiX, double dpiY)
		{
			var visual = new DrawingVisual();
			using (var dc = visual.RenderOpen())
			{
				var bounds = drawing.Bounds;
				if (!bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0)
				{
					dc.PushTransform(new ScaleTransform(width * 96.0 / dpiX / bounds.Width, height * 96.0 / dpiY / bounds.Height));
					dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
				}
				dc.DrawDrawing(drawing);
			}

			var bitmap = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), dpiX, dpiY, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>The bitmap in the file format of the encoder.</summary>
		public static Zenlelio.WELVIREL.PiWeb.Common.IO.ChunkedMemoryBuffer EncodeBitmap(this BitmapSource bitmap, BitmapEncoder encoder)
		{
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var stream = new System.IO.MemoryStream())
			{
				encoder.Save(stream);
				return new Zenlelio.WELVIREL.PiWeb.Common.IO.ChunkedMemoryBuffer(stream.ToArray());
			}
		}

		/// <summary>The point, given in the visual's coordinates, in screen coordinates.</summary>
		public static Point TransformToScreen(this Visual visual, Point point)
		{
			return visual.PointToScreen(point);
		}

		/// <summary>The nearest ancestor of type <typeparamref name="T"/> in the visual tree, or null.</summary>
		public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			var parent = element == null ? null : VisualTreeHelper.GetParent(element);
			while (parent != null && !(parent is T))
				parent = VisualTreeHelper.GetParent(parent);
			return parent as T;
		}

		/// <summary>The first element of the visual tree below <paramref name="root"/> (depth first, the root itself first) that
		/// <paramref name="match"/> accepts, or null.</summary>
		public static DependencyObject FindMatchInVisualTree(this DependencyObject root, System.Func<DependencyObject, bool> match)
		{
			if (root == null)
				return null;
			if (match(root))
				return root;

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			{
				var found = FindMatchInVisualTree(VisualTreeHelper.GetChild(root, i), match);
				if (found != null)
					return found;
			}

			return null;
		}

		/// <summary>Raises the routed event on the element, when it is one that routed events reach (UIElement, ContentElement,
		/// UIElement3D).</summary>
		public static void RaiseEvent(this DependencyObject element, RoutedEventArgs e)
		{
			switch (element)
			{
				case UIElement uiElement:
					uiElement.RaiseEvent(e);
					break;
				case ContentElement contentElement:
					contentElement.RaiseEvent(e);
					break;
				case UIElement3D uiElement3D:
					uiElement3D.RaiseEvent(e);
					break;
			}
		}

		#endregion
	}
}
