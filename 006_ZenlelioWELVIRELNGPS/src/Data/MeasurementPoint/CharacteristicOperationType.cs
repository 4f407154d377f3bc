/*
 * Kinds of operations a characteristic can be built from; None is zero, so it is the default.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
	public enum CharacteristicOperationType {
		None,
		Angle,
		Circle,
		Corner,
		Intersection,
		Distance,
		Line,
		CenterPoint,
		Plane,
		ProjectionPoint,
		Symmetry,
		Reference,
		DistancePlane,
		DistancePointLine,
		DistancePointPlane,
		PosSquare,
		Profile,
		Worst,
		CirCurve
	}
}
