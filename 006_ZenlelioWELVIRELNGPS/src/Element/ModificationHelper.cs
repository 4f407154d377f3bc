using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Plot;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Globals;
using System.Windows.Media;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using System.Linq;
using CategorySelectionService = Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;

namespace Zenlelio.WELVIREL.NGPS.Element
{
  /// <summary>
  /// Helper to modify elements in the designer.
  /// </summary>
  public class ModificationHelper
  {
    #region #  public contants

    /// <summary>
    /// The color of the Element filling brush.
    /// </summary>
    public static readonly Color ModificationPreviewColor = SystemColors.GrayTextColor;

    /// <summary>
    /// The pen used for drawing modification guidelines.
    /// </summary>
    public static readonly Pen ModificationPreviewPen = new Pen(new SolidColorBrush(ModificationPreviewColor), 0.5).GetAsFrozen() as Pen;

    /// <summary>
    /// The brush used for drawing connectable elements.
    /// </summary>
    public static readonly SolidColorBrush ElementFillBrush = new SolidColorBrush(Colors.White) { Opacity = 0.8 }.GetAsFrozen() as SolidColorBrush;

    public static readonly string SelectionGroupCriteria = ResourceHelper.Get(typeof(Element), "Prop.SelectionGroup");

    public readonly static Brush DefaultBoundsBrush = new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)).GetAsFrozen() as Brush;

    public readonly static Brush HighlightBoundsBrush = new SolidColorBrush(Color.FromArgb(255, 135, 156, 177)).GetAsFrozen() as Brush;

    public class ConnectionPointInfo
    {
      public ConnectionPointInfo() { }

      public ConnectionPointInfo(ConnectionPoint pt, Element target)
      {
        this.ConnectionPoint = pt;
        this.TargetElement = target;
      }

      public ConnectionPoint ConnectionPoint;

      public Element TargetElement;
    }
    #endregion

    private static Pen _CachedPreviewPen;

    private Element _Element;

    /// <summary>
    /// Initializes a new instance of <see cref="ModificationHelper"/> class.
    /// </summary>
    /// <param name="element">The element to support with this instance.</param>
    public ModificationHelper(Element element)
    {
      _Element = element;
      this.SnapPolicy = SnapLinePolicy.SnapToAll;
    }

    #region #  constructor

    List<ModificationPoint> _ModificationPoints;

    Matrix _TransformMatrix = Matrix.Identity;
    #endregion

    /// <summary>
    /// Gets element for this instance.
    /// </summary>
    protected virtual Element Element
    {
      get { return _Element; }
    }

    /// <summary>
    /// Gets the ModificationHelper's SnapLines
    /// </summary>
    public virtual SnapLine[] SnapLines
    {
      get
      {
        // Pinned elements offer no snap targets, so other elements do not snap to them.
        if (Element.Pinned)
        {
          return new SnapLine[0];
        }

        // There are six lines: four bounds edges plus horizontal and vertical centre lines, all
        // taken from the global snap-line bounds.
        List<SnapLine> snapLines = new List<SnapLine>(6);

        Rect bounds = _Element.GlobalSnapLineBounds;
        snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
        snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
        snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
        snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));

        snapLines.Add(SnapLine.CreateCenterSnapLine(SnapLineOrientation.Horizontal, bounds));
        snapLines.Add(SnapLine.CreateCenterSnapLine(SnapLineOrientation.Vertical, bounds));
        return snapLines.ToArray();

      }
    }

    public SnapLinePolicy SnapPolicy { get; protected set; }

    #region #  protected properties

    /// <summary>
    /// Gets a collection of modification points that are available to this instance.
    /// </summary>
    public virtual IEnumerable<ModificationPoint> ModificationPoints
    {
      get
      {
        if (_ModificationPoints == null)
        {
          _ModificationPoints = new List<ModificationPoint>(10);

          // The order of the points is the order in which handles are offered: body first, then
          // rotation, then the eight size handles.
          if (this.Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
          {
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.ElementBody));
          }

          if (this.Element.Transform.IsTransformEnabled(AllowedTransformation.Rotation))
          {
            _ModificationPoints.Add(new RotatableModificationPoint(this.Element));
          }

          if (this.Element.Transform.IsTransformEnabled(AllowedTransformation.Size))
          {
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.Top));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.Bottom));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.Right));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.Left));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.TopLeft));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.TopRight));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.BottomLeft));
            _ModificationPoints.Add(new DefaultModificationPoint(this.Element, DefaultModificationPointType.BottomRight));
          }
        }
        // The list is built once from the transform permissions at first access, so later
        // permission changes are not reflected. Pinned is checked on every call, so pinning hides
        // the handles without discarding the cache.
        return Element.Pinned ? new ModificationPoint[0] : _ModificationPoints;
      }
    }

    /// <summary>
    /// Gets an collection of element selection criterias that are available to this instance.
    /// </summary>
    public virtual IEnumerable<ElementSelectionValue> ElementSelectionCriterias
    {
      get
      {
        List<ElementSelectionValue> list = new List<ElementSelectionValue>();

        ElementSelectionValue selectionGroupValue;

        if (!string.IsNullOrEmpty(this.Element.SelectionGroup))
        {
          object selectionGroup = this.Element.SelectionGroup;
          selectionGroupValue = new ElementSelectionValue(SelectionGroupCriteria, selectionGroup, this.Element.SelectionGroup, new[] { this.Element });
        }
        else
        {
          // Elements without a selection group share one DBNull key, so they group together under
          // the localized "Undefined" label.
          object selectionGroup = DBNull.Value;
          selectionGroupValue = new ElementSelectionValue(SelectionGroupCriteria, selectionGroup, ResourceHelper.Get<CategorySelectionService.Category>("Undefined"), new[] { this.Element }, null, 0);
        }
        list.Add(selectionGroupValue);

        list.AddRange(QdbDataProviderHelper.GetElementSelectionCriteria(this.Element.DataProvider, this.Element));
        
        return list;
      }
    }

    /// <summary>
    /// Gets an instance of <see cref="InplaceEditor"/> that allows editing of Element data in the designer. Return null if there is no InplaceEditor available.
    /// </summary>
    public virtual InplaceEditor InplaceEditor
    {
      get { return null; }
    }

    /// <summary>
    /// Gets a value determining if the AdvancedLayoutDesignerElement should draw its bounds while dragging
    /// </summary>
    public virtual bool BoundingRectVisible
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value determining if the shape of this instance may be changed while resizing.
    /// </summary>
    public virtual bool PreserveAspectRatio
    {
      get { return false; }
    }

    #endregion

    #region #  public methods

    /// <summary>
    /// Checks a value determining if this instance may be changed.
    /// </summary>
    /// <param name="modification">The Modification by which this instance may be changed.</param>
    /// <returns></returns>
    public virtual UndoRedoHint GetUndoRedoHint(Modification modification)
    {
      return UndoRedoHint.SingleElements;
    }

    /// <summary>
    /// Creates a <see cref="Modification"/> from specified arguments.
    /// </summary>
    /// <param name="point">The <see cref="ModificationPoint"/> which triggers this modification.</param>
    /// <param name="context">A list of <see cref="Element"/> instances that should be modified by this call.</param>
    /// <param name="locationDelta">The location for the action.</param>
    /// <param name="zoom">The zoom level of the <see cref="AdvancedLayoutDesigner"/> that calls this instance.</param>
    /// <returns></returns>
    public virtual Modification CreateModification(ModificationPoint point, Element[] context, Vector locationDelta, double zoom)
    {
      if (point == null)
      {
        return null;
      }

      DefaultModificationPoint basePoint = point as DefaultModificationPoint;
      if (basePoint != null)
      {
        return basePoint.CreateModification(locationDelta, context);
      }

      if (point is RotatableModificationPoint)
      {
        //consinder element transformations
        locationDelta = new Vector(Element.Transform.MirrorH ? locationDelta.X * -1 : locationDelta.X, locationDelta.Y);
        locationDelta = new Vector(locationDelta.X, Element.Transform.MirrorV ? locationDelta.Y * -1 : locationDelta.Y);

        //calculate rotaion angle
        RotatableModificationPoint rotPoint = point as RotatableModificationPoint;
        UnitPoint norm = rotPoint.GetDrawingLocation(zoom);

        // The direction runs from the dragged handle position, which is the drawing location plus
        // the drag delta, back to the element centre. The angle is measured against this
        // direction.
        Vector locationVector = (Vector)((Element.GetCenterPoint(Element.Transform.Size) - (norm + new UnitPoint(locationDelta, PrintedPageBase.ModificationUnit))).AsMm);

        // Normalize makes the dot product below a pure cosine. If the vector has zero length, the
        // components become NaN and the angle becomes NaN.
        locationVector.Normalize();

        // Dot product of the unit vector (0,1) with the normalized direction gives its cosine, so
        // Acos yields 0..180 degrees without telling left from right. Example: a direction of
        // (0,-1) gives cos = -1, so the result is 180.
        double rotationDelta = Math.Acos(Vector.Multiply(new Vector(0, 1), locationVector)) * 180 / Math.PI;
        // Acos cannot tell the two halves apart, so a positive X is mapped into the 180..360
        // range. Example: 90 degrees with X > 0 becomes 270, which keeps the result continuous
        // over the full circle.
        if (locationVector.X > 0)
        {
          rotationDelta = 360 - rotationDelta;
        }

        return new RotatableModification(rotPoint, context, rotationDelta);
      }

      return null;
    }

    /// <summary>
    /// Creates a <see cref="Modification"/> from specified arguments.
    /// </summary>
    /// <param name="point">The <see cref="ModificationPoint"/> which triggers this modification.</param>
    /// <param name="context">A list of <see cref="Element"/> instances that should be modified by this call.</param>
    /// <param name="conPt">The targeted <see cref="ConnectionPoint"/>.</param>
    /// <returns></returns>
    public virtual Modification CreateModification(ModificationPoint point, Element[] context, ConnectionPointInfo conPt)
    {
      throw new NotSupportedException("Connecting of modification points is not supported by this ModificationHelper");
    }

    /// <summary>
    /// Creates a <see cref="Modification"/> from specified arguments.
    /// </summary>
    /// <param name="point">The <see cref="ModificationPoint"/> which triggers this modification.</param>
    /// <param name="context">A list of <see cref="Element"/> instances that should be modified by this call.</param>
    /// <param name="selritraPointTargetElement">Target element for connecting the element with SELRITRA.</param>
    /// <param name="selritraConPt">Otimized location on <paramref name="selritraPointTargetElement"/> to (snap) connect the element to.</param>
    /// <returns></returns>
    public virtual Modification CreateModification(ModificationPoint point, Element[] context, Element selritraPointTargetElement, Point3D? selritraConPt)
    {
      throw new NotSupportedException("Connecting of modification points is not supported by this ModificationHelper");
    }

    /// <summary>
    /// Calculate the modification from a <see cref="DefaultModification"/>.
    /// </summary>
    /// <param name="modification">The <see cref="DefaultModification"/> for which the modification should be calculated.</param>
    /// <returns></returns>
    protected SimpleModification CalculateModification(DefaultModification modification)
    {
      SimpleModification ret = InternalCalculateModification(modification);

      // Callers never receive null. When no calculation applies, for example a location-only point
      // or no matching handle, a zero size and location delta is returned, so the transform stays
      // unchanged.
      return ret ?? new SimpleModification(modification?.ModificationPoint, modification?.Context, new Vector(), new Vector());
    }

    /// <summary>
    /// This method checks all modification points whether they can modify this element's size.
    /// Normally the require if the modification point is the same instance of the passed modification
    /// point which is not necessarily true for connecting points for example.
    /// </summary>
    /// <param name="modification"></param>
    /// <returns></returns>
    private SimpleModification InternalCalculateModification(DefaultModification modification)
    {
      if (modification == null)
      {
        return null;
      }

      if (modification.ModificationType == DefaultModificationType.Location)
      {
        // The global delta is first mapped into element space and then through the element's
        // render transform. This makes the location delta follow the element's own rotation, shear
        // and mirroring.
        UnitPoint p = Element.Global2Element(new UnitPoint(modification.Delta, PrintedPageBase.ModificationUnit), true);

        Vector locationDelta;
        Matrix elementSystemTransformMatrix = Element.RenderTransform.Value;
        locationDelta = elementSystemTransformMatrix.Transform(new Vector(p.AsMm.X, p.AsMm.Y));

        return new SimpleModification(modification.ModificationPoint, modification.Context, locationDelta, new Vector());
      }

      if (modification.ModificationType == DefaultModificationType.Size)
      {
        DefaultModificationPoint mp = modification.ModificationPoint as DefaultModificationPoint;

        if (mp == null)
        {
          return null;
        }

        // Only the dragged element uses the passed point directly. Every other element in the
        // context must find its own point of the same type and handle kind, because
        // ModificationPoint instances belong to one element.
        if (modification.Source.ID == Element.ID)
        {
          return mp.CalculateSizeModification(modification.Delta, modification.Context);
        }

        foreach (ModificationPoint pt in ModificationPoints)
        {
          DefaultModificationPoint point = pt as DefaultModificationPoint;

          if (point == null)
          {
            continue;
          }

          // The type is compared exactly rather than with 'is', so a subclass point does not match
          // a base point of the same handle kind. The first match wins.
          if ((point.GetType() == modification.ModificationPoint.GetType()) && (point.Type == mp.Type))
          {
            return point.CalculateSizeModification(modification.Delta, modification.Context);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Creates the preview pen.
    /// </summary>
    /// <param name="zoom">The zoom.</param>
    /// <returns></returns>
    protected static Pen CreatePreviewPen(double zoom)
    {
      double thickness = ModificationPreviewPen.Thickness / zoom;
      // The pen is cached and shared across calls, and it is rebuilt only when the zoom changes
      // the thickness by more than 0.0001. Example: a base thickness of 0.5 at zoom 2 gives 0.25,
      // so the screen width stays constant.
      if (_CachedPreviewPen != null && _CachedPreviewPen.Thickness.IsEqualTo(thickness, 0.0001))
      {
        return _CachedPreviewPen;
      }

      _CachedPreviewPen = new Pen(ModificationPreviewPen.Brush, thickness);
      // The pen is frozen so that the shared static instance cannot be changed and can be used by
      // any drawing context.
      _CachedPreviewPen.Freeze();

      return _CachedPreviewPen;
    }

    /// <summary>
    /// Calculates the modified to global matrix.
    /// </summary>
    /// <param name="modification">The modification to calculate the matrix from.</param>
    /// <returns><see langword="null"/> if element transformations are disabled otherwise the target matrix and size.</returns>
    public Tuple<Matrix, UnitSize> CalculateModifiedGlobalMatrix(Modification modification)
    {
      ElementTransform modifiedTrans = this.Element.ModificationHelper.CalculateModifiedElementTransform(modification);

      Element parent = this.Element.Parent;
      // This walks up to the nearest ancestor that is also being modified. Only that ancestor's
      // modified matrix is used. Otherwise the parent's current global transform is used.
      while (parent != null && !modification.Context.Contains(parent))
      {
        parent = parent.Parent;
      }

      // An element that cannot be transformed itself still moves with a modified ancestor. Its
      // current transform is used so that the ancestor's change can be composed onto it.
      if (modifiedTrans == null && parent != null)
      {
        modifiedTrans = this.Element.Transform;
      }

      if (modifiedTrans == null)
      {
        return null;
      }

      UnitSize origSize = modifiedTrans.Size;
      Matrix matrix = modifiedTrans.ToMatrix(this.Element.GetCenterPoint(origSize).AsMm).Value;

      if (this.Element.Parent != null)
      {
        Tuple<Matrix, UnitSize> parentData = null;
        if (parent != null)
        {
          // This recurses through the direct Parent rather than the found ancestor. Each level
          // repeats the ancestor search, so the chain of modified matrices is built from the top
          // down.
          parentData = this.Element.Parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);
        }

        // WPF matrices multiply as row vectors, so the element's local matrix comes first and the
        // parent matrix is applied after it.
        matrix *= parentData?.Item1 ?? this.Element.Parent.GlobalRenderTransform.Value;
      }

      return Tuple.Create(matrix, origSize);
    }


    /// <summary>
    /// Calculates the modified ElementTransform.
    /// </summary>
    /// <param name="modification">The modification to calculate the transform from.</param>
    /// <returns><see langword="null"/> if element transformations are disabled otherwise the calculated ElementTransform.</returns>
    public virtual ElementTransform CalculateModifiedElementTransform(Modification modification)
    {
      if (modification == null || Element.Pinned || !modification.Context.Contains(Element))
      {
        return null;
      }
      DefaultModification dModification = modification as DefaultModification;
      if (dModification != null)
      {
        SimpleModification s = CalculateModification(dModification);

        ElementTransform modifiedTransform = new ElementTransform(Element.Transform);

        if (Element.Transform.IsTransformEnabled(AllowedTransformation.Size))
        {
          modifiedTransform.Size = new UnitSize((Vector)modifiedTransform.Size.AsMm + s.SizeDelta, PrintedPageBase.ModificationUnit);
        }

        if (Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
        {
          modifiedTransform.Location += new UnitPoint(s.LocationDelta, PrintedPageBase.ModificationUnit);
        }

        return modifiedTransform;
      }

      RotatableModification rModification = modification as RotatableModification;
      if (rModification != null)
      {
        if (!Element.Transform.IsTransformEnabled(AllowedTransformation.Rotation))
        {
          return null;
        }

        // Snapping to engage angles applies only to the dragged element, or to elements whose
        // angle is within 0.1 degrees of the source's. Other elements keep their relative offset
        // unsnapped, so a group with mixed angles still rotates by the same delta.
        double angle = modification.Source.ID == Element.ID || modification.Source.Transform.RotationAngle.IsEqualTo(Element.Transform.RotationAngle, 0.1)
                           ? Angle.EngageAngle(Element.Transform.RotationAngle + rModification.RotationDelta)
                           : Element.Transform.RotationAngle + rModification.RotationDelta;

        // The angle is rounded to whole degrees, with halves rounded away from zero, which removes
        // double precision noise. Unlike PerformModification, it is not passed through AdjustAngle
        // here.
        angle = Math.Round(angle, MidpointRounding.AwayFromZero);

        return new ElementTransform(Element.Transform) { RotationAngle = angle };
      }

      return null;
    }

    /// <summary>
    /// Previews the modification on the specified <see cref="DrawingContext" />.
    /// </summary>
    /// <param name="dc">The <see cref="DrawingContext" /> that should be used to draw preview.</param>
    /// <param name="modification">The <see cref="Modification" /> that should be previewed.</param>
    /// <param name="zoom">The <see cref="AdvancedLayoutDesigner.ZoomLevel" />.</param>
    /// <param name="snapToGrid">if set to <c>true</c> [snap to grid].</param>
    public virtual void PreviewModification(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
    {
      if (modification == null)
      {
        return;
      }

      if (Element.Pinned)
      {
        return;
      } //Until this point Modifications may be created and calculations can be performed.

      Pen pen = CreatePreviewPen(zoom);

      {
        DefaultModification dModification = modification as DefaultModification;
        if (dModification != null)
        {
          SimpleModification s = CalculateModification(dModification);

          ElementTransform modifiedTransform = new ElementTransform(Element.Transform);

          if (Element.Transform.IsTransformEnabled(AllowedTransformation.Size))
          {
            modifiedTransform.Size = new UnitSize((Vector)modifiedTransform.Size.AsMm + s.SizeDelta, PrintedPageBase.ModificationUnit);
          }

          if (Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
          {
            modifiedTransform.Location += new UnitPoint(s.LocationDelta, PrintedPageBase.ModificationUnit);
          }


          // This matrix is stored in a field because DrawSnapLines reads it afterwards. This is
          // only valid after a DefaultModification preview, and the stored value stays stale until
          // the next preview.
          _TransformMatrix = Matrix.Identity;
          _TransformMatrix *= modifiedTransform.ToMatrix(Element.GetCenterPoint(modifiedTransform.Size).AsMm).Value;

          if (Element.Parent != null)
          {
            _TransformMatrix *= Element.Parent.GlobalRenderTransform.Value;  //calculate the relative values with respect of element transformations (e.g. rotation)
          }

          Geometry geoToDraw = Element.CalculateHitTestPath(zoom, modifiedTransform.Size);
          // Everything up to the matching Pop below is drawn in the modified element space. The
          // text transform is pushed on top of it.
          dc.PushTransform(new MatrixTransform(_TransformMatrix));
          dc.DrawGeometry(ElementFillBrush, pen, geoToDraw);

          if (Element == modification.Source)
          {
            //draw new location information
            string text = "";
            if (dModification.ModificationType == DefaultModificationType.Size)
            {
              text = modifiedTransform.Size.ToString(UnitValue.PrintAsMm ? 1 : 2, CultureInfo.CurrentUICulture);
            }
            else
            {
              Rect bounds = Element.GetBounds(BoundsReference.Parent);

              if (Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
              {
                bounds.Offset(s.LocationDelta);
              }

              text = new UnitPoint(bounds.Location, PrintedPageBase.ModificationUnit).ToString(UnitValue.PrintAsMm ? 1 : 2, CultureInfo.CurrentUICulture);
            }

            // The font size scales with 1/zoom, so the label keeps a constant screen size.
            // Example: pen 0.5 at zoom 1 gives a size of 12.5.
            FormattedText ft = (new FontStyle(ModificationPreviewColor, new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, FontStretches.Normal), ModificationPreviewPen.Thickness / zoom * 25, SystemFonts.MessageFontTextDecorations)).CreateFormattedText(text);

            ft.TextAlignment = TextAlignment.Center;

            Size elementSize = modifiedTransform.Size.AsMm;
            Rect elementPathBounds = Element.ElementPath.Bounds;

            //Group element paths have negative coordinates due to inner transforms, this causes
            //elementSize to be slightly larger than the paths bounds, resulting in off centering of the displayed value.
            if (Element is Group)
            {
              elementSize = new Size(elementPathBounds.Width, elementPathBounds.Height);
            }

            Point alignPoint = DrawingHelper.AlignText(ft, System.Drawing.ContentAlignment.TopCenter, elementSize, mirrorFormatVertically: false);

            //Group element paths have negative coordinates due to inner transforms
            if (Element is Group)
            {
              alignPoint.Offset(elementPathBounds.X, elementPathBounds.Y);
            }

            //Offset the text a litte bit upwards
            alignPoint = Point.Add(alignPoint, new Vector(0, -5 / zoom));

            // The label rotates around the vertical middle of its own baseline box, so flipping
            // keeps it in place.
            Point rotationPoint = new Point(alignPoint.X, alignPoint.Y + ft.Height / 2);
            Matrix textTransformMatrix = Matrix.Identity;
            textTransformMatrix.Translate(-rotationPoint.X, -rotationPoint.Y);

            double rotatingAngle = Element.GlobalRotationAngle;

            // Text on an element at 90..270 degrees would read upside down, so it is turned 180
            // degrees. At exactly 90 or 270, vertical mirroring would also invert it, so that case
            // is included as well.
            if ((rotatingAngle > 90 && rotatingAngle < 270) || (Element.Transform.MirrorV && (rotatingAngle.IsEqualTo(90, 0.001) || rotatingAngle.IsEqualTo(270, 0.001))))
            {
              //if angle [90°|270°) text would display upside down; flip text (we don't want this behavior for mirrorH ElementTransforms, cause this would never happen for angles [0°|360°))
              textTransformMatrix.Rotate(180);
            }
            // The mirror is undone for the text, because the pushed element transform already
            // mirrors it.
            if (Element.Transform.MirrorH)
            {
              textTransformMatrix *= DefaultModificationPoint.MirrorXMatrix;
            }
            if (Element.Transform.MirrorV)
            {
              textTransformMatrix *= DefaultModificationPoint.MirrorYMatrix;
            }
            textTransformMatrix.Translate(rotationPoint.X, rotationPoint.Y);


            dc.PushTransform(new MatrixTransform(textTransformMatrix));
            dc.DrawText(ft, alignPoint);
            dc.Pop();
          }
          dc.Pop();

          Pen auraPen = null;
          // Each connected line to an element that supports connection points gets a short
          // direction hint at its connection point. This is drawn after the element transform has
          // been popped, so it is drawn in page space.
          List<LineInformation> lines = SelritraHelper.FindConnectedLines(Element, ElementFinder.FindAll<LineElement>(Element.Page), true).ToList();
          foreach (LineInformation lineInformation in lines)
          {
            ISelritraInfoProvider lineTarget = lineInformation.OtherElement as ISelritraInfoProvider;
            if (lineTarget == null)
            {
              continue;
            }

            if (lineInformation.ConnectionPoint == null)
            {
              //we are fairing to a non leading line -> we don't need to draw another preview of the target
              continue;
            }

            if (lineInformation.Line.SelritraLineDataName.IsEmpty || lineInformation.Line.InspectionPlanService == null || !lineTarget.SupportsSelritraConnectionPoints)
            {
              //only in line mode it is possible to connect the lines with mibas to be sure, there is no cycle in the decription of the used items
              continue;
            }

            IDataTag dt = lineInformation.Line.SelritraLineDataName.ToDataTag(lineInformation.Line.InspectionPlanService);
            if (dt == null)
            {
              //the connecting line currently is not connected to the inspection plan
              continue;
            }

            Point3D? cadPoint = null;
            Vector3D? cadDirection = null;

            //find closest parent language element
            IDataTag currDataTag = dt;
            {
              IReadOnlyCadLocation readOnlyCadLocation = currDataTag.Tag as IReadOnlyCadLocation;
              cadPoint = readOnlyCadLocation?.GetCadLocation();
              cadDirection = readOnlyCadLocation?.GetCadDirection();
            }

            // This walks up the data tag parents until both a CAD location and a direction are
            // found. Values that were already found are kept rather than overwritten.
            while ((cadPoint == null || cadDirection == null) && !currDataTag.IsTopLevelDataTag)
            {
              currDataTag = currDataTag.GetParentTopLevelDataTag();

              if (currDataTag == null)
              {
                //use the default values for missing data to preview - in this case editing is not allowed
                break;
              }

              IReadOnlyCadLocation readOnlyCadLocation = currDataTag.Tag as IReadOnlyCadLocation;
              cadPoint = cadPoint ?? readOnlyCadLocation?.GetCadLocation();
              cadDirection = cadDirection ?? readOnlyCadLocation?.GetCadDirection();
            }

            if (cadPoint == null || cadDirection == null)
            {
              continue;
            }

            (UnitPoint? conPt, Vector? vec) = lineTarget.SelritraTransform((Point3D)cadPoint, (Vector3D)cadDirection);

            if (conPt == null)
            {
              continue; //the connection point might be a default empty Point if no transformation was possible
            }

            Vector? directionInPageSpace = null;
            // The direction vector is passed through Element2Global with the flag set to true, so
            // only its orientation is carried into page space. A zero-length result leaves the
            // direction as null.
            Vector normalizedDirectionInPageSpace = (Vector)(((Element)lineTarget).Element2Global(new UnitPoint(vec ?? new Vector(), PrintedPageBase.ModificationUnit), true)).AsMm;
            if (!normalizedDirectionInPageSpace.Length.IsEqualTo(0, 1E-12))
            {
              normalizedDirectionInPageSpace.Normalize();
              directionInPageSpace = normalizedDirectionInPageSpace;
            }

            UnitPoint point = ((Element)lineTarget).Element2Global(conPt.Value, false);

            if (auraPen == null)
            {
              // The pen is created lazily, only when at least one hint is drawn, with a constant
              // screen thickness.
              auraPen = new Pen(new SolidColorBrush(Colors.Aqua), 0.5291666666666667 / zoom);
            }

            // The hint length is 10 screen units, clamped to 1..5 page units. Example: at zoom 4
            // it is 2.5, and at zoom 1 it is capped at 5.
            double lineLength = Math.Max(1, Math.Min(5, 10 / zoom));

            //when there is no explicit direction - all lines where very different to your perception while changing connection points
            if (directionInPageSpace == null)
            {
              continue;
            }
            dc.DrawLine(auraPen, point.AsMm, point.AsMm + directionInPageSpace.Value * lineLength);
          }
        }
        else if (modification is RotatableModification)
        {
          if (!Element.Transform.IsTransformEnabled(AllowedTransformation.Rotation))
          {
            return;
          }

          RotatableModification rModification = (RotatableModification)modification;

          // This repeats the snapping rule from CalculateModifiedElementTransform, but snapping
          // also requires snapToGrid. Keep this in step with PerformModification so that the
          // preview matches the applied result.
          double angleModification = snapToGrid && (modification.Source.ID == Element.ID || modification.Source.Transform.RotationAngle.IsEqualTo(Element.Transform.RotationAngle, 0.1))
                      ? Angle.EngageAngle(Element.Transform.RotationAngle + rModification.RotationDelta)
                      : Element.Transform.RotationAngle + rModification.RotationDelta;

          //remove double precission errors
          angleModification = Angle.AdjustAngle(Math.Round(angleModification, MidpointRounding.AwayFromZero));

          ElementTransform modifiedTransform = new ElementTransform(Element.Transform) { RotationAngle = angleModification };

          Point modifiedCenter = Element.GetCenterPoint(modifiedTransform.Size).AsMm;
          Matrix modifiedTransformValue = modifiedTransform.ToMatrix(modifiedCenter).Value;
          if (Element.Parent != null)
          {
            modifiedTransformValue *= Element.Parent.GlobalRenderTransform.Value;  //calculate the relative values with respect of element transformations (e.g. rotation)
          }

          dc.PushTransform(new MatrixTransform(modifiedTransformValue));
          Geometry geoToDraw = Element.CalculateHitTestPath(zoom, modifiedTransform.Size);
          dc.DrawGeometry(ElementFillBrush, pen, geoToDraw);

          if (Element == modification.Source)
          {
            //draw new location information
            double halfPointY = modification.ModificationPoint.GetGraphicsPath(zoom).Bounds.Height / 2;
            Point theYZeroPoint = Point.Add(modification.ModificationPoint.GetGraphicsPath(zoom).Bounds.TopLeft, new Vector(0, halfPointY));
            Vector theYConnectPoint = Point.Subtract(theYZeroPoint, modifiedCenter);
            theYConnectPoint.Normalize();

            FontStyle fontStyle = new FontStyle(ModificationPreviewColor, new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, FontStretches.Normal), ModificationPreviewPen.Thickness / zoom * 35, SystemFonts.MessageFontTextDecorations);

            FormattedText ft = fontStyle.CreateFormattedText(string.Concat(angleModification.ToString(CultureInfo.CurrentUICulture), "°"));

            ft.TextAlignment = TextAlignment.Center;

            // The label is pushed out from the handle by the diagonal of the widest expected text,
            // "360°", so labels of any length clear the handle.
            FormattedText ft360 = fontStyle.CreateFormattedText("360°");
            ft360.TextAlignment = TextAlignment.Center;

            double offset = new Vector(ft360.Width, ft360.Height).Length;

            Point downscaledTheYConnectPoint = Point.Add(theYZeroPoint, Vector.Multiply(offset, theYConnectPoint));
            Point textAlignPoint = Point.Add(downscaledTheYConnectPoint, Vector.Multiply(-ft.Height / 2, theYConnectPoint)); //replace ft.Height/2 with ft.Bounds.Height/2 if text is displayed too close

            //now transform the text...
            modifiedTransformValue = Matrix.Identity;

            modifiedTransformValue.Translate(-textAlignPoint.X, -textAlignPoint.Y);

            if (Element.Parent != null)
            {
              // The parent's and the new rotation are cancelled, so the angle label stays upright
              // on screen.
              modifiedTransformValue.Rotate(-Element.Parent.GlobalRotationAngle - modifiedTransform.RotationAngle);
            }

            //shear
            double shearXTan = Element.Transform.ShearX * Math.PI / 180;
            double shearYTan = Element.Transform.ShearY * Math.PI / 180;

            shearYTan = ElementTransform.AvoidShearSingularity(shearXTan, shearYTan);

            // The element's shear and mirroring are reapplied so that the label's transform
            // matches the element's drawing space. The Y shear factor is adjusted to avoid a
            // singular matrix.
            modifiedTransformValue *= new Matrix(1, shearYTan, 0, 1, 0, 0);
            modifiedTransformValue *= new Matrix(1, 0, shearXTan, 1, 0, 0);

            if (Element.Transform.MirrorH)
            {
              modifiedTransformValue *= DefaultModificationPoint.MirrorXMatrix;
            }
            if (Element.Transform.MirrorV)
            {
              modifiedTransformValue *= DefaultModificationPoint.MirrorYMatrix;
            }

            modifiedTransformValue.Translate(textAlignPoint.X, textAlignPoint.Y); //translate it back to its original position

            dc.PushTransform(new MatrixTransform(modifiedTransformValue));
            dc.DrawText(ft, downscaledTheYConnectPoint);
            dc.Pop();
          }

          dc.Pop();
        }
      }
    }

    /// <summary>
    /// Performs the given modification.
    /// </summary>
    /// <param name="modification">The Modification to perform.</param>
    /// <param name="snapToGrid">if set to <c>true</c> perform snapping to grid, otherwise not.</param>
    public virtual void PerformModification(Modification modification, bool snapToGrid)
    {
      if (modification == null)
      {
        return;
      }

      if (Element.Pinned)
      {
        return;
      }

      if (modification is DefaultModification)
      {
        SimpleModification m = CalculateModification((DefaultModification)modification);

        var newSize = new UnitSize((Vector)(Element.Transform.Size.AsMm) + m.SizeDelta, PrintedPageBase.ModificationUnit);
        UnitPoint newLocation = Element.Transform.Location + new UnitPoint(m.LocationDelta, PrintedPageBase.ModificationUnit);

        if (Element.Transform.IsTransformEnabled(AllowedTransformation.Size))
        {
          Element.Transform.Size = newSize;
        }
        if (Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
        {
          Element.Transform.Location = newLocation;
        }
      }
      else if (modification is RotatableModification)
      {
        if (!Element.Transform.IsTransformEnabled(AllowedTransformation.Rotation))
        {
          return;
        }

        RotatableModification rModification = (RotatableModification)modification;

        // This must match the preview computation in PreviewModification, or the element would end
        // up at a different angle from the one that was shown.
        double angleModification = snapToGrid && (modification.Source.ID == Element.ID || modification.Source.Transform.RotationAngle.IsEqualTo(Element.Transform.RotationAngle, 0.1))
          ? Angle.EngageAngle(Element.Transform.RotationAngle + rModification.RotationDelta)
          : Element.Transform.RotationAngle + rModification.RotationDelta;

        // Rounding comes before AdjustAngle, so the stored angle is always a whole number of
        // degrees.
        Element.Transform.RotationAngle = Angle.AdjustAngle(Math.Round(angleModification, MidpointRounding.AwayFromZero));
      }
    }

    /// <summary>
    /// Draw the preview snap lines.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="mod"></param>
    /// <param name="zoom">The actual {AdvancedLayoutDesigner.ZoomLevel}.</param>
    /// <param name="snapToGrid"></param>
    /// <param name="targetSnapLines"></param>
    public virtual void DrawSnapLines(DrawingContext dc, Modification mod, double zoom, bool snapToGrid, SnapLine[] targetSnapLines)
    {
      if (!(mod is DefaultModification))
      {
        return;
      }

      // This requires that the preview has already run for this modification, because it uses
      // _TransformMatrix from that call.
      Rect bounds = Element.ElementPath.Bounds;
      bounds.Transform(_TransformMatrix);

      SnapLineHelper.DrawSnapLines(targetSnapLines, dc, zoom, bounds);
    }

    /// <summary>
    /// Draws a bounding rectangle using specified arguments.
    /// </summary>
    /// <param name="element">Element for which draw the rectangle.</param>
    /// <param name="dc">Drawing context in which the rectangle should be drawn.</param>
    /// <param name="highlight">A value indicating whether the bounds should be highlighted.</param>
    /// <param name="zoom">The actual {AdvancedLayoutDesigner.ZoomLevel}.</param>
    public static void DrawBoundingRect(Element element, DrawingContext dc, bool highlight, double zoom)
    {
      DrawBoundingRect(element, dc, highlight, zoom, null);
    }

    public static void DrawBoundingRect(Element element, DrawingContext dc, double zoom, Pen pen)
    {
      DrawBoundingRect(element.CalculateHitTestPath(zoom), dc, pen);
    }

    /// <summary>
    /// Draws a bounding rectangle using specified arguments.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="dc"></param>
    /// <param name="highlight"></param>
    /// <param name="zoom">The zoom.</param>
    /// <param name="pen"></param>
    private static void DrawBoundingRect(Element element, DrawingContext dc, bool highlight, double zoom, Pen pen)
    {
      if (dc == null || element == null)
      {
        return;
      }

      if (!element.ModificationHelper.BoundingRectVisible)
      {
        return;
      }
      // Elements with empty path bounds are skipped before the hit-test path is computed.
      if (!element.ElementPath.Bounds.IsEmpty)
      {
        DrawBoundingRect(element.CalculateHitTestPath(zoom), dc, highlight, zoom, pen);
      }
    }

    protected static void DrawBoundingRect(Geometry geo, DrawingContext dc, bool highlight, double zoom, Pen pen)
    {
      if (dc == null || geo == null || geo.Bounds.IsEmpty)
      {
        return;
      }

      if (pen == null)
      {
        // 0.529 is the constant page-unit thickness at zoom 1, divided by zoom so the frame keeps
        // the same screen width. The pen is frozen because it is created anew on each call.
        pen = new Pen(highlight ? HighlightBoundsBrush : DefaultBoundsBrush, 0.5291666666666667 / zoom);
        pen.Freeze();
      }
      DrawBoundingRect(geo, dc, pen);
    }
    private static void DrawBoundingRect(Geometry geo, DrawingContext dc , Pen pen)
    {
      if (dc == null || geo == null || geo.Bounds.IsEmpty || pen == null)
      {
        return;
      }

      // These guidelines snap the frame edges to device pixels, which keeps thin lines crisp. The
      // offset by half the pen width lines the stroke up with the pixel grid.
      double[] xAxisGuidelines = new[]{geo.Bounds.Left - pen.Thickness/2, geo.Bounds.Right - pen.Thickness/2};
      double[] yAxisGuidelines = new[]{geo.Bounds.Top - pen.Thickness/2, geo.Bounds.Bottom - pen.Thickness/2};
      dc.PushGuidelineSet(new GuidelineSet(xAxisGuidelines, yAxisGuidelines));
      dc.DrawGeometry(null, pen, geo);
      dc.Pop();
    }
    #endregion
  }
}
