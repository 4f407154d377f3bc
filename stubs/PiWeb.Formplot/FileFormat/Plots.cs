// Stand-in for the outside plot classes of Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat, one per form plot type.
namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public sealed class RoundnessPlot : Formplot<CirclePoint, CircleGeometry>
	{
		public RoundnessPlot() : base( FormplotTypes.Roundness )
		{
		}
	}

	public sealed class FlatnessPlot : Formplot<PlanePoint, PlaneGeometry>
	{
		public FlatnessPlot() : base( FormplotTypes.Flatness )
		{
		}
	}

	public sealed class StraightnessPlot : Formplot<LinePoint, LineGeometry>
	{
		public StraightnessPlot() : base( FormplotTypes.Straightness )
		{
		}
	}

	public sealed class CylindricityPlot : Formplot<CylinderPoint, CylinderGeometry>
	{
		public CylindricityPlot() : base( FormplotTypes.Cylindricity )
		{
		}
	}

	public sealed class CurveProfilePlot : Formplot<CurvePoint, CurveGeometry>
	{
		public CurveProfilePlot() : base( FormplotTypes.CurveProfile )
		{
		}
	}

	public sealed class BorePatternPlot : Formplot<CurvePoint, CurveGeometry>
	{
		public BorePatternPlot() : base( FormplotTypes.BorePattern )
		{
		}
	}

	public sealed class CircleInProfilePlot : Formplot<CircleInProfilePoint, CircleInProfileGeometry>
	{
		public CircleInProfilePlot() : base( FormplotTypes.CircleInProfile )
		{
		}
	}

	public sealed class FilletPlot : Formplot<FilletPoint, FilletGeometry>
	{
		public FilletPlot() : base( FormplotTypes.Fillet )
		{
		}
	}

	public sealed class FlushGapPlot : Formplot<FlushGapPoint, FlushGapGeometry>
	{
		public FlushGapPlot() : base( FormplotTypes.FlushGap )
		{
		}
	}

	public sealed class FourierPlot : Formplot<FourierPoint, EmptyGeometry>
	{
		public FourierPlot() : base( FormplotTypes.Fourier )
		{
		}
	}

	public sealed class PitchPlot : Formplot<PitchPoint, PitchGeometry>
	{
		public PitchPlot() : base( FormplotTypes.Pitch )
		{
		}
	}

	/// <summary>
	/// A plot without points; a property file (properties.prpx) is one.
	/// </summary>
	public sealed class EmptyPlot : Formplot<EmptyPoint, EmptyGeometry>
	{
		public EmptyPlot() : base( FormplotTypes.None )
		{
		}
	}

	/// <summary>
	/// The defects found in a volume (for example pores in a CT scan); each point is one defect.
	/// </summary>
	public sealed class DefectPlot : Formplot<Defect, DefectGeometry>
	{
		public DefectPlot() : base( FormplotTypes.Defect )
		{
		}
	}
}
