// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Tolerance: the tolerance of a plot,
// a segment point or a defect (upper/lower, circular, rectangular or spatial zone, warning level).
namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public sealed class Tolerance
	{
		public Tolerance()
		{
		}

		public Tolerance( double? lower, double? upper )
		{
			Lower = lower;
			Upper = upper;
		}

		public double? Lower { get; set; }
		public double? Upper { get; set; }

		/// <summary>
		/// The warning limit as a fraction of the tolerance (for example 0.75).
		/// </summary>
		public double? WarningLevel { get; set; }

		public double? CircularToleranceRadius { get; set; }
		public double? RectangleToleranceWidth { get; set; }
		public double? RectangleToleranceHeight { get; set; }
		public Vector SpatialTolerance { get; set; }

		/// <summary>
		/// The kind of zone, derived from the values that are set.
		/// </summary>
		public ToleranceType ToleranceType
		{
			get
			{
				if( SpatialTolerance != null )
					return ToleranceType.Spatial;
				if( RectangleToleranceWidth.HasValue || RectangleToleranceHeight.HasValue )
					return ToleranceType.Rectangle;
				if( CircularToleranceRadius.HasValue )
					return ToleranceType.Circular;
				if( Lower.HasValue || Upper.HasValue )
					return ToleranceType.UpperLower;
				return ToleranceType.None;
			}
		}

		public bool IsEmpty => ToleranceType == ToleranceType.None;

		public Tolerance Clone() => new Tolerance( Lower, Upper )
		{
			WarningLevel = WarningLevel,
			CircularToleranceRadius = CircularToleranceRadius,
			RectangleToleranceWidth = RectangleToleranceWidth,
			RectangleToleranceHeight = RectangleToleranceHeight,
			SpatialTolerance = SpatialTolerance?.Clone()
		};
	}
}
