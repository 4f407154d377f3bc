using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.Globals
{
   /// <summary>
   /// Rectangle class with units.
   /// </summary>
   public struct UnitRect
   {
      #region Constants/Fields
      /// <summary>
      /// Millimetres per inch. Inch input is multiplied by it and inch output divided by it, so 2
      /// inch is stored as 50.8 mm.
      /// </summary>
      private const double FactorInchInMm = 25.4;

      /// <summary>Rectangle that represents an empty area.</summary>
      public static readonly UnitRect Empty = new UnitRect(Rect.Empty, PageUnit.Mm);

      /// <summary>
      /// The only state. It is always in millimetres whatever unit was passed in, and equality,
      /// hashing and every property read from it.
      /// </summary>
      private Rect _ValueAsMm;
      #endregion

      #region Constructor
      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="rect">Rectangle.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(Rect rect, PageUnit unit)
      {
         // The empty rectangle is stored unchanged. WPF does not allow setting X, Y, Width or
         // Height on an empty Rect, so scaling it would throw.
         if ((unit == PageUnit.Inch) && (!rect.IsEmpty))
         {
            // Every coordinate is scaled by the same factor. 1 x 2 x 3 x 4 inch becomes 25.4 x
            // 50.8 x 76.2 x 101.6 mm.
            rect.X *= FactorInchInMm;
            rect.Y *= FactorInchInMm;
            rect.Width *= FactorInchInMm;
            rect.Height *= FactorInchInMm;
         }

         // Millimetre input is stored as given. Any unit other than Inch is taken as millimetres.
         _ValueAsMm = rect;
      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="x">The X-axis value of the left side of the rectangle.</param>
      /// <param name="y">The Y-axis value of the top side of the rectangle.</param>
      /// <param name="width">The width of the rectangle.</param>
      /// <param name="height">The height of the rectangle.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(double x, double y, double width, double height, PageUnit unit)
         : this(new Rect(x, y, width, height), unit)
      {

      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="x">The X-axis value of the left side of the rectangle.</param>
      /// <param name="y">The Y-axis value of the top side of the rectangle.</param>
      /// <param name="width">The width of the rectangle.</param>
      /// <param name="height">The height of the rectangle.</param>
      public UnitRect( UnitValue x, UnitValue y, UnitValue width, UnitValue height )
         : this( new Rect( x.AsMm, y.AsMm, width.AsMm, height.AsMm ), PageUnit.Mm )
      {
      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="location">The point that specifies the location of the rectangle.</param>
      /// <param name="size">The size that specifies the width and height of the rectangle.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(Point location, Size size, PageUnit unit)
         : this(new Rect(location,size), unit)
      {

      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="location">The point that specifies the location of the rectangle.</param>
      /// <param name="size">The size that specifies the width and height of the rectangle.</param>
      public UnitRect( UnitPoint location, UnitSize size )
         : this( location.AsMm, size.AsMm, PageUnit.Mm )
      {
      }

      /// <summary>(Top Left,Bottom Right).</summary>
      /// <param name="point1">Left Top.</param>
      /// <param name="point2">Right Bottom.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(Point point1, Point point2, PageUnit unit)
          :this(new Rect(point1, point2),unit)
      {

      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="point1">The location of one corner of the rectangle.</param>
      /// <param name="point2">The location of the opposite corner of the rectangle.</param>
      public UnitRect( UnitPoint point1, UnitPoint point2 )
         : this( new Rect( point1.AsMm, point2.AsMm ), PageUnit.Mm )
      {
      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="point">The location of the top left corner of the rectangle.</param>
      /// <param name="vector">Offset to lower right corner, as a point.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(Point point, Vector vector, PageUnit unit)
         : this(point, point + vector, unit)
      {

      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="size">Size of the rectangle.</param>
      public UnitRect(UnitSize size)
         : this(new UnitPoint(0, 0, PageUnit.Mm), size)
      {
      }

      /// <summary>Initializes a new instance of <see cref="UnitRect" />.</summary>
      /// <param name="size">Size of the rectangle.</param>
      /// <param name="unit">Unit of rectangle.</param>
      public UnitRect(Size size, PageUnit unit)
         : this(new Point(0, 0), size, unit)
      {

      }
      #endregion

      #region Properties
      /// <summary>Position and size as inch.</summary>
      [Browsable(false)]
      public Rect AsInch
      {
         get
         {
            // Each coordinate is divided by 25.4, so a 50.8 mm width reads as 2 inch. The result
            // is a new Rect, and the stored value stays in millimetres.
            return new Rect( _ValueAsMm.Left / FactorInchInMm,   _ValueAsMm.Top / FactorInchInMm,
               _ValueAsMm.Width / FactorInchInMm, _ValueAsMm.Height / FactorInchInMm );
         }
      }

      /// <summary>Position and size as millimeter.</summary>
      [Browsable(false)]
      public Rect AsMm
      {
         get
         {
            // Rect is a value type, so callers get a copy and cannot change this rectangle through
            // it.
            return _ValueAsMm;
         }
      }

      /// <summary>Returns true if the rectangle is the empty rectangle.</summary>
      public Boolean IsEmpty
      {
         get
         {
            return _ValueAsMm.IsEmpty;
         }
      }

      /// <summary>The left corner of the rectangle.</summary>
      public UnitPoint Location
      {
         get
         {
            // Every part is returned in millimetres. A caller wanting inches converts through the
            // returned unit types.
            return new UnitPoint(_ValueAsMm.Location, PageUnit.Mm);
         }
      }

      /// <summary>The size of the rectangle.</summary>
      public UnitSize Size
      {
         get
         {
            return new UnitSize(_ValueAsMm.Size, PageUnit.Mm);
         }
      }

      /// <summary>The x-axis of the rectangle</summary>
      public UnitValue X
      {
         get
         {
            return new UnitValue(_ValueAsMm.X, PageUnit.Mm);            
         }
      }

      /// <summary>The y-axis of the rectangle</summary>
      public UnitValue Y
      {
         get
         {
            return new UnitValue(_ValueAsMm.Y, PageUnit.Mm);    
         }
      }

      /// <summary>The width of the rectangle</summary>
      public UnitValue Width
      {
         get
         {
            return new UnitValue(_ValueAsMm.Width, PageUnit.Mm);   
         }
      }

      /// <summary>The height of the rectangle</summary>
      public UnitValue Height
      {
         get
         {
            return new UnitValue(_ValueAsMm.Height, PageUnit.Mm);   
         }
      }

      /// <summary>The left side of the rectangle</summary>
      public UnitValue Left
      {
         get
         {
            return new UnitValue(_ValueAsMm.Left, PageUnit.Mm);   
         }
      }

      /// <summary>The top side of the rectangle</summary>
      public UnitValue Top
      {
         get
         {
            return new UnitValue(_ValueAsMm.Top, PageUnit.Mm);   
         }
      }

      /// <summary>The right side of the rectangle.</summary>
      public UnitValue Right
      {
         get
         {
            // Right is Left plus Width. WPF gives negative infinity for the empty rectangle, so
            // the empty case shows up here and in the other edges.
            return new UnitValue(_ValueAsMm.Right, PageUnit.Mm);   
         }
      }

      /// <summary>The bottom side of the rectangle.</summary>
      public UnitValue Bottom
      {
         get
         {
            return new UnitValue(_ValueAsMm.Bottom, PageUnit.Mm);   
         }
      }

      /// <summary>The top left corner of the rectangle.</summary>
      public UnitPoint TopLeft
      {
         get
         {
            return new UnitPoint(_ValueAsMm.TopLeft, PageUnit.Mm);
         }
      }

      /// <summary>The top right corner of the rectangle</summary>
      public UnitPoint TopRight
      {
         get
         {
            return new UnitPoint(_ValueAsMm.TopRight, PageUnit.Mm);
         }
      }

      /// <summary>The bottom left corner of the rectangle</summary>
      public UnitPoint BottomLeft
      {
         get
         {
            return new UnitPoint(_ValueAsMm.BottomLeft, PageUnit.Mm);
         }
      }

      /// <summary>The bottom right corner of the rectangle.</summary>
      public UnitPoint BottomRight
      {
         get
         {
            return new UnitPoint(_ValueAsMm.BottomRight, PageUnit.Mm);
         }
      }

      /// <summary>The center of the rectangle.</summary>
      public UnitPoint Center
      {
         get
         {
            // The empty check is needed because Left plus half of Width is infinity plus negative
            // infinity on the empty rectangle, which gives NaN. Left 10 and Width 20 give a centre
            // x of 20 mm.
            return _ValueAsMm.IsEmpty
               ? UnitPoint.Empty
               : new UnitPoint(_ValueAsMm.Left + _ValueAsMm.Width / 2, _ValueAsMm.Top + _ValueAsMm.Height / 2, PageUnit.Mm);
         }
      }
      #endregion

      #region Operator
      /// <summary>Compare two rectangles</summary>
      /// <param name="rect1">first rectangle</param>
      /// <param name="rect2">second rectangle</param>
      public static Boolean operator ==(UnitRect rect1, UnitRect rect2)
      {
         // Exact comparison of the millimetre coordinates, with no tolerance. This differs from
         // the equality of the single length type.
         return rect1._ValueAsMm == rect2._ValueAsMm;
      }

      /// <summary>Compare two rectangles</summary>
      /// <param name="rect1">first rectangle</param>
      /// <param name="rect2">second rectangle</param>
      public static Boolean operator !=(UnitRect rect1, UnitRect rect2)
      {
         return !(rect1 == rect2);
      }

      /// <summary>Compare two rectangles</summary>
      /// <param name="rect1">first rectangle</param>
      /// <param name="rect2">second rectangle</param>
      public static Boolean Equals(UnitRect rect1, UnitRect rect2)
      {
         return rect1._ValueAsMm.Equals(rect2._ValueAsMm);
      }

      /// <summary>Compare an object with this rectangle</summary>
      /// <param name="o">other rectangle</param>
      public override Boolean Equals(Object o)
      {
         // Only a boxed rectangle of this type can be equal. A plain boxed Rect returns false.
         if (o is UnitRect unitPoint)
         {
            return _ValueAsMm.Equals(unitPoint._ValueAsMm);
         }

         return false;
      }

      /// <summary>Compare a rectangle with this rectangle</summary>
      /// <param name="value">other rectangle.</param>
      public Boolean Equals(UnitRect value)
      {
         return _ValueAsMm.Equals(value._ValueAsMm);
      }

      /// <summary>Get the hascode of the rectangle.</summary>
      public override int GetHashCode()
      {
         // Hashes the same millimetre rectangle that equality compares.
         return _ValueAsMm.GetHashCode();
      }
      #endregion

      #region Methods
      /// <summary>Returns whether this rectangle contains the specified point.</summary>
      /// <param name="p">Point.</param>
      /// <param name="unit">Unit of the point.</param>
      public Boolean Contains(Point p, PageUnit unit)
      {
         // The point is converted to millimetres first, so a point in inches is tested against the
         // millimetre rectangle.
         return Contains(new UnitPoint(p, unit));
      }

      private Boolean Contains(UnitPoint unitPoint)
      {
         // WPF counts points on the edges as inside, and an empty rectangle contains nothing.
         return _ValueAsMm.Contains(unitPoint.AsMm);
      }
      #endregion
   }
}
