namespace Zenlelio.WELVIREL.NGPS.Element
{
  using System;
  using System.ComponentModel;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Media;
  using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
  using Zenlelio.WELVIREL.PiWeb.Common.Util;
  using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
  using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
  using Zenlelio.WELVIREL.PiWeb.UI.Util;
  using Zenlelio.WELVIREL.NGPS.Property.ViewModels;

  /// <summary>
  /// Brush style information.
  /// </summary>
  [ResourceSerializable(typeof(BrushStyle), "Serialize", "Deserialize")]
  [EditorProperty(PresenterType = typeof(BrushStylePropertyViewModel))]
  public sealed class BrushStyle
  {
    #region Public Fields

    /// <summary>
    /// Default brush style.
    /// </summary>
    public static readonly BrushStyle DefaultBrush;

    #endregion

    #region Private Fields

    /// <summary>
    /// Drawing brush.
    /// </summary>
    private readonly Brush _Brush;

    /// <summary>
    /// Default brush.
    /// </summary>
    private static readonly Brush _DefaultBrush;

    #endregion

    #region Constructors

    /// <summary>
    /// Static constructor.
    /// </summary>
    static BrushStyle()
    {
      // Freezing makes the brush immutable and usable across threads, so the same instance can be
      // shared by every default style.
      _DefaultBrush = Brushes.Black;
      _DefaultBrush.Freeze();

      DefaultBrush = new BrushStyle();
    }

    /// <summary>
    /// Constructor for building default brush style.
    /// </summary>
    public BrushStyle()
    {
      // All default styles share the one frozen brush instance.
      _Brush = _DefaultBrush;
    }

    /// <summary>
    /// Constructor for building solid brush style.
    /// </summary>
    /// <param name="color">Solid brush used color.</param>
    public BrushStyle(SolidColorBrush color) : this(color.Color, 1.0)
    {
    }

    /// <summary>
    /// Constructor for building solid brush style.
    /// </summary>
    /// <param name="color">Solid brush used color.</param>
    /// <param name="opacity">Opacity of brush.</param>
    public BrushStyle(Color color, double opacity = 1.0)
    {
      // Opacity is clamped to 0..1; e.g. 1.5 becomes 1.0 and -0.2 becomes 0.0.
      _Brush = new SolidColorBrush(color)
               {
                 Opacity = Math.Max(0.0, Math.Min(1.0, opacity))
               };
      _Brush.Freeze();
    }

    /// <summary>
    /// Constructor for building linear gradient brush style. 
    /// </summary>
    /// <param name="first">First gradient used color.</param>
    /// <param name="second">Second gradient used color.</param>
    /// <param name="rotation">Linear gradient rotation.</param>
    /// <param name="opacity">Opacity of brush.</param>
    public BrushStyle(Color first, Color second, double rotation, double opacity)
    {
      // A horizontal gradient across the box; the rotation turns it around the box centre, so 90
      // gives a vertical gradient.
      _Brush = new LinearGradientBrush(first, second, new Point(0.0, 0.5), new Point(1.0, 0.5))
               {
                 MappingMode = BrushMappingMode.RelativeToBoundingBox,
                 RelativeTransform = new RotateTransform(rotation, 0.5, 0.5),
                 Opacity = Math.Max(0.0, Math.Min(1.0, opacity))
               };
      _Brush.Freeze();
    }

    /// <summary>
    /// Constructor for building linear gradient brush style.
    /// </summary>
    /// <param name="brush">Linear gradient brush.</param>
    public BrushStyle(LinearGradientBrush brush)
    {
      // Only the stops and end points are copied; any opacity or transform on the source brush is
      // dropped, so Opacity reads 1 and Rotation 0.
      _Brush = new LinearGradientBrush(brush.GradientStops, brush.StartPoint, brush.EndPoint)
               {
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
               };
      _Brush.Freeze();
    }

    /// <summary>
    /// Constructor for building radial gradient brush style.
    /// </summary>
    /// <param name="first">First gradient used color.</param>
    /// <param name="second">Second gradient used color.</param>
    /// <param name="origin">Radial gradient origin point.</param>
    /// <param name="opacity">Opacity of brush.</param>
    public BrushStyle(Color first, Color second, Point origin, double opacity)
    {
      // The origin is clamped into the unit box, since the mapping is relative to the bounding
      // box.
      var originX = Math.Max(0.0, Math.Min(1.0, origin.X));
      var originY = Math.Max(0.0, Math.Min(1.0, origin.Y));

      origin = new Point(originX, originY);

      // Berechnung für radiale Farbverläufe
      // http://www.tek-tips.com/faqs.cfm?fid=7616

      var w = 1.0 + 2.0 * Math.Abs(originX - 0.5);
      // The radius must reach the farthest corner from the origin. At origin (0.5, 0.5), w = h = 1
      // and r ≈ 0.707, the distance to a corner; at (0, 0), w = h = 2 and r ≈ 1.414.
      var h = 1.0 + 2.0 * Math.Abs(originY - 0.5);
      var r = 0.5 * Math.Sqrt(w * w + h * h);

      _Brush = new RadialGradientBrush(first, second)
               {
                 MappingMode = BrushMappingMode.RelativeToBoundingBox,
                 GradientOrigin = origin,
                 Center = origin,
                 RadiusX = r,
                 RadiusY = r,
                 Opacity = Math.Max(0.0, Math.Min(1.0, opacity))
               };
      _Brush.Freeze();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Source object.</param>
    public BrushStyle(BrushStyle other)
    {
      // The frozen brush is shared, not copied; freezing keeps this from leaking changes between
      // styles.
      _Brush = other._Brush;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Source object.</param>
    /// <param name="color">Replacement for first color property.</param>
    public BrushStyle(BrushStyle other, Color color)
    {
      // Always yields a solid brush; gradient settings of the source are dropped and only its
      // opacity is kept.
      _Brush = new SolidColorBrush(color)
               {
                 Opacity = other.Opacity
               };
      _Brush.Freeze();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Brush type of brush style.
    /// </summary>
    [I18NDescriptionAttribute("Type", typeof(BrushStyle))]
    public BrushType Type
    {
      get
      {
        if (_Brush is SolidColorBrush)
        {
          return BrushType.Solid;
        }
        if (_Brush is LinearGradientBrush)
        {
          return BrushType.LinearGradient;
        }
        // Any brush that is neither solid nor linear is reported as radial.
        return BrushType.RadialGradient;
      }
    }

    /// <summary>
    /// First brush color.
    /// </summary>
    [I18NDescriptionAttribute("FirstColor", typeof(BrushStyle))]
    public Color FirstColor
    {
      get
      {
        // For solid brushes both colors return the single color; gradients read the first and
        // second stop.
        return (_Brush as SolidColorBrush)?.Color ?? ((GradientBrush)_Brush).GradientStops[0].Color;
      }
    }

    /// <summary>
    /// Second brush color.
    /// </summary>
    [I18NDescriptionAttribute("SecondColor", typeof(BrushStyle))]
    public Color SecondColor
    {
      get
      {
        return (_Brush as SolidColorBrush)?.Color ?? ((GradientBrush)_Brush).GradientStops[1].Color;
      }
    }

    /// <summary>
    /// Rotation of gradient brush.
    /// </summary>
    [I18NDescriptionAttribute("Rotation", typeof(BrushStyle))]
    public double Rotation
    {
      get
      {
        return (_Brush.RelativeTransform as RotateTransform)?.Angle ?? 0;
      }
    }

    /// <summary>
    /// Origin of geometry.
    /// </summary>
    [Browsable(false)]
    [I18NDescriptionAttribute("Origin", typeof(BrushStyle))]
    public Point Origin
    {
      get
      {
        return (_Brush as RadialGradientBrush)?.GradientOrigin ?? new Point(0.5, 0.5);
      }
    }

    /// <summary>
    /// Opacity of used brush.
    /// </summary>
    [I18NDescriptionAttribute("Opacity", typeof(BrushStyle))]
    public double Opacity
    {
      get
      {
        return _Brush.Opacity;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Create brush from data.
    /// </summary>
    public Brush CreateBrush()
    {
      return _Brush;
    }

    /// <summary>
    /// Counts as transparent when the color is transparent or the opacity is zero or below, using a
    /// tolerant comparison.
    /// </summary>
    public bool IsSolidTransparentBrush()
    {
      return Type == BrushType.Solid && 
             (FirstColor == Colors.Transparent || Opacity.IsLessThanOrEqualTo(0.0));
    }

    public bool IsSolidWhiteBrush()
    {
      return Type == BrushType.Solid && FirstColor == Colors.White;
    }

    public override int GetHashCode()
    {
      // Must combine the same values Equals compares, so equal styles hash alike.
      return Type.GetHashCode() ^
             FirstColor.GetHashCode() ^
             SecondColor.GetHashCode() ^
             Rotation.GetHashCode() ^
             Origin.GetHashCode() ^
             Opacity.GetHashCode();
    }

    /// <summary>
    /// Overwritten equals method;
    /// </summary>
    /// <param name="obj">Other object.</param>
    public override bool Equals(object obj)
    {
      var other = obj as BrushStyle;
      if (other != null)
      {
        return other.Type.Equals(Type) &&
               other.FirstColor.Equals(FirstColor) &&
               other.SecondColor.Equals(SecondColor) &&
               other.Rotation.IsEqualTo(Rotation) &&
               other.Origin.Equals(Origin) &&
               other.Opacity.IsEqualTo(Opacity);
      }

      return false;
    }

    /// <summary>
    /// Write brush style to template.
    /// </summary>
    public void Serialize(IWritableNode node)
    {
      // create node brush style
      if (Type != BrushType.Solid)
      {
        node.WriteEnumElement("BrushType", Type);
      }
      if (FirstColor != Colors.Black)
      {
        node.WriteColorElement("FirstColor", FirstColor);
      }
      // A solid brush reports its one color as SecondColor as well, so writing it would be
      // redundant.
      if (SecondColor != Colors.Black && Type != BrushType.Solid) // only write color when brush type indicates a gradient brush
      {
        node.WriteColorElement("SecondColor", SecondColor);
      }
      if (Origin != new Point(0.5, 0.5))
      {
        node.WriteStringElement("GradientOrigin", Origin.ToString(CultureInfo.InvariantCulture));
      }
      if (!Math.Abs(Rotation).IsEqualTo(0))
      {
        node.WriteDoubleElement("Rotation", Rotation);
      }
      if (!Opacity.IsEqualTo(1.0))
      {
        node.WriteDoubleElement("Opacity", Opacity);
      }
    }

    /// <summary>
    /// Create brush style from serialized data.
    /// </summary>
    public static BrushStyle Deserialize(IReadableNode rootNode)
    {
      BrushType type = BrushType.Solid;
      Color firstColor = Colors.Black;
      Color secondColor = Colors.Black;
      double rotation = 0;
      double opacity = 1.0;
      Point gradientOrigin = new Point(0.5, 0.5);

      foreach (var node in rootNode.ReadNodes())
      {
        switch (node.Name)
        {
          case "BrushType":
            type = node.ReadEnumElement<BrushType>();
            break;

          case "FirstColor":
            firstColor = node.ReadColorElement();
            break;

          case "SecondColor":
            secondColor = node.ReadColorElement();
            break;

          case "GradientOrigin":
            gradientOrigin = WpfTools.ParsePoint(node.ReadStringElement());
            break;

          case "Rotation":
            // Rotation read back is clamped to 0..360; e.g. -45 becomes 0.
            rotation = Math.Max(0.0, Math.Min(360.0, node.ReadDoubleElement()));
            break;

          case "Opacity":
            // Opacity is not clamped here; the constructors clamp it.
            opacity = node.ReadDoubleElement();
            break;
        }
      }

      BrushStyle brushStyle = new BrushStyle();

      switch (type)
      {
        case BrushType.Solid:
          brushStyle = new BrushStyle(firstColor, opacity);
          break;
        case BrushType.LinearGradient:
          brushStyle = new BrushStyle(firstColor, secondColor, rotation, opacity);
          break;
        case BrushType.RadialGradient:
          brushStyle = new BrushStyle(firstColor, secondColor, gradientOrigin, opacity);
          break;
      }

      // Returns the shared default when the values match, so default styles keep one instance.
      if (Equals(brushStyle, DefaultBrush))
      {
        return DefaultBrush;
      }

      return brushStyle;
    }

    #endregion
  }
}
