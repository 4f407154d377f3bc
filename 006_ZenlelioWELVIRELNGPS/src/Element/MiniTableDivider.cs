using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// A line drawn between two rows or two columns of a <see cref="MiniTable" />.
	/// </summary>
	public sealed class MiniTableDivider
	{
		/// <summary>
		/// The thin black line used between ordinary rows and columns.
		/// </summary>
		public static readonly MiniTableDivider Default = new MiniTableDivider(Colors.Black, DashStyles.Solid, 0.1);

		/// <param name="color">The colour of the line; black without one.</param>
		/// <param name="dashStyle">The dashes of the line; solid without one.</param>
		/// <param name="lineWidth">The width of the line in mm.</param>
		public MiniTableDivider(Color? color, DashStyle dashStyle, double lineWidth)
		{
			Color = color ?? Colors.Black;
			DashStyle = dashStyle ?? DashStyles.Solid;
			LineWidth = lineWidth;
		}

		public Color Color { get; }

		public DashStyle DashStyle { get; }

		public double LineWidth { get; }

		internal Pen CreatePen()
		{
			var pen = new Pen(new SolidColorBrush(Color), LineWidth) { DashStyle = DashStyle };
			pen.Freeze();
			return pen;
		}
	}
}
