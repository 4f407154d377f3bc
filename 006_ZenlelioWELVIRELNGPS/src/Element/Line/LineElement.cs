/*
 * Models a drawable line on a report page as an ordered collection of edge points, stored relative
 * to the element's transform location, with an optional label, start and end caps, a pen style,
 * and links from its first and last edge to connection points of other elements. Changes to the
 * edges flow through OnEdgeChanged, which raises a change notification and repositions the visible
 * label. The label, the caps, the edges and the connection points are each created lazily on first
 * access. Serialization writes only values that differ from the defaults that BeginDeserialization
 * restores. Deserialize moves the smallest edge coordinates into the transform location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
    /// <summary>
    /// Line element whose rendering, hit testing and bounds all come from its edge locations in
    /// millimetres rather than from the base element size, and which drops background and border
    /// rendering.
    /// </summary>
    [Icon(typeof(LineElement))]
    [ToolboxVisible(true)]
    [I18NTooltip("Tooltip", typeof(LineElement))]
    [I18NDescription("Description", typeof(LineElement))]
    [PopupMenu(typeof(LinePopupMenu), false, Position = 90, Separator = false)]
    [PopupMenu(typeof(LineLabelPopupMenu), false, Position = 91, Separator = false)]
    [HandleDataTag(HandleDataTagMode.CreateElementsOnly)]
    public class LineElement : Element
    {
        #region Version Constants

        /// <summary>
        /// File format version from which deserialized edge offsets are moved into
        /// Transform.Location; older files keep the location unchanged.
        /// </summary>
        private static readonly Version Version28 = new(2, 8);
        /// <summary>
        /// From this version on, the legacy IsSelritraLine node is always honoured; some earlier
        /// 4.4 and 4.6 builds are also accepted by the check in Deserialize.
        /// </summary>
        private static readonly Version Version48 = new(4, 8);

        #endregion

        #region Services

        /// <summary>
        /// The four services are only held so they can be handed to LineLabelElement.Create every
        /// time a label is built for this line.
        /// </summary>
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IElementStyleProvider _ElementStyleProvider;
        private readonly ILabelDataConditionResolver _LabelDataConditionResolver;

        #endregion

        #region Fields

        /// <summary>
        /// Null until the Edges getter or the Edges node in Deserialize fills it; EdgesValid and
        /// OptimizeConnectionPoints read this field directly so that they do not create default
        /// edges.
        /// </summary>
        private EdgeCollection _Edges;
        /// <summary>
        /// Null means no label was ever requested; once set, it is listed in ChildItems and
        /// serialized even while TextVisible is false, so hidden label settings survive a save.
        /// </summary>
        private LineLabelElement _Text;
        private bool _TextVisible;

        /// <summary>
        /// Default pen used for new lines; Deserialize replaces it wholesale when a LinePenStyle
        /// node is present.
        /// </summary>
        private PenStyle _LinePen = new(Brushes.Black, 0.5);
        /// <summary>
        /// Stays null until the StartCap getter or Deserialize creates it; DoRender and Serialize
        /// test the field, so a cap that was never read is neither drawn nor written.
        /// </summary>
        private LineCap _StartCap;
        private LineCap _EndCap;
        /// <summary>
        /// Defaults to true; BeginDeserialization restores true, and Serialize writes the flag only
        /// when it is false.
        /// </summary>
        private bool _EnableSelritraAutoUpdate = true;
        /// <summary>
        /// Built on first read of ConnectionPoints with one start and one end connection point, and
        /// rebuilt in EndDeserialization after loading.
        /// </summary>
        private ConnectionPointCollection _ConnectionPoints;

        #endregion

        /// <inheritdoc />
        public LineElement(
            IInspectionPlanService inspectionPlanService,
            IDataBindingService dataBindingService,
            IElementStyleProvider elementStyleProvider,
            ILabelDataConditionResolver labelDataConditionResolver)
            : base(new UnitSize(25, 10, PageUnit.Mm), AllowedTransformation.Location)
        {
            // Each service is required; a null argument throws before the base state is changed
            // any further.
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _ElementStyleProvider = elementStyleProvider ?? throw new ArgumentNullException(nameof(elementStyleProvider));
            _LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException(nameof(labelDataConditionResolver));

            // Hyperrefs are not supported for lines
            SupportsHyperRefs = false;
            // Lines also opt out of CAD locations, alongside hyperrefs.
            SupportsCadLocations = false;
        }

        #region SELRITRA Anchor

        [I18NName("Prop.EnableSelritraAutoUpdate", typeof(LineElement))]
        [I18NDescription("EnableSelritraAutoUpdate", typeof(LineElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [DefaultValue(true)]
        [EditorProperty]
        [PropertyMetadata(Default = true)]
        public bool EnableSelritraAutoUpdate
        {
            get => _EnableSelritraAutoUpdate;
            // Set stores the value and raises the change notification under this property name.
            set => Set(ref _EnableSelritraAutoUpdate, value, nameof(EnableSelritraAutoUpdate));
        }

        /// <summary>
        /// Empty by default; Serialize writes it, with type information, only when it is not empty.
        /// </summary>
        [Browsable(false)] public DataName SelritraLineDataName { get; set; }

        #endregion

        #region Description

        /// <inheritdoc />
        public override string Description => !TextVisible ? base.Description : Text.Text;

        #endregion

        #region StartCap

        [Style(false)]
        [I18NName("Prop.StartCap", typeof(LineElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [I18NDescription("StartCap", typeof(LineElement))]
        [EditorProperty]
        public LineCap StartCap
        {
            // Reading the property creates a default cap, which makes the field non-null, so from
            // then on the cap is serialized and counted in the cap check in DoRender.
            get => _StartCap ?? (_StartCap = new LineCap());
            set => Set(ref _StartCap, value, nameof(StartCap));
        }

        #endregion

        #region EndCap

        [Style(false)]
        [I18NName("Prop.EndCap", typeof(LineElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [I18NDescription("EndCap", typeof(LineElement))]
        [EditorProperty]
        public LineCap EndCap
        {
            // Same lazy creation as StartCap: reading EndCap is enough to have an EndCap node
            // written on the next save.
            get => _EndCap ?? (_EndCap = new LineCap());
            set => Set(ref _EndCap, value, nameof(EndCap));
        }

        #endregion

        #region ConnectionPoints

        /// <inheritdoc />
        [Browsable(false)]
        public override ConnectionPointCollection ConnectionPoints =>
            _ConnectionPoints ?? (_ConnectionPoints = new ConnectionPointCollection(
                new LineConnectionPoint(EdgeType.Start),
                new LineConnectionPoint(EdgeType.End)));

        #endregion

        #region LinePen

        [Style(false)]
        [I18NName("Prop.LinePen", typeof(LineElement))]
        [I18NDescription("LinePen", typeof(LineElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [CompositeEditorProperty(new[] { nameof(LinePen), nameof(StartCap), nameof(EndCap) }, PresenterType = typeof(LinePenStylePropertyViewModel), EntryType = EditorPropertyEntryType.None)]
        [EditorProperty]
        public PenStyle LinePen
        {
            // Edited as one composite entry together with StartCap and EndCap in the property
            // editor.
            get => _LinePen;
            set => Set(ref _LinePen, value, "LinePen");
        }

        #endregion

        #region IsPinnable

        /// <inheritdoc />
        public override bool IsPinnable => !IsConnected;

        #endregion

        #region Pinned

        /// <inheritdoc />
        [Browsable(false)]
        public override bool Pinned
        {
            // A connected line always reports itself as unpinned, whatever the stored base value
            // is.
            get => !IsConnected && base.Pinned;
            set
            {
                // Setting Pinned while connected is ignored and the value is not remembered for
                // later.
                if (!IsConnected)
                    base.Pinned = value;
            }
        }

        #endregion

        #region Edges

        /// <summary>
        ///     Gets the edges.
        /// </summary>
        /// <value>The edges.</value>
        [Browsable(false)]
        public EdgeCollection Edges
        {
            get
            {
                if (_Edges == null)
                {
                    // Default edges run from (0,0) to (25,10) mm, matching the 25 x 10 mm size
                    // given to the base constructor.
                    _Edges = new EdgeCollection(this)
                    {
                        new(new UnitPoint(0, 0, PageUnit.Mm)),
                        new(new UnitPoint(25, 10, PageUnit.Mm))
                    };
                    // Subscribed once, when the collection is created, so each edge change raises
                    // a notification and repositions the label.
                    _Edges.Changed += OnEdgeChanged;
                }

                return _Edges;
            }
        }

        /// <summary>
        /// True only with at least two edges; a null field yields false, so this check never
        /// creates default edges.
        /// </summary>
        private bool EdgesValid => _Edges?.Count > 1;

        #endregion

        #region TextVisible

        [I18NName("Prop.TextVisible", typeof(LineElement))]
        [I18NDescription("TextVisible", typeof(LineElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [DefaultValue(false)]
        [EditorProperty(RefreshEditorOnChange = true)]
        [PropertyMetadata(Default = false)]
        public bool TextVisible
        {
            set
            {
                // Set returns whether the stored flag changed, so the label code runs only on an
                // actual change to true.
                if (Set(ref _TextVisible, value, "TextVisible") && value && Text == null)
                {
                    _Text = LineLabelElement.Create(_InspectionPlanService, _DataBindingService, _ElementStyleProvider, _LabelDataConditionResolver, this);
                }
            }
            // Visibility controls drawing, hit testing and whether the Text entry is shown in the
            // property grid; it does not delete an existing label.
            get => _TextVisible;
        }

        #endregion

        #region Text

        [I18NName("Prop.Text", typeof(LineElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty(EntryType = EditorPropertyEntryType.Expand)]
        public LineLabelElement Text =>
            _Text ?? (_Text = LineLabelElement.Create(_InspectionPlanService, _DataBindingService, _ElementStyleProvider, _LabelDataConditionResolver, this));

        #endregion

        #region Length

        /// <summary>
        ///     Gets the length of all lines.
        /// </summary>
        /// <value>The length.</value>
        [Browsable(false)]
        public UnitValue Length
        {
            get
            {
                // Sums DistanceToNext over every edge; reading Edges first creates the two default
                // edges when none exist.
                var length = UnitValue.Zero;
                foreach (var edge in Edges)
                    length += edge.DistanceToNext;
                return length;
            }
        }

        #endregion

        /// <summary>
        ///     Gets a value indicating whether this instance is connected to another Element.
        /// </summary>
        [Browsable(false)]
        public bool IsConnected => EdgesValid && (Edges.StartEdge.ElementConnectionValid || Edges.EndEdge.ElementConnectionValid);

        #region Overrides

        /// <inheritdoc />
        protected override IEnumerable<Element> ChildItems => _Text == null ? new Element[0] : new Element[] { _Text };

        /// <inheritdoc />
        protected override void CalculateElementPathAndBounds(UnitSize size, out Geometry path, out Rect bounds)
        {
            // Called without a zoom, so the path is not widened, and the bounds cover the edge
            // polyline plus the label when it is visible.
            path = CalculateElementGeometry();
            bounds = path.Bounds;
        }

        /// <inheritdoc />
        protected override Geometry InternalCalculateHitTestPath(double zoom, UnitSize? size)
        {
            // Reuses the cached hit-test geometry when it was built for a zoom within 0.01 of the
            // requested one; otherwise builds a freshly widened geometry for this zoom.
            return CachedHitTestPath != null && CachedHitTestPath.Item1.IsEqualTo(zoom, 0.01)
                       ? CachedHitTestPath.Item2
                       : CalculateElementGeometry(zoom);
        }

        /// <summary>
        /// Builds the shape from the edge locations; with a zoom it widens the path for hit
        /// testing, and with a visible label it adds the label's transformed outline.
        /// </summary>
        private Geometry CalculateElementGeometry(double? zoom = null)
        {
            // Get element geometry
            Geometry elementGeometry = WpfTools.CreatePolygonGeometry(false, true, Edges.Select(e => e.Location.AsMm));

            // Despite the element rectangle is empty, the PathFigure object as part of the geometry is taken into account when
            // hit test on tiff graphic renderers is performed. Therefore we create an tiny elliptic geometry of same location and size.
            if (elementGeometry.Bounds.Width.IsEqualTo(0) && 
                elementGeometry.Bounds.Height.IsEqualTo(0) && 
                !TextVisible)
            {
                // A zero-size line with no visible label becomes a 1 x 1 mm ellipse placed at the
                // first edge, so it still has an area to hit.
                elementGeometry = new EllipseGeometry(new Rect(Edges[0].Location.AsMm, new Size(1, 1)));
            }

            // Because of inaccurate interpolations it could happen that the line is not hit
            // at higher zoom rates. So we test against a path geometry with a pen that has
            // a reasonable width.
            if (zoom != null)
            {
                // The widening pen is the larger of grip width divided by zoom and the line's own
                // width; for example, a grip 4 mm wide at zoom 2 gives 2, which wins over a pen
                // width of 0.5.
                elementGeometry = elementGeometry.GetWidenedPathGeometry(
                    new Pen(Brushes.Black, Math.Max(ModificationPoint.DefaultModifyPointGripSize.AsMm.Width / zoom.Value, LinePen.Width)));
            }

            // Consider also the text for the hit test area if text is visible
            if (TextVisible)
            {
                // Get the text geometry closing the gap between the line and the text
                var textGeometry = Text.ElementPath.Clone();
                // The clone keeps the label's own ElementPath untouched while the label's render
                // transform places the copy where the label is drawn.
                textGeometry.Transform = Text.RenderTransform;

                // Hit testing gets one merged union area, while the bounds path uses a cheaper
                // group with nonzero fill whose bounds still span both shapes.
                elementGeometry = zoom != null
                                      ? Geometry.Combine(elementGeometry, textGeometry, GeometryCombineMode.Union, null)
                                      : new GeometryGroup { FillRule = FillRule.Nonzero, Children = { elementGeometry, textGeometry } };
            }

            // The geometry is rebuilt on every call; the only caching is the CachedHitTestPath
            // check in InternalCalculateHitTestPath.
            return elementGeometry;
        }

        /// <inheritdoc />
        public override UnitPoint GetCenterPoint(UnitSize size) => Transform.Location;

        #endregion

        #region Events

        #region Edge Event

        /// <summary>
        ///     Occurs when a line segment was changed.
        /// </summary>
        protected internal void OnEdgeChanged(object sender, EventArgs e)
        {
            // The change is raised first under the name "Edge", and the label is then realigned to
            // the new edge positions.
            OnChanged(nameof(Edge));
            UpdateTextLocation();
        }

        #endregion

        /// <summary>
        ///     Raises the change notification for <see cref="Text" />.
        /// </summary>
        internal void OnTextChanged() => OnChanged(nameof(Text));

        /// <summary>
        ///     Updates the location of the label element and its anchor point.
        /// </summary>
        private void UpdateTextLocation()
        {
            // Uses the field instead of Text so that an edge change never creates a label; the
            // rotation angle is computed before the anchor location.
            if (_Text != null && TextVisible)
            {
                _Text.CalculateRotationAngle();
                _Text.UpdateAnchorLocation();
            }
        }

        /// <summary>
        ///     Updates the text if it exists and is visible.
        /// </summary>
        private void UpdateText()
        {
            // Refreshes the label's value only when a label already exists and is shown.
            if (_Text != null && TextVisible)
            {
                _Text.UpdateValue();
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Initializes the modification helper for element modification
        /// </summary>
        protected override ModificationHelper InitializeModificationHelper() => new LineModificationHelper(this);

        #endregion

        #region Public methods

        /// <summary>
        ///     Determines whether this instance is connected to the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        ///     <c>true</c> if this instance is connected to the specified element; otherwise, <c>false</c>.
        /// </returns>
        public bool IsConnectedTo(Element element) => EdgesValid && (Edges.StartEdge.IsConnectedTo(element) || Edges.EndEdge.IsConnectedTo(element));

        /// <summary>
        ///     Determine whether this instance is connected with the specified connection point of another element.
        /// </summary>
        /// <param name="element">
        ///     The element to check.
        /// </param>
        /// <param name="connectionPointID">
        ///     The connection point ID to check.
        /// </param>
        /// <returns>
        ///     True if this instance is connected with the specified connection point of the given element.
        /// </returns>
        public bool IsConnectedTo(Element element, int connectionPointID) =>
            EdgesValid && (Edges.StartEdge.IsConnectedTo(element, connectionPointID) ||
                           Edges.EndEdge.IsConnectedTo(element, connectionPointID));

        /// <summary>
        ///     Gets the elements connected with this instance.
        /// </summary>
        /// <returns>
        ///     An array of all connected elements.
        /// </returns>
        public Element[] GetConnectedElements()
        {
            // At most two entries, one per end edge; if both ends connect to the same element, it
            // appears twice.
            var result = new List<Element>(2);
            // Without a page or with fewer than two edges, the result is an empty array.
            if (EdgesValid && Page != null)
            {
                var element = Edges.StartEdge.FindConnectedElement();
                if (element != null)
                    result.Add(element);

                element = Edges.EndEdge.FindConnectedElement();
                if (element != null)
                    result.Add(element);
            }

            return result.ToArray();
        }

        /// <summary>
        ///     Gets the connection point which is connected to specified element.
        /// </summary>
        /// <param name="element">
        ///     The connected element.
        /// </param>
        /// <returns>
        ///     The connection point which is connected to the specified element.
        /// </returns>
        public ConnectionPoint GetFirstConnectionPoint(Element element)
        {
            // The start edge is asked first, and the end edge only when the start edge has no
            // match; the result is null when no page exists or the edges are invalid.
            return EdgesValid && Page != null
                       ? Edges.StartEdge.GetConnectionPoint(element) ?? Edges.EndEdge.GetConnectionPoint(element)
                       : null;
        }

        /// <summary>
        ///     Optimizes start and end connection points (e.g. after an element has been changed).
        /// </summary>
        public void OptimizeConnectionPoints()
        {
            // Skipped when no edge collection exists, so calling this on a fresh line does not
            // create the default edges.
            if (_Edges != null)
                foreach (var edge in Edges)
                    edge.OptimizeConnectionPoints();
        }

        #endregion

        #region Protected methods

        /// <summary>
        ///     Renders the element.
        /// </summary>
        /// <param name="dc">
        ///     The drawing context to render to.
        /// </param>
        /// <param name="renderOptions">
        ///     The render options.
        /// </param>
        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // Nothing is drawn for an empty edge collection.
            if (Edges.Count <= 0)
                return;

            var points = Edges.Select(e => e.Location.AsMm).ToList();
            // With a single edge, the end edge location is appended so that two points reach the
            // drawing code.
            if (Edges.Count == 1)
                points.Add(Edges.EndEdge.Location.AsMm); //Render line only between start and end
            // Cap drawing is chosen when either cap field exists and has a type other than None,
            // regardless of how many points there are.
            if ((_StartCap != null && _StartCap.CapType != LineCapType.None) || (_EndCap != null && _EndCap.CapType != LineCapType.None))
            {
                LineCap.DrawPolyLineWithCap(dc, LinePen.CreatePen(), StartCap, EndCap, points);
            }
            else if (points.Count == 2)
            {
                // Two points without caps are drawn as one straight segment.
                dc.DrawLine(LinePen.CreatePen(), points[0], points[1]);
            }
            else //draw as polygon
            {
                // Three or more points without caps are drawn as one polyline geometry.
                dc.DrawGeometry(null, LinePen.CreatePen(), WpfTools.CreatePolygonGeometry(false, true, points));
            }

            // The label is drawn after the line, so it appears on top of it.
            if (TextVisible)
            {
                Text.Render(dc, renderOptions);
            }
        }

        /// <inheritdoc />
        protected override void DoUpdateData()
        {
            // Base data is refreshed first, then the label value, and only then the label's
            // rotation and anchor.
            base.DoUpdateData();
            UpdateText();
            UpdateTextLocation();
        }

        /// <inheritdoc />
        protected override void RenderBackground(DrawingContext dc, ReportRenderOptions renderOptions) { }

        /// <inheritdoc />
        protected override void RenderBorder(DrawingContext dc, ReportRenderOptions renderOptions) { }

        #endregion

        #region Serialization

        /// <summary>
        ///     Serializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            // Written only when true; on load, a missing node leaves the false value set in
            // BeginDeserialization.
            if (TextVisible)
            {
                node.WriteBooleanElement("TextVisible", true);
            }

            //LinePenStyle
            node.PushNode("LinePenStyle");
            // The pen style is always written, even when it equals the default.
            LinePen.Serialize(node);
            node.PopNode();

            // Each cap node is written only if its field exists, as described for the StartCap
            // getter.
            if (_StartCap != null)
            {
                node.PushNode("StartCap");
                StartCap.Serialize(node);
                node.PopNode();
            }

            if (_EndCap != null)
            {
                node.PushNode("EndCap");
                EndCap.Serialize(node);
                node.PopNode();
            }

            //Text
            if (_Text != null)
            {
                // The label is written whenever it exists, whether or not it is visible.
                node.PushNode("Text");
                Text.Serialize(node);
                node.PopNode();
            }

            // Each edge is written in its own Edge node inside one Edges node; Deserialize reads
            // them back in the same order.
            node.PushNode("Edges");
            foreach (var edge in Edges)
            {
                node.PushNode("Edge");
                edge.Serialize(node);
                node.PopNode();
            }

            node.PopNode();

            // Only the non-default false value is stored, because BeginDeserialization resets the
            // flag to true.
            if (!EnableSelritraAutoUpdate)
            {
                node.WriteBooleanElement("EnableSelritraAutoUpdate", false);
            }

            if (!SelritraLineDataName.IsEmpty)
            {
                node.PushNode("SelritraLineDataName");
                // Type information is written before the data name itself.
                node.WriteTypeInfo(SelritraLineDataName);
                SelritraLineDataName.Serialize(node);
                node.PopNode();
            }
        }

        /// <summary>
        ///     Deserializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public override bool Deserialize(IReadableNode node)
        {
            // The base class gets the first chance at every node; a true result means it consumed
            // the node.
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                case "Text":
                    // A Text node always replaces any existing label with a fresh one before
                    // loading into it.
                    _Text = LineLabelElement.Create(_InspectionPlanService, _DataBindingService, _ElementStyleProvider, _LabelDataConditionResolver, this);
                    node.Deserialize(_Text);
                    return true;
                case "LinePenStyle":
                    _LinePen = PenStyle.Deserialize(node);
                    return true;
                case "StartCap":
                    _StartCap = new LineCap();
                    // Every child node is passed to the new cap, which picks out the values it
                    // knows.
                    foreach (var subNode in node.ReadNodes())
                    {
                        _StartCap.Deserialize(subNode);
                    }

                    return true;
                case "EndCap":
                    _EndCap = new LineCap();
                    foreach (var subNode in node.ReadNodes())
                    {
                        _EndCap.Deserialize(subNode);
                    }

                    return true;
                case "Edges":
                    // The old collection is unhooked so that its changes no longer reach
                    // OnEdgeChanged.
                    if (_Edges != null)
                        _Edges.Changed -= OnEdgeChanged;
                    _Edges = new EdgeCollection(this);
                    // Start at MaxValue so the first edge read sets both minimums.
                    var minX = double.MaxValue;
                    var minY = double.MaxValue;
                    foreach (var edgeNode in node.ReadNodes("Edge"))
                    {
                        var edge = new Edge();
                        edge.Deserialize(edgeNode);
                        minX = Math.Min(minX, edge.Location.AsMm.X);
                        minY = Math.Min(minY, edge.Location.AsMm.Y);
                        _Edges.Add(edge);
                    }

                    // Shifts the edges so the smallest X and Y become 0; for example, edges at
                    // (10,5) and (30,20) mm are stored as (0,0) and (20,15).
                    foreach (var edge in _Edges)
                        edge.Location -= new UnitPoint(minX, minY, PageUnit.Mm);

                    // Since v2.8 line is no longer about flipping horizontally or vertically.
                    // So we need to move the transformation to the min location.
                    if (node.Version >= Version28)
                        Transform.Location += new UnitPoint(minX, minY, PageUnit.Mm);

                    // Hooked only after all edges are added, so loading does not raise edge-change
                    // notifications or move the label.
                    _Edges.Changed += OnEdgeChanged;
                    return true;
                case "TextVisible":
                    // Sets the field directly; no label is created at this point.
                    _TextVisible = node.ReadBooleanElement();
                    return true;

                //update backward compatibility for variables automatic connection end
                case "IsSelritraLine":
                    // Old files wrote the auto-update flag as IsSelritraLine; its value is only taken
                    // from 4.8 on, from 4.4 build 20 or later, or from 4.6 build 4 or later. Other
                    // versions still consume the node but keep the default of true set in
                    // BeginDeserialization.
                    if (node.Version >= Version48 || (node.Version.Major == 4 && ((node.Version.Minor == 4 && node.Version.Build >= 20) || (node.Version.Minor == 6 && node.Version.Build >= 4))))
                    {
                        // update to new data connection setting
                        _EnableSelritraAutoUpdate = node.ReadBooleanElement();
                    }

                    // The node counts as consumed whether or not its value was taken.
                    return true;

                case "EnableSelritraAutoUpdate":
                    // The current node name is read for any file version.
                    _EnableSelritraAutoUpdate = node.ReadBooleanElement();
                    return true;

                case "SelritraLineDataName":
                    // Reading the name back restores the value that Serialize writes only when it
                    // is not empty.
                    SelritraLineDataName = DataName.Deserialize(node);
                    return true;

                default:
                    // Unknown nodes return false so the caller can deal with them.
                    return false;
            }
        }

        /// <inheritdoc />
        public override void BeginDeserialization(Version version)
        {
            // Resets the fields whose nodes Serialize may omit, so any missing node leaves no
            // caps, a hidden label with no label object, and auto-update enabled.
            base.BeginDeserialization(version);
            _StartCap = _EndCap = null;
            _TextVisible = false;
            _Text = null;
            _EnableSelritraAutoUpdate = true;
        }

        /// <inheritdoc />
        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            // Replaces any earlier connection points with a new start and end pair once loading
            // has finished.
            _ConnectionPoints = new ConnectionPointCollection(
                new LineConnectionPoint(EdgeType.Start),
                new LineConnectionPoint(EdgeType.End));
        }

        #endregion

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // The "LinePen+" key is the composite pen and cap entry; it is placed first, followed
            // by TextVisible and Text, with the auto-update flag placed last.
            propertyDescriptors["LinePen+"].EditorProperties.Position = 1;
            propertyDescriptors[nameof(TextVisible)].EditorProperties.Position = 2;
            propertyDescriptors[nameof(Text)].EditorProperties.Position = 3;
            propertyDescriptors[nameof(EnableSelritraAutoUpdate)].EditorProperties.Position = 100;

            // The Text entry is visible only while TextVisible is true; RefreshEditorOnChange on
            // TextVisible re-runs this method when the flag changes.
            propertyDescriptors[nameof(Text)].IsVisible = TextVisible;

            // Properties that do not apply to lines, such as the transform, border, background and
            // pinning, are removed from the grid.
            propertyDescriptors.Remove("Transform");
            propertyDescriptors.Remove(nameof(CanOptimizeConnectionPoint));
            propertyDescriptors.Remove(nameof(Border));
            propertyDescriptors.Remove(nameof(BackgroundBrush));
            propertyDescriptors.Remove(nameof(Pinned));
        }

        /// <inheritdoc />
        protected override void OnLinkIDChanged(Dictionary<ElementID, ElementID> linkIdMapping)
        {
            base.OnLinkIDChanged(linkIdMapping);

            // Connected elements can only be found through the page, so nothing is remapped
            // without one.
            if (Page == null) return;

            // When the start edge's stored element ID is a key in the mapping, the edge is
            // reconnected to the element with the mapped ID at the same connection point ID.
            if (Edges.StartEdge.ElementConnectionSpecified
                && linkIdMapping.TryGetValue(Edges.StartEdge.ConnectedElementID, out var connectedElementID))
            {
                var element = ElementFinder.Find(Page, connectedElementID);
                // If no element with the mapped ID is found, the edge keeps its current
                // connection.
                if (element != null)
                    Edges.StartEdge.Connect(element, element.ConnectionPoints[Edges.StartEdge.ConnectionPointID]);
            }

            // The end edge is remapped in the same way, independently of the start edge.
            if (Edges.EndEdge.ElementConnectionSpecified
                && linkIdMapping.TryGetValue(Edges.EndEdge.ConnectedElementID, out connectedElementID))
            {
                var element = ElementFinder.Find(Page, connectedElementID);
                if (element != null)
                    Edges.EndEdge.Connect(element, element.ConnectionPoints[Edges.EndEdge.ConnectionPointID]);
            }
        }
    }
}
