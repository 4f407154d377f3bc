/*
 * Plane geometry helpers on WPF points and vectors: point-to-line distances, the projection
 * parameter of a point onto a line, and two-line intersection; the two-point ProjectionLocation
 * builds a direction and defers to the vector form.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Globals;

using System;
using System.Windows;

/// <summary>
/// Math helper methods
/// </summary>
public static class MathHelper
{
    #region Public Methods and Operators

    public static double DistancePoint2BoundedLine(Point g1, Point g2, Point pt)
    {
        //g1 - start point of line
        //g2 - end point of line
        //pt - query point
        var q = pt - g1;
        var l = g2 - g1;
        var normL = l / l.Length;
        var proj = Vector.Multiply(normL, q) * normL;
        var dD = Vector.Multiply(normL, q);
        var D = Vector.Multiply(normL, l);
        // dD is the distance along the line from g1 to the perpendicular foot and D the line
        // length, so only feet on the segment get a distance; others give double.MaxValue.
        if (dD.IsGreaterThanOrEqualTo(0) && dD.IsLessThanOrEqualTo(D))
        {
            return (q - proj).Length;
        }

        return double.MaxValue;
    }

    public static double DistancePoint2UnboundedLine(Point g1, Point g2, Point pt)
    {
        //g1 - start point of line
        //g2 - end point of line
        //pt - query point
        var q = pt - g1;
        var l = g2 - g1;
        var normL = l / l.Length;
        var proj = Vector.Multiply(normL, q) * normL;
        var dD = Vector.Multiply(normL, q);
        var D = Vector.Multiply(normL, l);
        // Sign is -1 while the foot lies before g2: g1 (0,0), g2 (2,0), pt (1,3) gives -3.
        var sign = dD.IsLessThan(D) ? -1 : 1;
        return sign * (q - proj).Length;
    }

    public static double ProjectionLocation(Point q0, Point q1, Point p)
    {
        var m = new Vector(q1.X - q0.X, q1.Y - q0.Y);
        return ProjectionLocation(q0, m, p);
    }

    public static double ProjectionLocation(Point q, Vector m, Point p)
    {
        // t places the foot at q + t·m: q (0,0), m (4,0), p (1,5) gives 4/16 = 0.25.
        return Vector.Multiply(new Vector(p.X - q.X, p.Y - q.Y), m) / Vector.Multiply(m, m);
    }

    public static Point ProjectionLocationPoint(Point q, Vector m, Point p)
    {
        return q + m * ProjectionLocation(q, m, p);
    }

    public static bool IntersectionPoint_Line_Line(Point r1, Vector a1, Point r2, Vector a2, out Point result)
    {
        bool vecToOneOther = false;

        if (!Vector.AngleBetween(a1, a2).IsEqualTo(0))
        {
            result = r1 + a1 * (((r2.Y - r1.Y) * a2.X - (r2.X - r1.X) * a2.Y) / (a1.Y * a2.X - a1.X * a2.Y));
            vecToOneOther = true;
        }
        else
        {
            result = new Point(double.NaN, double.NaN);
        }

        return vecToOneOther;
    }
    #endregion
}
