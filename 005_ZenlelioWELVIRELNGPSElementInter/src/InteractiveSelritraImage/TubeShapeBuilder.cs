/*
 * Builds a coloured tube mesh through the plot data's points. Build first registers tooltips, then
 * turns each entry of the position-and-direction map into a coloured point and passes it to
 * CreateTube. Points are de-duplicated by position and can be smoothed into a finely sampled cubic
 * Bezier path. A 12-sided ring is placed at the start with an end cap. Each later ring is that
 * ring projected along the segment onto the mitre plane at the next joint, and neighbouring rings
 * are joined by coloured side strips. The last point gets a second cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Color = System.Windows.Media.Color;
using Math = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class TubeShapeBuilder : ShapeBuilder
    {
        private readonly TubeVisualization _Visualization;
        private readonly RenderDevice _RenderDevice;
        private readonly MultiDictionary<Point3D, TooltipInformation> _Tooltips;

        public TubeShapeBuilder( TubeVisualization visualization, CadPlotDataHelper plotDataHelper, RenderDevice renderDevice, MultiDictionary<Point3D, TooltipInformation> tooltips = null ) : base( plotDataHelper )
        {
            _Visualization = visualization ?? throw new ArgumentNullException( nameof( visualization ) );
            _RenderDevice = renderDevice ?? throw new ArgumentNullException( nameof( renderDevice ) );
            _Tooltips = tooltips;
        }

        /// <summary>
        /// When the mode is not TrafficLight and the point has a tolerance usage, the usage is
        /// mapped through the colour scale. Otherwise, including when the usage is null, the
        /// point's status colour is used.
        /// </summary>
        public override Color GetColor( CadPlotDataHelper.CadPointDataItem point )
        {
            var usage = point.TolUsage;
            if ( ( _Visualization.ColorMode != InteractiveSelritraImageColorMode.TrafficLight ) && ( usage != null ) )
            {
                return _Visualization.ColorScale.GetWpfColor( (float) usage.Value );
            }
            return point.Status.GetColor();
        }

        /// <summary>
        /// Places n points evenly on a circle in the XY plane at z = 0. For example, with n = 12
        /// the step is 30 degrees, so for radius 1 point 3 is (0, 1, 0).
        /// </summary>
        private MeshResource CreateCircle( float radius, int n )
        {
            var result = new Position3[n];
            var angle = 2 * System.Math.PI / n;

            for ( int i = 0; i < n; i++ )
            {
                result[i] = new Position3( ( float ) ( radius * System.Math.Cos( angle * i ) ), ( float ) ( radius * System.Math.Sin( angle * i ) ), 0 );
            }

            return TriangulateCircle( result );
        }

        /// <summary>
        /// Fan triangulation from vertex 0 gives n - 2 triangles. For 12 points this is (0,1,2),
        /// (0,2,3) through (0,10,11), which is 30 indices.
        /// </summary>
        private MeshResource TriangulateCircle( Position3[] positions )
        {
            var indices = new int[( positions.Length - 2 ) * 3];

            for ( int i = 0; i < positions.Length - 2; i++ )
            {
                indices[i * 3] = 0;
                indices[i * 3 + 1] = i + 1;
                indices[i * 3 + 2] = i + 2;
            }

            return GeometryResourceBuilder.CreateMesh( positions, indices );
        }

        /// <summary>
        /// v1 points back and v2 points forward. Their sum is the bisector of the joint, and the
        /// cross product is perpendicular to both. A plane spanned by these two bisects the bend,
        /// so rings on both sides meet without a gap.
        /// </summary>
        private Plane3 CreateIntersectionPlane( Position3 pos, Direction3 toPrevious, Direction3 toNext )
        {
            var v1 = Math.Normalize( toPrevious );
            var v2 = Math.Normalize( toNext );

            // Straight (or fully reversed) directions give a zero cross product, so the plane is
            // taken perpendicular to the forward direction instead. At the last point the caller
            // passes the same direction twice, so this branch applies there.
            if ( ( v1 == v2 ) || ( v1 == -v2 ) )
            {
                return new Plane3( pos, v2 );
            }

            var sum = v1 + v2;
            var cross = Math.Cross( v1, v2 );

            return new Plane3( pos, Math.Normalize( sum ), Math.Normalize( cross ) );
        }

        /// <summary>
        /// Both rings must have the same count, at least 3. Ring 1 fills indices 0..n-1 and ring 2
        /// fills n..2n-1.
        /// </summary>
        private ColoredMeshResource CreateTubeSegment( Position3[] circle1, Position3[] circle2, Color4 c1, Color4 c2 )
        {
            if ( ( circle1.Length < 3 ) || ( circle1.Length != circle2.Length ) ) throw new ArgumentException( "Attempt to create tube segment from circles with invalid or different point count." );

            var n = circle1.Length;
            var positions = new Position3[2 * n];
            var normals = new Direction3[2 * n];
            var indices = new int[6 * n];
            var colors = new Color4[2 * n];

            for ( int i = 0; i < n; i++ )
            {
                var k = ( i + 1 ) % n;
                var j = ( i + n - 1 ) % n;

                positions[i] = circle1[i];
                positions[n + i] = circle2[i];
                // The normal is the sum of the vectors from both ring neighbours to the point. For
                // a convex ring this points outward from the centre. It is not normalized here.
                normals[i] = circle1[i] - circle1[j] + ( circle1[i] - circle1[k] );
                normals[n + i] = circle2[i] - circle2[j] + ( circle2[i] - circle2[k] );
            }

            // Each quad is two triangles, (i, k, k+n) and (i, k+n, i+n). With n = 12 the
            // wrap-around at i = 11 uses k = 0, giving (11, 0, 12) and (11, 12, 23).
            for ( int i = 0; i < n; i++ )
            {
                var k = ( i + 1 ) % n;

                indices[i * 6] = i;
                indices[i * 6 + 1] = k;
                indices[i * 6 + 2] = k + n;
                indices[i * 6 + 3] = i;
                indices[i * 6 + 4] = k + n;
                indices[i * 6 + 5] = i + n;
            }

            // Each ring carries a single colour. The strip between two rings blends from c1 to c2
            // along its length.
            for ( int i = 0; i < n; i++ )
            {
                colors[i] = c1;
                colors[i + n] = c2;
            }

            return GeometryResourceBuilder.CreateMesh( positions, normals, colors, indices );
        }

        /// <summary>
        /// The rotation turns +Z onto the direction d. The disc itself is drawn through the pushed
        /// translation and rotation, while the returned ring is those same points computed in world
        /// space to seed the first tube segment.
        /// </summary>
        private Position3[] CreateCap( IStaticShapeGroupBuilder<ColoredMeshResource> builder, Position3 p, Direction3 d, Color4 c, float radius, uint n )
        {
            var rotation = Math.Rotation( UnitDirection3.UnitDirectionZ, Math.Normalize( d ) );
            var translation = Math.Translation( p.X, p.Y, p.Z );

            var circle = CreateCircle( radius, ( int ) n );
            var circle3D = new Position3[(int)n];

            for ( int i = 0; i < n; i++ )
            {
                var p2 = rotation * circle.Positions[i];
                circle3D[i] = new Position3( p.X + p2.X, p.Y + p2.Y, p.Z + p2.Z );
            }

            // NewShape must come before the transforms are pushed, and both pops undo the two
            // pushes. This keeps the transforms from leaking into later segments.
            builder.NewShape();
            builder.PushApplyTransform( translation );
            builder.PushApplyTransform( rotation );

            builder.Add( GeometryResourceBuilder.AttachColors( circle, new[] { Enumerable.Repeat( c, ( int ) n ).ToArray() } ) );

            builder.PopTransform();
            builder.PopTransform();

            return circle3D;
        }

        private StaticShapeGroup[] CreateTube( IEnumerable<DrawingPoint> points, float radius )
        {
            var builder = StaticShapeGroup.Create<ColoredMeshResource>( _RenderDevice, true );
            uint n = 12;

            // Distinct compares DrawingPoint by position only, so a repeated position keeps its
            // first colour. Fewer than two distinct points produce no geometry.
            var pts = points.Distinct().ToArray();
            if ( pts.Length < 2 ) return Array.Empty<StaticShapeGroup>();

            if ( _Visualization.Smoothen ) pts = CubicBezier( pts ).ToArray();

            Position3[] previousCirclePos = null;

            for ( int i = 0; i < pts.Length; i++ )
            {
                if ( i == 0 )
                {
                    var p1 = pts[0].Pos.Convert();
                    var p2 = pts[1].Pos.Convert();

                    // The first point only creates the start cap. It faces the first segment
                    // direction, and its ring becomes the ring that later segments start from.
                    previousCirclePos = CreateCap( builder, p1, p2 - p1, pts[0].Color.Convert(), radius, n );
                }
                else
                {
                    var p1 = pts[i - 1].Pos.Convert();
                    var p2 = pts[i].Pos.Convert();
                    var c1 = pts[i - 1].Color.Convert();
                    var c2 = pts[i].Color.Convert();

                    if ( i == pts.Length - 1 )
                    {
                        CreateCap( builder, p2, p2 - p1, c2, radius, n );
                    }

                    // At the last point p3 equals p1, so the joint plane is perpendicular to the
                    // final segment and matches the end cap.
                    var p3 = ( i == pts.Length - 1 ) ? p1 : pts[i + 1].Pos.Convert();
                    var intersectionPlane = CreateIntersectionPlane( p2, p1 - p2, p3 - p2 );
                    // Moves each point of the previous ring along the segment direction until it
                    // lies on the joint plane, which forms the far ring of this segment.
                    var projectedPoints = intersectionPlane.Project( previousCirclePos, p2 - p1 );
                    var segment = CreateTubeSegment( previousCirclePos, projectedPoints, c1, c2 );

                    builder.NewShape();
                    builder.Add( segment );

                    // The projected ring becomes the start of the next segment, so neighbouring
                    // segments share exact vertex positions.
                    previousCirclePos = projectedPoints;
                }
            }

            return new[] { builder.ToShapeGroup() };
        }

        private StaticShapeGroup[] CreateGeometry( IEnumerable<DrawingPoint> points )
        {
            // The radius is never below 0.1. For example, a setting of 0.02 draws a 0.1 tube.
            var r = ( float ) System.Math.Max( 0.1, _Visualization.Radius );
            return CreateTube( points, r );
        }

        /// <summary>
        /// Adds one maximum-tolerance-usage tooltip per entry of the position map, keyed by that
        /// position. The entity is the tag cast to an inspection plan entity, or null if the tag is
        /// not one.
        /// </summary>
        private void CreateCharacteristicTooltipList()
        {
            if ( _Tooltips != null )
            {
                foreach ( var pair in PlotDataHelper.PosToMaxTolUsageMap )
                {
                    var entry = pair.Key;
                    _Tooltips?.Add( entry.Position, new TooltipInformation( TooltipInformationValue.MaximumToleranceUsage(), entry.Tag as IInspectionPlanEntity, pair.Value.DataItem ) );
                }
            }
        }

        /// <summary>
        /// Blends each channel linearly and truncates it to a byte, and the result is always
        /// opaque. For example, R from 0 to 255 at t = 0.5 gives 127.5, which becomes 127.
        /// </summary>
        private new Color Interpolate( Color a, Color b, double t )
        {
            double r = a.R + t * ( b.R - a.R );
            double g = a.G + t * ( b.G - a.G );
            double blue = a.B + t * ( b.B - a.B );

            return Color.FromRgb( ( byte ) r, ( byte ) g, ( byte ) blue );
        }

        /// <summary>
        /// Recursive midpoint subdivision. If the curve point at the middle parameter lies more
        /// than maxDist from the chord's midpoint, the method recurses into the left half, adds the
        /// middle point, then recurses into the right half. Points therefore come out in increasing
        /// t, and the endpoints are never added.
        /// </summary>
        private static void CreatePoints( Func<double, DrawingPoint> calc, double t1, double t2, DrawingPoint p1, DrawingPoint p2, double maxDist, IList<DrawingPoint> result )
        {
            double m = t1 + 0.5 * ( t2 - t1 );
            var p3 = calc( m );

            if ( ( p1.Pos + 0.5 * ( p2.Pos - p1.Pos ) - p3.Pos ).LengthSquared > maxDist * maxDist )
            {
                CreatePoints( calc, t1, m, p1, p3, maxDist, result );
                result.Add( p3 );
                CreatePoints( calc, m, t2, p3, p2, maxDist, result );
            }
        }

        private IList<DrawingPoint> CubicBezierSegment( DrawingPoint previous, DrawingPoint a, DrawingPoint b, DrawingPoint next, double maxDist )
        {
            // The tangent at each end averages the incoming and outgoing chords. Control points
            // sit Tension times the chord length along those tangents, so a Tension of 0 gives a
            // straight chord.
            var d = ( b.Pos - a.Pos ).Length;

            var r1 = ( 0.5 * ( b.Pos - a.Pos ) + 0.5 * ( a.Pos - previous.Pos ) );
            r1.Normalize();

            var r2 = ( 0.5 * ( next.Pos - b.Pos ) + 0.5 * ( b.Pos - a.Pos ) );
            r2.Normalize();

            var p1 = ( Vector3D ) ( a.Pos + r1 * d * _Visualization.Tension );
            var p2 = ( Vector3D ) ( b.Pos + r2 * d * -_Visualization.Tension );
            var p0 = ( Vector3D ) a.Pos;
            var p3 = ( Vector3D ) b.Pos;

            var result = new List<DrawingPoint>( 0 );
            // Each segment adds its own start point but not its end point. The next segment's
            // start (or the final Add in CubicBezier) supplies that end point, so no point appears
            // twice.
            result.Add( a );

            CreatePoints( t =>
            {
                // This is the expanded Bernstein form. t = 0 gives p0 (point a), and t = 1 sums to
                // p3 (point b).
                var pos = t * t * t * ( -1.0 * p0 + 3.0 * p1 - 3.0 * p2 + p3 ) + t * t * ( 3 * p0 - 6 * p1 + 3 * p2 ) + t * ( -3.0 * p0 + 3.0 * p1 ) + p0;
                var col = Interpolate( a.Color, b.Color, t );
                return new DrawingPoint( ( Point3D ) pos, col );
            }, 0, 1, a, b, maxDist, result );

            return result;
        }

        /// <summary>
        /// Axis-aligned bounds of the points. An empty sequence gives Rect3D.Empty.
        /// </summary>
        private static Rect3D GetBounds( IEnumerable<Point3D> points )
        {
            double? minX = null;
            double? minY = null;
            double? minZ = null;
            double? maxX = null;
            double? maxY = null;
            double? maxZ = null;

            foreach ( var point in points )
            {
                if ( ( minX == null ) || ( point.X < minX ) ) minX = point.X;
                if ( ( minY == null ) || ( point.Y < minY ) ) minY = point.Y;
                if ( ( minZ == null ) || ( point.Z < minZ ) ) minZ = point.Z;

                if ( ( maxX == null ) || ( point.X > maxX ) ) maxX = point.X;
                if ( ( maxY == null ) || ( point.Y > maxY ) ) maxY = point.Y;
                if ( ( maxZ == null ) || ( point.Z > maxZ ) ) maxZ = point.Z;
            }

            if ( minX == null ) return Rect3D.Empty;
            return new Rect3D( minX.Value, minY.Value, minZ.Value, maxX.Value - minX.Value, maxY.Value - minY.Value, maxZ.Value - minZ.Value );
        }

        private IList<DrawingPoint> CubicBezier( IList<DrawingPoint> points )
        {
            // Two points have no curvature to smooth, so they are returned unchanged.
            if ( points.Count < 3 ) return points;

            var bounds = GetBounds( points.Select( p => p.Pos ) );
            // The subdivision tolerance is one thousandth of the largest extent. For bounds of 200
            // × 50 × 10 it is 0.2.
            var dist = Math.Max( bounds.SizeX, bounds.SizeY, bounds.SizeZ ) / 1000;

            var dp = new List<DrawingPoint>();

            for ( int i = 0; i < points.Count - 1; i++ )
            {
                if ( i == 0 )
                {
                    // The first segment repeats point 0 as its predecessor, so the start tangent
                    // is the first chord. The last segment likewise repeats its end point as the
                    // successor.
                    dp.AddRange( CubicBezierSegment( points[0], points[0], points[1], points[2], dist ) );
                }
                else if ( i == points.Count - 2 )
                {
                    dp.AddRange( CubicBezierSegment( points[i - 1], points[i], points[i + 1], points[i + 1], dist ) );
                }
                else
                {
                    dp.AddRange( CubicBezierSegment( points[i - 1], points[i], points[i + 1], points[i + 2], dist ) );
                }
            }

            dp.Add( points.Last() );

            return dp;
        }

        public override IEnumerable<SceneGroup> Build()
        {
            // An empty or missing map yields no scene groups, and no tooltips are added.
            if ( PlotDataHelper.PosAndDirToMaxTolUsageMap == null || PlotDataHelper.PosAndDirToMaxTolUsageMap.Count == 0 ) return new SceneGroup[0];

            CreateCharacteristicTooltipList();

            return CreateGeometry( PlotDataHelper.PosAndDirToMaxTolUsageMap.Select( p => new DrawingPoint( p.Key.Position, GetColor( p.Value ) ) ) );
        }

        /// <summary>
        /// Equality and hash use only the position, which is what lets Distinct in CreateTube drop
        /// repeated positions.
        /// </summary>
        private struct DrawingPoint
        {
            public DrawingPoint( Point3D pos, Color color )
            {
                Pos = pos;
                Color = color;
            }

            public Point3D Pos { get; }

            public Color Color { get; }

            public override bool Equals( object obj )
            {
                if ( obj is DrawingPoint point )
                {
                    return Pos.Equals( point.Pos );
                }

                return false;
            }

            public override int GetHashCode()
            {
                return Pos.GetHashCode();
            }
        }

        /// <summary>
        /// A plane stored as a unit normal and an offset, so that dot(normal, x) = offset for every
        /// x on the plane.
        /// </summary>
        private class Plane3
        {
            private readonly UnitDirection3 _Normal;
            private readonly float _Offset;

            public Plane3( Position3 pos, UnitDirection3 d1, UnitDirection3 d2 )
            {
                // The normal of a plane spanned by two directions is their cross product.
                _Normal = Math.Normalize( Math.Cross( d1, d2 ) );
                _Offset = Math.Dot( _Normal, new Direction3( pos.X, pos.Y, pos.Z ) );
            }

            public Plane3( Position3 pos, UnitDirection3 normal )
            {
                _Normal = normal;
                _Offset = Math.Dot( normal, new Direction3( pos.X, pos.Y, pos.Z ) );
            }

            public Position3[] Project( Position3[] points, Direction3 direction )
            {
                var result = new Position3[points.Length];

                for ( int i = 0; i < points.Length; i++ )
                {
                    var point = points[i];
                    // Solves dot(normal, point + s·direction) = offset for s. For example, with
                    // normal (0,0,1), offset 5, point (1,0,0) and direction (0,0,2), s = 2.5 and
                    // the result is (1,0,5).
                    var s = ( _Offset - _Normal.Z * point.Z - _Normal.X * point.X - _Normal.Y * point.Y ) / ( _Normal.X * direction.X + _Normal.Y * direction.Y + _Normal.Z * direction.Z );
                    result[i] = point + s * direction;
                }

                return result;
            }
        }
    }
}
