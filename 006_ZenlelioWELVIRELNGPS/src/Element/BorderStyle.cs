namespace Zenlelio.WELVIREL.NGPS.Element
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using Zenlelio.WELVIREL.PiWeb.Common.Localization;
  using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
  using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
  using Zenlelio.WELVIREL.NGPS.Property.ViewModels;

  /// <summary>
  /// Border style information.
  /// </summary>
  [ResourceSerializable(typeof(BorderStyle), "Serialize", "Deserialize")]
  [EditorProperty(PresenterType = typeof(BorderStylePropertyViewModel))]
  public class BorderStyle
  {
    #region Private Fields

    /// <summary>
    /// Shared by every border built without an explicit pen, so Equals and serialization compare
    /// against this one instance's values.
    /// </summary>
    private static readonly PenStyle DefaultPen = new PenStyle(Brushes.Black, 0.1D);

    #endregion

    public static readonly BorderStyle DefaultBorder = new BorderStyle();

    #region Constructors

    /// <summary>
    /// Constructor for building default empty border.
    /// </summary>
    public BorderStyle() : this(BorderType.None)
    {
    }

    /// <summary>
    /// Constructor for building border with border type set and the default border pen.
    /// </summary>
    public BorderStyle(BorderType type) : this(type, DefaultPen)
    {
    }

    /// <summary>
    /// Constructor for building border with border type and border pen stlye.
    /// </summary>
    public BorderStyle(BorderType type, PenStyle pen)
    {
      Type = type;
      Pen = pen;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the border type.
    /// </summary>
    public BorderType Type { get; private set; }

    /// <summary>
    /// Gets the border pen style.
    /// </summary>
    public PenStyle Pen { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Render border including defining guide lines to specify border look.
    /// </summary>
    /// <param name="element">Element which bounding box will be used to define width and height of the border.</param>
    /// <param name="dc">Drawing context.</param>
    /// <param name="renderOptions">Render options.</param>
    public void Render(Element element, DrawingContext dc, ReportRenderOptions renderOptions)
    {
      Render(element.GetBounds(BoundsReference.Local), dc, renderOptions);
    }

    /// <summary>
    /// Render border including defining guide lines to specify border look.
    /// </summary>
    /// <param name="rect">Bounding box which specifies the dimension.</param>
    /// <param name="dc">Drawing context.</param>
    /// <param name="renderOptions">Render options.</param>
    public void Render(Rect rect, DrawingContext dc, ReportRenderOptions renderOptions)
    {
      // BorderType is used as flags; None draws nothing and pushes no guideline set, so no Pop is
      // needed.
      if (Type != BorderType.None)
      {
        // adapt rectangle to line width
        var offset = Pen.Width / 2.0;

        // create pen
        var pen = Pen.CreatePen();

        // apply guideline
        var guidelines = new GuidelineSet(new[] { rect.Left - offset, rect.Right - offset },
                                          new[] { rect.Top + offset, rect.Bottom + offset });
        // Guidelines snap the stroke to device pixels. Each guideline is shifted by half the pen
        // width, e.g. width 0.1 gives offset 0.05. This push must be matched by the Pop after
        // drawing.
        dc.PushGuidelineSet(guidelines);
        var geometry = new StreamGeometry();
        using (StreamGeometryContext context = geometry.Open())
        {
          // create rectangle if all borders are enabled
          if ((Type & BorderType.All) == BorderType.All)
          {
            // All four sides form one closed figure so the corners join without gaps.
            context.BeginFigure(rect.TopLeft, false, true);
            context.PolyLineTo(new[]
                               {
                                 rect.TopRight,
                                 rect.BottomRight,
                                 rect.BottomLeft
                               }, true, false);
          }
          else
          {
            // adapt rectangle for drawing otherwise we get ugly missing endpoint gaps
            var topLeft = rect.TopLeft;
            var topRight = rect.TopRight;
            var bottomRight = rect.BottomRight;
            var bottomLeft = rect.BottomLeft;

            // Only on screen are missing sides compensated: each edge next to an absent side is
            // pulled in by half the pen width so the drawn ends line up with the outer edge of the
            // neighbouring stroke.
            if (renderOptions == ReportRenderOptions.Display)
            {
              if ((Type & BorderType.Left) == BorderType.None)
              {
                topLeft.Offset(offset, 0.0);
                bottomLeft.Offset(offset, 0.0);
              }
              if ((Type & BorderType.Right) == BorderType.None)
              {
                topRight.Offset(-offset, 0.0);
                bottomRight.Offset(-offset, 0.0);
              }
              if ((Type & BorderType.Top) == BorderType.None)
              {
                topLeft.Offset(0.0, offset);
                topRight.Offset(0.0, offset);
              }
              if ((Type & BorderType.Bottom) == BorderType.None)
              {
                bottomLeft.Offset(0.0, -offset);
                bottomRight.Offset(0.0, -offset);
              }
            }

            // search start position for drawing
            var borders = new[]
                          {
                            BorderType.Top, BorderType.Right, BorderType.Bottom, BorderType.Left
                          };

            var points = new[]
                         {
                           topLeft, topRight, bottomRight, bottomLeft
                         };
            // Counts the leading sides that are present in Top, Right, Bottom, Left order. Drawing
            // starts after them, at the first absent side, so each run of present sides is one
            // continuous stroke. Example: Top|Right gives start 2, beginning at bottomRight. Start
            // is never 4 here, because all four sides take the closed branch above.
            var start = borders.TakeWhile(border => (Type & border) != BorderType.None).Count();

            // start drawing borders
            context.BeginFigure(points[start], false, false);

            for (var i = 0; i < 4; ++i)
            {
              // Segment i runs from points[start+i] to points[start+i+1] and belongs to
              // borders[start+i]; it is stroked only if that side is set.
              var includeBorder = borders[(start + i) % 4];
              var nextBorder = points[(start + i + 1) % 4];

              context.LineTo(nextBorder, (Type & includeBorder) != BorderType.None, false);
            }

            // One more unstroked move past the start point keeps the figure's end from meeting a
            // stroked segment, so no join is drawn there.
            context.LineTo(points[(start + 1) % 4], false, false);
          }
        }

        dc.DrawGeometry(null, pen, geometry);

        // end guideline
        dc.Pop();
      }
    }

    /// <summary>
    /// String representation.
    /// </summary>
    public override string ToString()
    {
      return new LocalizableEnumConverter(typeof(BorderType)).ConvertToString(Type);
    }

    public override bool Equals(object obj)
    {
      var other = obj as BorderStyle;
      if (other != null)
      {
        // Relies on PenStyle.Equals for value comparison; Pen must not be null.
        return Type.Equals(other.Type) && Pen.Equals(other.Pen);
      }

      return false;
    }

    public override int GetHashCode()
    {
      return Type.GetHashCode() ^
             Pen.GetHashCode();
    }

    /// <summary>
    /// Write pen style to template.
    /// </summary>
    public void Serialize(IWritableNode node)
    {
      node.WriteEnumElement("Type", Type);
      node.PushNode("PenStyle");
      Pen.Serialize(node);
      node.PopNode();
    }

    /// <summary>
    /// Create pen style from serialized data.
    /// </summary>
    public static BorderStyle Deserialize(IReadableNode rootNode)
    {
      // Missing elements fall back to no border with the default pen.
      var backgroundPen = new BorderStyle(BorderType.None);

      foreach (var node in rootNode.ReadNodes())
      {
        switch (node.Name)
        {
          case "PenStyle":
            backgroundPen.Pen = PenStyle.Deserialize(node);
            break;

          case "Type":
            // "All" is mapped by hand before the generic enum read is used for every other value.
            backgroundPen.Type = node.ReadStringElement() == "All" ? BorderType.All : node.ReadEnumElement<BorderType>();
            break;
        }
      }

      return backgroundPen;
    }

    #endregion
  }
}
