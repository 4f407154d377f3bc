using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
    /// <summary>
    /// This class is used to define the appearance of the start and end point of a line, polyline or polylinesegment.
    /// </summary>
    public class LineCap : ISerializable
    {
        // LineCapType defines the shape of the cap. To simplify variable names, actions and code we simply name the variable xxxType
        #region Presets

         /// <summary>
         /// A line cap preset with a height of 2 millimeters and a width of 2 millimeters.
         /// </summary>
        public static readonly Size LineCapSize1 = new Size(2, 2);
        
        /// <summary>
        /// A line cap preset with a height of 2 millimeters and a width of 3 millimeters.
        /// </summary>
        public static readonly Size LineCapSize2 = new Size(2, 3);
        
        /// <summary>
        /// A line cap preset with a height of 2 millimeters and a width of 5 millimeters.
        /// </summary>
        public static readonly Size LineCapSize3 = new Size(2, 5);
        
        /// <summary>
        /// A line cap preset with a height of 3 millimeters and a width of 2 millimeters.
        /// </summary>
        public static readonly Size LineCapSize4 = new Size(3, 2);
        
        /// <summary>
        /// A line cap preset with a height of 3 millimeters and a width of 3 millimeters.
        /// </summary>
        public static readonly Size LineCapSize5 = new Size(3, 3);
        
        /// <summary>
        /// A line cap preset with a height of 3 millimeters and a width of 5 millimeters.
        /// </summary>
        public static readonly Size LineCapSize6 = new Size(3, 5);
        
        /// <summary>
        /// A line cap preset with a height of 5 millimeters and a width of 2 millimeters.
        /// </summary>
        public static readonly Size LineCapSize7 = new Size(5, 2);
        
        /// <summary>
        /// A line cap preset with a height of 5 millimeters and a width of 3 millimeters.
        /// </summary>
        public static readonly Size LineCapSize8 = new Size(5, 3);
        
        /// <summary>
        /// A line cap preset with a height of 5 millimeters and a width of 5 millimeters.
        /// </summary>
        public static readonly Size LineCapSize9 = new Size(5, 5);
        
        /// <summary>
        /// A line cap preset with a height of 3 millimeters and a width of 3 millimeters.
        /// </summary>
        public static readonly Size DefaultLineCapSize = LineCapSize5;

        /// <summary>
        /// All preset line cap sizes.
        /// </summary>
        public static readonly Size[] LineCapSizes = new Size[] { LineCapSize1, LineCapSize2, LineCapSize3, LineCapSize4, LineCapSize5, LineCapSize6, LineCapSize7, LineCapSize8, LineCapSize9 };

        /// <summary>
        /// A preset without any cap.
        /// </summary>
        public static readonly LineCap NoLineCap = new LineCap();

        /// <summary>
        /// A preset that describes an arrow LineCap.
        /// </summary>
        public static readonly LineCap ArrowLineCap = new LineCap {CapType = LineCapType.Arrow};

        /// <summary>
        /// A preset that describes a diamond LineCap.
        /// </summary>
        public static readonly LineCap DiamondLineCap = new LineCap {CapType = LineCapType.Diamond};

        /// <summary>
        /// A preset that describes a ellipse LineCap.
        /// </summary>
        public static readonly LineCap EllipseLineCap = new LineCap {CapType = LineCapType.Ellipse};

        /// <summary>
        /// A preset that describes a rectangle LineCap.
        /// </summary>
        public static readonly LineCap RectangleLineCap = new LineCap {CapType = LineCapType.Rectangle};

        /// <summary>
        /// A preset that describes a triangle LineCap.
        /// </summary>
        public static readonly LineCap TriangleLineCap = new LineCap {CapType = LineCapType.Triangle};

        /// <summary>
        /// A preset that describes a cosed semicirlce linecap.
        /// </summary>
        public static readonly LineCap ClosedSemicircleLineCap = new LineCap {CapType = LineCapType.ClosedSemicircle};

        #endregion

        /// <summary>
        /// Default ctor.
        /// </summary>
        public LineCap()
        {
            // These are the defaults that Serialize leaves out and Deserialize relies on.
            CapType = LineCapType.None;
            Size = DefaultLineCapSize;
            Filled = true;
        }



        /// <summary>
        /// Type of line cap. Generally describes the shape of the LineCap.
        /// </summary>
        public LineCapType CapType { get; set; }

        private double _Width;
        /// <summary>
        /// Width of the line cap in millimeters on a sheet.
        /// </summary>
        public double Width
        {
            get
            {
                return _Width;
            }
            set
            {
                // Values below 1, and NaN, are ignored without an error, and the old value stays.
                // The field is 0 until the constructor assigns the default size.
                if (value >= 1 && !value.IsEqualTo(_Width, 1e-12))
                {
                    _Width = value;
                }            
            }
        }

        private double _Height;
        /// <summary>
        /// Height of the line cap in millimeters on a sheet. 
        /// </summary>
        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (value >= 1 && !value.IsEqualTo(_Height, 1e-12))
                {
                    _Height = value;
                }    
            }
        }


        /// <summary>
        /// Size of the LineCap in millimeters on a sheet.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }


      
        /// <summary>
        /// Determines whether the geometry of the given line cap is filled. Only evaluates if line cap type needs to be filled.
        /// For example, the arrow cap needs to be filled and has to alter its size while scaling, so it's not suitable for ProjectPropertyBag.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Filled { get; set; }


        /// <summary>
        /// This method calculates the factor on which the linecap features are scaled on.
        /// </summary>
        /// <param name="penWidth">Width of the pen.</param>
        private static double CalcWidthScale(double penWidth)
        {
            const double MillimeterToDot = 0.5291666666666667;
            // For pen widths below MillimeterToDot the factor is MillimeterToDot / penWidth, so
            // penWidth times the factor never drops below MillimeterToDot. Example: 0.25 gives
            // about 2.117 and 2 gives 1. A width of 0 gives infinity, and 0 times that factor is
            // NaN.
            return Math.Max(1, MillimeterToDot / penWidth);
        }

        /// <summary>
        /// This method creates a deep copy of the given line cap.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public LineCap Clone()
        {
            return new LineCap { CapType = CapType, Filled = Filled, Size = Size };
        }




        #region General Methods


        /// <summary>
        /// This method draws a line with a start and an end line cap.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        /// <param name="pen">The pen to render the line.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null"/></param>
        /// <param name="endCap">The start line cap. may be <see langword="null"/></param>
        /// <param name="p1">The starting point of the line.</param>
        /// <param name="p2">The ending point of the line.</param>
        public static void DrawLineWithCap(DrawingContext dc, Pen pen, LineCap startCap, LineCap endCap, Point p1, Point p2)
        {
            DrawPolyLineWithCap(dc, pen, startCap, endCap, new[] { p1, p2 });
        }

        /// <summary>
        /// This method draws a polyline with a start and an end line cap.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        /// <param name="pen">The pen to render the line.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null"/></param>
        /// <param name="endCap">The start line cap. may be <see langword="null"/></param>
        /// <param name="points">The array of points that contain the polyline.</param>
        public static void DrawPolyLineWithCap(DrawingContext dc, Pen pen, LineCap startCap, LineCap endCap, params Point[] points)
        {
            DrawPolyLineWithCap(dc, pen, startCap, endCap, points.ToList());
        }

        /// <summary>
        /// This method draws a polyline with a start and an end line cap.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        /// <param name="pen">The pen to render the line.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null"/></param>
        /// <param name="endCap">The end line cap. may be <see langword="null"/></param>
        /// <param name="points">The list of points that contain the polyline.</param>
        public static void DrawPolyLineWithCap(DrawingContext dc, Pen pen, LineCap startCap, LineCap endCap, IList<Point> points)
        {
            // Compute Geometry
            Geometry g = CreatePolyLineGeometry(pen, startCap, endCap, points);

            // Draw line
            dc.DrawGeometry(null, pen, g);
            Pen originalPen = pen;
            if ((!ReferenceEquals(startCap, null) && !startCap.Filled) || (!ReferenceEquals(endCap, null) && !endCap.Filled))
            {
                // Outlined caps are stroked with the pen, and a dashed pen would break their
                // outline, so they get a solid, frozen copy. The caller's pen stays unchanged.
                // Filled caps use only the brush, so they need no copy.
                originalPen = pen.CloneCurrentValue();
                originalPen.DashStyle = DashStyles.Solid;
                originalPen.Freeze();    
            }

            // Compute LineCaps
            IList<Point> orderedPoints = new List<Point>(points);

            if (IsVisible(startCap))
            {                                
                DrawCap(dc, originalPen, startCap, orderedPoints[0], CalcDirection(orderedPoints));    
            }

            if (IsVisible(endCap))
            {            
                // The LINQ Reverse yields a reversed copy, so CalcDirection finds the outward
                // direction at the last point while orderedPoints keeps its order.
                DrawCap(dc, originalPen, endCap, orderedPoints[orderedPoints.Count -1], CalcDirection(orderedPoints.Reverse().ToList()));
            }
        }


        /// <summary>
        /// This method creates the geometry of a line.
        /// </summary>
        /// <param name="pen">The pen that contains the line's width.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="endCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="p1">The starting point of the line.</param>
        /// <param name="p2">The ending point of the line.</param>
        /// <returns>The line geometry.</returns>
        public static Geometry CreateLineGeometry(Pen pen, LineCap startCap, LineCap endCap, Point p1, Point p2)
        {
            return CreatePolyLineGeometry(pen, startCap, endCap, new[] { p1, p2 });
        }

        /// <summary>
        /// This method creates the geometry of a polyline.
        /// </summary>
        /// <param name="pen">The pen that contains the line's width.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="endCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="points">The polyline points.</param>
        /// <returns>The polyline geometry.</returns>
        public static Geometry CreatePolyLineGeometry(Pen pen, LineCap startCap, LineCap endCap, params Point[] points)
        {
            return CreatePolyLineGeometry(pen, startCap, endCap, points.ToList());
        }

        /// <summary>
        /// This method creates the geometry of a polyline.
        /// </summary>
        /// <param name="pen">The pen that contains the line's width.</param>
        /// <param name="startCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="endCap">The start line cap. may be <see langword="null" />.</param>
        /// <param name="points">The polyline points.</param>
        /// <returns>The polyline geometry.</returns>
        public static Geometry CreatePolyLineGeometry(Pen pen, LineCap startCap, LineCap endCap, IList<Point> points)
        {
            // The copy keeps the caller's list unchanged when its ends are moved. At least two
            // points are required, because index 1 is read below.
            IList<Point> orderedPoints = new List<Point>(points);

            // Moves the ends of the geometry inside.
            orderedPoints[0] = ShortenLine(pen.Thickness, startCap, orderedPoints[0], CalcDirection(orderedPoints));
            orderedPoints[orderedPoints.Count - 1] = ShortenLine(pen.Thickness, endCap, orderedPoints[orderedPoints.Count - 1], CalcDirection(orderedPoints.Reverse().ToList()));

            if (orderedPoints.Count <= 2)
            {
                return new LineGeometry(orderedPoints[0], orderedPoints[1]);
            }
            return WpfTools.CreatePolygonGeometry(false, true, orderedPoints);
        }

        /// <summary>
        /// This method creates the cap's geometry.
        /// </summary>
        /// <param name="pen">The pen that contains line width.</param>
        /// <param name="startCap">The start cap. may be <see langword="null" />.</param>
        /// <param name="endCap">The end cap. may be <see langword="null" />.</param>
        /// <param name="points">The polyline points that contain the start and end point of the cap geometry.</param>
        /// <returns>The cap geometry.</returns>
        public static Geometry CreateCapGeometry(Pen pen, LineCap startCap, LineCap endCap, IList<Point> points)
        {
            //Computes start and end LineCaps
            GeometryGroup gg = new GeometryGroup();     
            IList<Point> orderedPoints = new List<Point>(points);

            // With neither cap visible, the result is an empty group.
            if (IsVisible(startCap))
            {
                gg.Children.Add(CreateCapGeometry(pen, startCap, orderedPoints[0], CalcDirection(orderedPoints)));
            }

            if (IsVisible(endCap))
            {
                gg.Children.Add(CreateCapGeometry(pen, endCap, orderedPoints[orderedPoints.Count - 1], CalcDirection(orderedPoints.Reverse().ToList())));
            }

            return gg;

        }


        /// <summary>
        /// Returns the vector from the second point to the first point of the first segment with a
        /// nonzero length, so it points outward from the end at points[0]. Coincident leading
        /// points are skipped. With fewer than two points, or with all points equal, it returns (1,
        /// 0). Example: (0,0), (0,0), (10,0) gives (-10, 0).
        /// </summary>
        private static Vector CalcDirection(IList<Point> points)
        {            
            // Compute direction which is required for the caps
            Vector direction = new Vector(1, 0);
            if (points != null && points.Count > 1)
            {
                for (int i = 0; i < points.Count - 1; i++)
                {
                    Vector vector = points[i] - points[i + 1];
                    if (vector.Length.IsGreaterThan(0, 1e-12))
                    {
                        direction = vector;
                        break;
                    }
                }
            }
            return direction;
        }

        /// <summary>
        /// Pulls an end point back along the line so the stroke stops where the cap begins instead
        /// of showing through or past it. dir points outward from the line end and is not
        /// normalized. Its length is the length of the first non-empty segment, which limits how
        /// far the point may move. The offsets here must match the shifts in CreateCapGeometry, or
        /// the line and the cap no longer meet.
        /// </summary>
        private static Point ShortenLine(double penThickness, LineCap cap, Point pt, Vector dir)
        {
            // A null cap, a None cap and any filled cap without a case below leave pt unchanged.
            if (ReferenceEquals(cap, null))
            {
                return pt;
            }

            Point newPt = pt;
            Vector direction = new Vector(dir.X, dir.Y);
            direction.Normalize();
            // widthScale is the larger of the pen thickness and MillimeterToDot. It must be
            // computed the same way in CreateCapGeometry so that the shortening fits the cap.
            double widthScale = penThickness * CalcWidthScale(penThickness);
            // Height is the extent along the line and Width the extent across it, because the
            // shapes are built for direction (1, 0) and rotated afterwards.
            double height = cap.Size.Height * widthScale;
            double width = cap.Size.Width * widthScale; 
            switch (cap.CapType)
            {        
                case LineCapType.Arrow:                    
                    if (cap.Filled)
                    {                        
                        // For a filled arrow the tip stays at pt, and the line ends inside the
                        // arrow at the height less the pen thickness behind the tip. Example: pen
                        // 1 and size 3 x 3 give a height of 3, so the end moves back 2.
                        newPt = pt - direction * height + direction * penThickness;
                        // correct wrong dynamic cap and shorten line for cap to avoid wrong geometry                                                
                        if ((pt - newPt).Length.IsGreaterThan(dir.Length, 1e-12))
                        {
                            // pt - dir is the far end of the first non-empty segment. A pull-back
                            // longer than that segment therefore gives a zero-length first segment
                            // instead of a line reversed past the next point.
                            newPt = pt - dir; //force 0 length line
                        }                        
                    }
                    else
                    {
                        // For an outlined arrow, angle is the full opening angle between the two
                        // wings, in radians. A mitred stroke of thickness t reaches past the
                        // corner by (t / 2) / sin(angle / 2), so the line end moves back that far.
                        // Example: pen 1 and size 3 x 3 give wings (3, 1.5) and (3, -1.5), an
                        // angle of about 53.13 degrees and a pull-back of about 1.118. This branch
                        // does not limit the move to the segment length.
                        double angle = Math.Abs(Angle.Deg2Rad(Vector.AngleBetween(new Vector(height, width / 2), new Vector(height, -width / 2))));
                        const double bottomLineForDynamicLinePosition = 0.5D;
                        double anglePartDynamicBell = bottomLineForDynamicLinePosition * penThickness / Math.Sin(angle / 2);

                        // Avoid endless line if dynamic smaller than static part
                        if (!double.IsInfinity(anglePartDynamicBell))
                        {
                            newPt = pt - direction * (anglePartDynamicBell);   
                        }                        
                    }                    
                    break;
                case LineCapType.Diamond:
                case LineCapType.Ellipse:                    
                case LineCapType.Rectangle:  
                    if (!cap.Filled)
                    {                         
                        // Outlined diamonds, ellipses and rectangles are centered on pt, so the
                        // line stops at their near edge: half the height less half the pen.
                        // Example: height 3 and pen 1 move the end back 1. Filled ones cover the
                        // end and need no change.
                        newPt = pt - direction * 0.5 * height + direction * 0.5 * penThickness;

                        if ((pt - newPt).Length.IsGreaterThan(dir.Length, 1e-12))
                        {
                            newPt = pt - dir; //force 0 length line
                        }      
                    }
                    break;                    
                case LineCapType.ClosedSemicircle:
                    if (!cap.Filled)
                    {
                        // This is the same half-pen shift that outlined semicircles and triangles
                        // get in CreateCapGeometry. The fallback pt - dir below is measured from
                        // the shifted point. The semicircle reaches half its height back along the
                        // line.
                        pt = pt - direction * 0.5 * penThickness;
                        newPt = pt - direction * 0.5 * height + direction * 0.5 * penThickness;
                        if ((pt - newPt).Length.IsGreaterThan(dir.Length, 1e-12))
                        {
                            newPt = pt - dir; //force 0 length line
                        }      
                    }
                    break;
                case LineCapType.Triangle:
                    if (!cap.Filled)
                    {
                        pt = pt - direction * 0.5 * penThickness;
                        // The triangle's apex lies a full height back along the line, so the line
                        // stops there, less half the pen.
                        newPt = pt - direction * height + direction * 0.5 * penThickness;
                        if ((pt - newPt).Length.IsGreaterThan(dir.Length, 1e-12))
                        {
                            newPt = pt - dir; //force 0 length line
                        }      
                    }
                    break;                   
            }
            return newPt;
        }

        private static bool IsVisible(LineCap cap)
        {
            return !ReferenceEquals(cap, null) && cap.CapType != LineCapType.None;
        }

        /// <summary>
        /// Creates a geometry of a given cap construct and draws it in a <see cref="DrawingContext"/>.
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/> to draw in.</param>
        /// <param name="pen">The pen to draw the geometry with.</param>
        /// <param name="cap">The cap construct.</param>
        /// <param name="pt">The geometry's center point.</param>
        /// <param name="dir">The cap's direction vector.</param>
        private static void DrawCap(DrawingContext dc, Pen pen, LineCap cap, Point pt, Vector dir)
        {
            if (pen == null)
            {
                return;
            }

            Geometry g = CreateCapGeometry(pen, cap, pt, dir);
            if (g == null)
            {
                return;
            }

            // Filled caps are painted with the pen's brush and no outline. Outlined caps get the
            // pen and no fill.
            dc.DrawGeometry(cap.Filled ? pen.Brush : null, cap.Filled ? null : pen, g);
        }

        /// <summary>
        /// Builds the shape for a line end pointing along +x with its anchor at pt, then rotates it
        /// about pt into dir. Any shift of pt here must match the one in ShortenLine.
        /// </summary>
        private static Geometry CreateCapGeometry(Pen pen, LineCap cap, Point pt, Vector dir)
        {
            Geometry g = null;
            dir.Normalize();
            double widthScale = pen.Thickness * CalcWidthScale(pen.Thickness);
            double height = cap.Size.Height * widthScale;
            double width = cap.Size.Width * widthScale;

            switch (cap.CapType)
            {
                case LineCapType.Arrow:
                    if (!cap.Filled)
                    {
                        double angle = Math.Abs(Angle.Deg2Rad(Vector.AngleBetween(new Vector(height, width / 2), new Vector(height, -width/ 2))));
                        const double bottomLineForDynamicLinePosition = 0.5D;
                        double anglePartDynamicBell = bottomLineForDynamicLinePosition * pen.Thickness / Math.Sin(angle / 2);
                        //Move arrow type cap for different bell lengths
                        // Avoid endless line if dynamic smaller than static part
                        if (!double.IsInfinity(anglePartDynamicBell))
                        {
                            pt -= dir * (anglePartDynamicBell);   
                        }                        
                    }

                    // The tip is at pt, and the wings trail back by the height along the line and
                    // by width / 2 to either side.
                    g = WpfTools.CreatePolygonGeometry(cap.Filled, false, new[] { pt - new Vector(height, width / 2), pt, pt - new Vector(height, -width / 2)});
                    break;
                case LineCapType.Diamond:
                    g = WpfTools.CreatePolygonGeometry(true, false, new[] { pt - new Vector(height / 2, 0), pt - new Vector(0, width / 2), pt + new Vector(height / 2, 0), pt + new Vector(0, width / 2) });
                    break;
                case LineCapType.Ellipse:
                    // radiusX runs along the line and radiusY across it before the rotation.
                    g = new EllipseGeometry(pt, height / 2, width / 2);
                    break;
                case LineCapType.Rectangle:
                    g = new RectangleGeometry(new Rect(pt.X - height / 2, pt.Y - width / 2, height, width));
                    break;
                case LineCapType.Triangle:                                       
                    if (!cap.Filled)
                    {
                        pt -= dir * 0.5 * pen.Thickness;
                    }
                    // The base lies across the line end at pt, and the apex sits a full height
                    // back along the line.
                    g = WpfTools.CreatePolygonGeometry(true, false, new[] { pt - new Vector(height, 0), pt - new Vector(0, width / 2), pt + new Vector(0, width / 2)});
                    break;
                case LineCapType.ClosedSemicircle:
                    if (!cap.Filled)
                    {
                        pt -= dir * 0.5 * pen.Thickness;
                    }
                    StreamGeometry sg = new StreamGeometry();
                    using (StreamGeometryContext ctx = sg.Open())
                    {                        
                        Point start = pt - new Vector(0, width / 2);
                        Point end = pt + new Vector(0, width / 2);
                        ctx.BeginFigure(start, true, true);
                        // A large arc with radii of half the height and half the width joins the
                        // two ends of the flat side through pt. The figure is closed, so the flat
                        // side is part of the outline.
                        ctx.ArcTo(end, new Size(height / 2, width / 2), 0, true, SweepDirection.Counterclockwise, true, false);
                    }
                    g = sg;
                    break;
            }

            if (g != null)
            {
                // This is the angle in degrees from (1, 0) to dir, the unit RotateTransform takes.
                // Setting it on a wrapping group leaves the inner geometry's own Transform
                // untouched.
                double rotateAngle = Vector.AngleBetween(new Vector(1, 0), dir);
                g = new GeometryGroup { Children = { g } };
                g.Transform = new RotateTransform(rotateAngle, pt.X, pt.Y);
            }
            return g;
        }




        #endregion




        #region Overrides

        /// <summary>
        /// Equality test.
        /// </summary>
        public static bool operator ==(LineCap c1, LineCap c2)
        {
            bool rtn = ReferenceEquals(c1, c2);
            if (!rtn && !ReferenceEquals(c1, null) && !ReferenceEquals(c2, null))
            {

                // Caps of type None compare equal whatever their size and fill. All other caps
                // compare type, width and height within 1e-12, and fill.
                rtn = c1.CapType == c2.CapType &&
                      (c1.CapType == LineCapType.None || c1._Width.IsEqualTo(c2._Width, 1e-12) &&                      
                      c1._Height.IsEqualTo(c2._Height, 1e-12) &&                      
                      c1.Filled == c2.Filled);
            }
            return rtn;
        }

        /// <summary>
        /// Unequality test.
        /// </summary>
        public static bool operator !=(LineCap c1, LineCap c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Equality test.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool rtn = false;
            if (obj is LineCap)
            {
                // A null argument or another type gives false.
                rtn = this == (LineCap)obj;
            }
            return rtn;
        }

        /// <summary>
        /// Hash Value.
        /// </summary>
        public override int GetHashCode()
        {
            return CapType.GetHashCode()
                                  ^ ((Filled ? 2 : 4).GetHashCode() ^ Width.GetHashCode()) ^ Height.GetHashCode() ;
        }




        #endregion




        #region ISerializable Implementation

        /// <summary>
        /// Serializes the line cap informations
        /// to an given ISerializeWriter object.
        /// </summary>
        /// <param name="node">
        /// The node to write attributes and child nodes.
        /// </param>
        public void Serialize(IWritableNode node)
        {
            // Write LineCapType, if line cap is not none
            if (CapType != LineCapType.None)
            {
                // Only values that differ from those of a new LineCap are written. Deserialize
                // takes the rest from the constructor's defaults, so the 3 below must stay equal
                // to DefaultLineCapSize.
                node.WriteEnumElement(nameof(CapType), CapType);
            }

            if (!Filled)
            {
                node.WriteBooleanElement(nameof(Filled), Filled);
            }

            if (!_Width.IsEqualTo(3, 1e-12))
            {
                node.WriteDoubleElement(nameof(Width), Width);
            }

            if (!_Height.IsEqualTo(3, 1e-12))
            {
                node.WriteDoubleElement(nameof(Height), Height);
            }
        }

        /// <summary>
        /// Deserializes a line cap and sets all
        /// read informations.
        /// </summary>
        /// <param name="node">
        /// The node to read attributes and child nodes.
        /// </param>
        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case nameof(LineCap.CapType):
                    CapType = node.ReadEnumElement<LineCapType>();
                    return true;
                case nameof(LineCap.Filled):
                    Filled = node.ReadBooleanElement();
                    return true;
                case nameof(LineCap.Width):
                    // This writes the field directly, so the setter's rule of at least 1 is not
                    // applied to loaded values.
                    _Width = node.ReadDoubleElement();
                    return true;
                case nameof(LineCap.Height):
                    _Height = node.ReadDoubleElement();
                    return true;
            }

            return false;
        }



        #endregion
    }
}
