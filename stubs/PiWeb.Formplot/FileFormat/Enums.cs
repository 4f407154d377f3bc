// Stand-in for the outside enumerations of Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat: plot types, segment types,
// point states, tolerance types and projection axes.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public enum FormplotTypes
	{
		None,
		Roundness,
		Flatness,
		CurveProfile,
		Straightness,
		Cylindricity,
		BorePattern,
		CircleInProfile,
		Fillet,
		FlushGap,
		Fourier,
		Pitch,
		Defect,
		Angle
	}

	public enum SegmentTypes
	{
		None,
		Actual,
		Nominal,
		Line,
		Circle,
		CylinderLine,
		Axis,
		Point,
		PointCloud,
		ActualProfile,
		NominalProfile,
		GapReferenceOfMeasureProfile,
		GapReferenceOfReferenceProfile,
		MeasureMasterPlaneB,
		ReferenceMasterPlaneA,
		Actual_ProfileActual_Flush_GapActual_Data,
		Actual_ProfileActual_Flush_GapNominal_Data,
		Actual_ProfileNominal_Flush_GapActual_Data,
		Actual_ProfileNominal_Flush_GapNominal_Data
	}

	/// <summary>
	/// Flags of a measured point. Zero (None, Normal, Valid) is a plain valid point; the other names that share a value
	/// are the spellings the callers use for the same flag.
	/// </summary>
	[Flags]
	public enum PointState
	{
		None = 0,
		Normal = 0,
		Valid = 0,
		Invalid = 1 << 0,
		Outlier = 1 << 1,
		PotentialOutlier = 1 << 2,
		Overlap = 1 << 3,
		Overlapped = Overlap,
		TiltedForce = 1 << 4,
		HasTiltedPoint = TiltedForce,
		TiltedAcceleration = 1 << 5,
		HasOpticallyTiltedPoint = TiltedAcceleration,
		EvaluationRange = 1 << 7,
		Duplicate = 1 << 8,
		Duplicated = Duplicate,
		IgnoreGroove1 = 1 << 9,
		IgnoreGroove2 = 1 << 10,
		AirScanning = 1 << 11,
		Gap = 1 << 12
	}

	/// <summary>
	/// The shape of a tolerance zone; the names that share a value are the spellings the callers use.
	/// </summary>
	public enum ToleranceType
	{
		None = 0,
		UpperLower = 1,
		LinearTolerance = UpperLower,
		Circular = 2,
		Circle = Circular,
		CircularTolerance = Circular,
		Rectangle = 3,
		RectangleTolerance = Rectangle,
		Spatial = 4,
		SpatialTolerance = Spatial
	}

	public enum ProjectionAxis
	{
		None,
		XAxis,
		YAxis,
		ZAxis
	}

	public enum FlushPointConnectionType
	{
		Orthogonal
	}
}
