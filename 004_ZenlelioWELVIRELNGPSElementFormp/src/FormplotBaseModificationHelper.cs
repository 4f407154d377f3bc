/*
 * Defines two value types for directed geometry built on formplot points. DirPoint carries a 3D
 * position and direction, a type, an optional source point with its state, a tolerance usage and a
 * deviation, plus mutable deviation and flags. Its equality and hash look only at type, direction
 * and position. DirLine pairs two DirPoints as an ordered start and end and compares them through
 * DirPoint equality.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public struct DirPoint<TPoint, TGeometry> where TPoint : Point<TPoint, TGeometry>, new() where TGeometry : Geometry, new()
    {
        /// <summary>
        /// Chains to the position/direction constructor for defaults, then overwrites every field
        /// with the given values.
        /// </summary>
        public DirPoint(Point3D position, Vector3D direction, TPoint value, double deviation, double toleranceUsage, DirPointType type) : this(position, direction)
        {
            Type = type;
            Position = position;
            Direction = direction;
            // Status is the source point's State as an int, or 0 when no point is given.
            Status = (int?)value?.State ?? 0;
            ToleranceUsage = toleranceUsage;
            Value = value;
            Deviation = deviation;
            Flags = DirPointFlags.None;
        }

        /// <summary>
        /// Direction is the zero vector, so such a point carries no orientation.
        /// </summary>
        public DirPoint(Point3D position) : this(position, new Vector3D())
        {
        }

        public DirPoint(Point3D position, Vector3D direction)
        {
            Position = position;
            Direction = direction;

            Type = DirPointType.None;
            Status = 0;
            ToleranceUsage = 0;
            Value = null;
            Deviation = 0;
            Flags = DirPointFlags.None;
        }

        public readonly Point3D Position;
        public readonly Vector3D Direction;
        public readonly double ToleranceUsage;

        public readonly DirPointType Type;
        public readonly int Status;
        public readonly TPoint Value;

        /// <summary>
        /// Deviation and Flags can change after construction; equality ignores them, so changing
        /// them never alters equality or the hash.
        /// </summary>
        public double Deviation;
        public DirPointFlags Flags;

        /// <summary>
        /// Origin position, zero direction, type None, no value.
        /// </summary>
        public static readonly DirPoint<TPoint, TGeometry> Empty = new DirPoint<TPoint, TGeometry>(new Point3D(), new Vector3D());

        /// <summary>
        /// Two points at the same position and direction with the same type are equal even if their
        /// Value, Status, ToleranceUsage, Deviation or Flags differ.
        /// </summary>
        private static bool Equals(DirPoint<TPoint, TGeometry> p1, DirPoint<TPoint, TGeometry> p2)
        {
            return p1.Type == p2.Type && p1.Direction == p2.Direction && p1.Position == p2.Position;
        }

        public static bool operator ==(DirPoint<TPoint, TGeometry> p1, DirPoint<TPoint, TGeometry> p2)
        {
            return Equals(p1, p2);
        }

        public static bool operator !=(DirPoint<TPoint, TGeometry> p1, DirPoint<TPoint, TGeometry> p2)
        {
            return !Equals(p1, p2);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as equality, so equal points always hash alike.
            return Position.GetHashCode() ^ Direction.GetHashCode() ^ Type.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or any other type yields false.
            if (obj is DirPoint<TPoint, TGeometry>)
            {
                var p = (DirPoint<TPoint, TGeometry>)obj;
                return Equals(this, p);
            }
            return false;
        }
    }

    public struct DirLine<TPoint, TGeometry>
        where TPoint : Point<TPoint, TGeometry>, new()
        where TGeometry : Geometry, new()
    {
        public DirLine(DirPoint<TPoint, TGeometry> start, DirPoint<TPoint, TGeometry> end)
        {
            Start = start;
            End = end;
        }

        public DirPoint<TPoint, TGeometry> Start { get; }
        public DirPoint<TPoint, TGeometry> End { get; }

        public static readonly DirLine<TPoint, TGeometry> Empty = new DirLine<TPoint, TGeometry>(DirPoint<TPoint, TGeometry>.Empty, DirPoint<TPoint, TGeometry>.Empty);

        public override int GetHashCode()
        {
            // XOR is symmetric, so a line and its reverse hash alike even though they are not
            // equal.
            return Start.GetHashCode() ^ End.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is DirLine<TPoint, TGeometry>)
            {
                DirLine<TPoint, TGeometry> line = (DirLine<TPoint, TGeometry>)obj;
                // Comparison is ordered: start must match start and end must match end.
                if (line.Start.Equals(Start))
                {
                    return line.End.Equals(End);
                }
            }
            return false;
        }

        public static bool operator ==(DirLine<TPoint, TGeometry> d1, DirLine<TPoint, TGeometry> d2)
        {
            if (d1.Start.Equals(d2.Start))
            {
                return d1.End.Equals(d2.End);
            }
            return false;
        }

        /// <summary>
        /// Exact negation of the equality operator.
        /// </summary>
        public static bool operator !=(DirLine<TPoint, TGeometry> d1, DirLine<TPoint, TGeometry> d2)
        {
            if (d1.Start.Equals(d2.Start))
            {
                return !d1.End.Equals(d2.End);
            }
            return true;
        }
    }
}
