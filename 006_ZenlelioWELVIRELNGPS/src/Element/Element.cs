/*
 * Base class for every report element. It holds the element's geometry through an
 * ElementTransform, its appearance (border, background and margin), its flag bits, its hyper
 * references and an optional data binding. Geometry derived from these values is cached: the path,
 * the bounds, the local matrix, the global matrix and the hit-test path. OnChanged or SetParent
 * clears that cache, and OnChanged also tells listeners and the page. Render pushes the element's
 * transform and draws through RenderCore: the background, then either the data-binding status text
 * or the DoRender override, then the border. Serialize writes mostly values that differ from the
 * defaults. Deserialize reads one named node per call and must be wrapped by BeginDeserialization
 * and EndDeserialization, which reset the defaults first and then restore connection points and
 * notify listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Types;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.Plot;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using SysFonts = System.Drawing.SystemFonts;
using PointF = System.Drawing.PointF;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    using Zenlelio.WELVIREL.NGPS.Property.Metadata;
    using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
    using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
    using Attributes = Zenlelio.WELVIREL.PiWeb.PropertyGrid;
    using IPropertyAdjust = Zenlelio.WELVIREL.PiWeb.PropertyGrid.IPropertyAdjust;
    using WellKnownCategories = Zenlelio.WELVIREL.PiWeb.PropertyGrid.WellKnownCategories;

    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.SelritraInfoProviderPopupMenu), TopMostPopup = true, Position = 50)]
    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.ElementPopupMenu), TopMostPopup = true, Position = 100)]
    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.ZOrderPopupMenu), TopMostPopup = true, Position = 200)]
    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.ElementAppearancePopupMenu), TopMostPopup = true, Position = 300)]
    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.GroupPopupMenu), Position = 400)]
    [Zenlelio.WELVIREL.NGPS.Attributes.PopupMenu(typeof(Design.CutCopyPastePopupMenu), TopMostPopup = true, Position = 600)]
    [Zenlelio.WELVIREL.NGPS.Attributes.Deletable(true)]
    public abstract partial class Element : IExtendedSerializable, IPropertyAdjust, ISystemVarCollectionProvider, ISystemVarConnectedElement, IDataBindingSource
    {
        /// <summary>
        /// Packs several boolean states into the single _Flags field so GetFlag and SetFlag can
        /// test and change them by mask; the trailing comments note which bits Serialize writes and
        /// in which state.
        /// </summary>
        [Flags]
        private enum ElementFlags
        {
            None = 0,
            Pinned = 1, // property only serialized if set to "true"
            DeserializationInProgress = 2,
            CanOptimizeConnectionPoint = 4, // serialized only when set to "false"
            HasGroupConnectionPoints        = 16, // serialized only when set to "false"
            DataSourcePropertyVisible = 32,
            SupportsCadLocations      = 64,
            SupportsHyperRefs         = 128,
        }

        public const string DataProperty = "Data";

        protected static readonly Version Version74 = new Version("7.4");

        /// <summary>
        /// Shared result for DependentVariables when no expression is found, so that getter does
        /// not allocate an empty array on every call.
        /// </summary>
        private static readonly string[] EmptyStringArray = new string[0];
        /// <summary>
        /// Transparent default background; the BackgroundBrush setter substitutes it for null,
        /// Serialize skips writing it, and RenderBackground draws nothing for a solid transparent
        /// brush.
        /// </summary>
        public static readonly BrushStyle DefaultBackgroundBrush = new BrushStyle(Colors.Transparent, 1d);
        public static readonly UnitValue MinElementSize = new UnitValue(2, PageUnit.Mm);
        /// <summary>
        /// Size used by the parameterless constructor, 25 by 10 millimetres.
        /// </summary>
        private static readonly UnitSize ElementDefaultSize = new UnitSize(25, 10, PageUnit.Mm);

        /// <summary>
        /// Created lazily with the default points by the ConnectionPoints getter, or replaced while
        /// deserializing a connection point node.
        /// </summary>
        private ConnectionPointCollection _ConnectionPoints;
        /// <summary>
        /// Null stands for the default border; the Border getter returns BorderStyle.DefaultBorder
        /// for null, and Deserialize turns a read default border back into null.
        /// </summary>
        private BorderStyle _Border = null;
        private BrushStyle _BackgroundBrush = DefaultBackgroundBrush;
        private Padding _Margin = Padding.Empty;

        /// <summary>
        /// Stays null until the DataBinding getter is first read or a DataBinding node is
        /// deserialized; Serialize writes a binding only when this field is non-null, so merely
        /// reading the property makes one appear in the output.
        /// </summary>
        private DataBinding _DataBinding = null;

        /// <summary>
        /// Element identity: Equals and GetHashCode use only this value; it is replaced by
        /// AssignLinkID, MakeUniqueLinkID and the "Id" node in Deserialize.
        /// </summary>
        [Browsable(false)]
        public ElementID ID { get; private set; } = ElementID.Create();

        protected static readonly log4net.ILog _Log = log4net.LogManager.GetLogger("Element");

        /// <summary>
        /// Shared read-only set of the eight side and corner points; Deserialize wraps it in a
        /// copy-on-write collection when a loaded collection holds only default points.
        /// </summary>
        protected static readonly ConnectionPointCollection DefaultConnectionPointsCollection = new ReadOnlyConnectionPointCollection(
            DefaultConnectionPoint.Top,
            DefaultConnectionPoint.Left,
            DefaultConnectionPoint.Bottom,
            DefaultConnectionPoint.Right,
            DefaultConnectionPoint.TopLeft,
            DefaultConnectionPoint.TopRight,
            DefaultConnectionPoint.BottomRight,
            DefaultConnectionPoint.BottomLeft);

        /// <summary>
        /// Shared empty arrays substituted for null by the LastConnectedSelritraInfoProviders and
        /// HyperRef setters and by BeginDeserialization.
        /// </summary>
        private static readonly ElementID[] EmptyLinkIDList = new ElementID[0];
        private static readonly HyperRefAction[] EmptyHyperRefList = new HyperRefAction[0];

        private string _DisplayName;
        private string _SelectionGroup;
        /// <summary>
        /// Never null as far as this class sets it, so AddDependentVariables,
        /// RequestedMeasurementDataOnUpdate and Serialize enumerate it without a null check.
        /// </summary>
        private HyperRefAction[] _HyperRef = EmptyHyperRefList;
        private ModificationHelper _ModificationHelper;

        /// <summary>
        /// Geometry caches: path and bounds are filled together by UpdateElementPathAndBounds, so
        /// _ElementBounds is only meaningful while _ElementPath is non-null; the two matrices are
        /// filled by RenderTransform and GlobalRenderTransform, and OnChanged and SetParent clear
        /// all of them.
        /// </summary>
        private Geometry _ElementPath;
        private Rect _ElementBounds;
        private Transform _ElementMatrix;
        private Transform _GlobalMatrix;

        /// <summary>
        /// Failure recorded by UpdateData and cleared at its next call; Render rethrows it to draw
        /// the error placeholder instead of the content.
        /// </summary>
        private Exception _UpdateDataException;
        private ElementID[] _LastConnectedSelritraInfoProviders = EmptyLinkIDList;

        private TemplateInfo _TemplateInfo;

        /// <summary>
        /// Starting flag state: connection point optimisation, group connection points, CAD
        /// locations and hyper references are on; Pinned, DeserializationInProgress and
        /// DataSourcePropertyVisible are off.
        /// </summary>
        private Element.ElementFlags _Flags = Element.ElementFlags.CanOptimizeConnectionPoint
                                              | Element.ElementFlags.HasGroupConnectionPoints
                                              | Element.ElementFlags.SupportsCadLocations
                                              | Element.ElementFlags.SupportsHyperRefs;

        /// <summary>
        /// Backing fields written through Set by the public setters, or written directly by the
        /// Silent methods without raising OnChanged.
        /// </summary>
        private DataGroupingType _DataGroupingType;
        private DataSourceType _DataSource;

        /// <summary>
        /// Delegates to the main constructor with the 25 by 10 millimetre default size and every
        /// transformation allowed.
        /// </summary>
        protected Element()
            : this(ElementDefaultSize, AllowedTransformation.All)
        {
        }

        protected Element(UnitSize initialSize, AllowedTransformation allowedTransformations)
        {
            // The transform is created first and receives this element as its owner, before the
            // evaluable properties are wired up.
            Transform = new ElementTransform(this, allowedTransformations, initialSize);

            // Visible and Printable are built with the same constructor arguments; each Changed
            // subscription routes their edits through OnChanged so caches are cleared and the page
            // is told.
            Visible = new Evaluable<bool>(true, false, null, false);
            Visible.Changed += (s, e) => OnChanged(nameof(Visible));
            Printable = new Evaluable<bool>(true, false, null, false);
            Printable.Changed += (s, e) => OnChanged(nameof(Printable));
        }

        /// <summary>
        /// Raised at the end of OnChanged with the changed property name; EndDeserialization raises
        /// it with an empty name.
        /// </summary>
        public event PropertyChangedEventHandler Changed;

        [I18NName("Prop.Printable", typeof(Element))]
        [I18NDescription("Printable", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty(PresenterType = typeof(Property.ViewModels.EvaluableBoolPropertyViewModel))]
        [EvaluableBoolPropertyMetadata]
        public Evaluable<bool> Printable { get; }

        [I18NName("Prop.IsVisible", typeof(Element))]
        [I18NDescription("IsVisible", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty(PresenterType = typeof(Property.ViewModels.EvaluableBoolPropertyViewModel))]
        [EvaluableBoolPropertyMetadata]
        public Evaluable<bool> Visible { get; }

        /// <summary>
        /// Null when the element is not attached to a page.
        /// </summary>
        [Browsable(false)]
        protected ReportSynchronizationContext SynchronizationContext => Page?.SynchronizationContext;

        [Obsolete("This property should not be used anymore. Please pass the services that might be needed via the constructor of your object.")]
        [Browsable(false)]
        public DataProvider DataProvider => Page?.DataProvider;

        [Browsable(false)]
        public virtual DataGroupingType DataGroupingType
        {
            // Set raises OnChanged only for a different value; SetDataGroupingTypeSilent writes
            // the field without any notification.
            get => _DataGroupingType;
            set => Set(ref _DataGroupingType, value);
        }

        [I18NName("Prop.DataSource", typeof(Element))]
        [I18NDescription("DataSource", typeof(Element))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        [EnumPropertyMetadata(ResourceType = typeof(DataSourceType))]
        public DataSourceType DataSource
        {
            get => _DataSource;
            set => Set(ref _DataSource, value);
        }

        /// <summary>
        /// True only for a solid transparent or solid white background; any other brush, and a null
        /// brush, give false.
        /// </summary>
        [Browsable(false)]
        public virtual bool NeedBorder => BackgroundBrush != null && (BackgroundBrush.IsSolidTransparentBrush() || BackgroundBrush.IsSolidWhiteBrush());

        [Browsable(false)]
        public virtual TemplateInfo TemplateInfo
        {
            // Computed on every read and never stored: an explicitly assigned value wins,
            // otherwise one is derived from the element's type or its group category.
            get
            {
                TemplateInfo templateInfo = _TemplateInfo;

                if (templateInfo == null)
                {
                    Group group = this as Group;

                    // A group with a non-empty category gets group template info built from that
                    // category and its name.
                    if (!string.IsNullOrEmpty(group?.Category))
                    {
                        templateInfo = GroupTemplateInfo.Create(group.Category, group.Name);
                    }
                    else
                    {
                        // TryGetValue writes null into type when no mapping exists, so the
                        // element's own type has to be read again on failure.
                        Type type = GetType();

                        // Some elements have an exchange mapping, i.e. they are exchanged with other elements when dragged into a report.
                        if (!ElementTemplateInfo.ElementTemplateInfoMappingTable.TryGetValue(type, out type))
                        {
                            type = GetType();
                        }

                        // The null test covers a mapping whose target is null; template info is
                        // built only for types that are toolbox-visible and marked as exchangeable
                        // templates, otherwise the result stays null.
                        if (type != null && ToolboxVisibleAttribute.IsVisible(type) && ExchangeableElementAttribute.IsExchangeableTemplate(type))
                        {
                            templateInfo = ElementTemplateInfo.Create(type);
                        }
                    }
                }

                return templateInfo;
            }
            set => _TemplateInfo = value;
        }

        [Browsable(false)]
        public WorkTemplate OriginatingTemplate { get; set; }

        [I18NName("Prop.HyperRef", typeof(Element))]
        [I18NDescription("HyperRef", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty(PresenterType = typeof(Property.ViewModels.HyperRefActionPropertyViewModel), RefreshEditorOnChange = true)]
        public virtual HyperRefAction[] HyperRef
        {
            get => _HyperRef;
            // A null assignment becomes the shared empty array, which keeps the field enumerable
            // everywhere.
            set => Set(ref _HyperRef, value ?? EmptyHyperRefList);
        }

        [I18NDescription("DisplayName", typeof(Element))]
        [Browsable(false)]
        public virtual string DisplayName => _DisplayName ?? (_DisplayName = I18NDescriptionAttribute.GetDescription(GetType()));

        [Browsable(false)]
        public virtual ISizedIcons TitleImage => IconAttribute.GetIconFor(GetType());

        [Browsable(false)]
        public virtual string TitleDescription => I18NTooltipAttribute.GetTooltip(GetType());

        [Browsable(false)]
        public virtual string Description => string.Empty;

        [Attributes.Style(false)]
        [I18NName("Prop.Border", typeof(Element))]
        [I18NDescription("Border", typeof(Element))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public virtual BorderStyle Border
        {
            // A null field reads as the default border, so callers never see null here.
            get => _Border ?? BorderStyle.DefaultBorder;
            set => Set(ref _Border, value);
        }

        [Attributes.Style(false)]
        [I18NName("Prop.BackgroundBrush", typeof(Element))]
        [I18NDescription("BackgroundBrush", typeof(Element))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public virtual BrushStyle BackgroundBrush
        {
            get => _BackgroundBrush;
            // Null becomes the transparent default, which keeps the field non-null after a setter
            // call.
            set => Set(ref _BackgroundBrush, value ?? DefaultBackgroundBrush);
        }

        [I18NName("Prop.Margin", typeof(Element))]
        [I18NDescription("Margin", typeof(Element))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public virtual Padding Margin
        {
            get => _Margin;
            // Set has already raised OnChanged when it returns true; only a real change also makes
            // the nearest container recompute its layout, and a null value is stored as
            // Padding.Empty.
            set
            {
                if (Set(ref _Margin, value ?? Padding.Empty))
                {
                    ParentContainer?.Layout.InvalidateLayout();
                }
            }
        }

        [I18NName("Prop.SelectionGroup", typeof(Element))]
        [I18NDescription("SelectionGroup", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public string SelectionGroup
        {
            // An unset group reads as an empty string, so Serialize's IsNullOrEmpty test skips
            // both null and empty.
            get => _SelectionGroup ?? "";
            set => Set(ref _SelectionGroup, value);
        }

        /// <summary>
        /// The base version walks up the parent chain, so an element without a parent has no page.
        /// </summary>
        [Browsable(false)]
        public virtual Page Page => Parent?.Page;

        [Browsable(false)]
        public Transform RenderTransform
        {
            // Builds the local matrix from the transform around the centre point of the current
            // size in millimetres, freezes it, and keeps it until OnChanged or SetParent clears
            // it.
            get
            {
                Transform matrix = _ElementMatrix;

                if (matrix == null)
                {
                    matrix = Transform.ToMatrix(GetCenterPoint(Transform.Size).AsMm, true);
                    matrix.Freeze();
                }

                _ElementMatrix = matrix;

                return matrix;
            }
        }

        /// <summary>
        /// Built once by CreateGlobalRenderTransform and reused until a change to this element or
        /// to an ancestor clears it.
        /// </summary>
        [Browsable(false)]
        public Transform GlobalRenderTransform => _GlobalMatrix ?? (_GlobalMatrix = CreateGlobalRenderTransform());

        [Browsable(false)]
        public double GlobalRotationAngle
        {
            // Adds the rotation of this element and of every ancestor, then passes the sum to
            // Angle.AdjustAngle; for example 30 degrees here and 45 on the parent give 75 before
            // that adjustment.
            get
            {
                var rotationAngle = 0d;

                for (Element element = this; element != null; element = element.Parent)
                {
                    rotationAngle += element.Transform.RotationAngle;
                }

                return Angle.AdjustAngle(rotationAngle);
            }
        }

        [Browsable(false)]
        public Geometry ElementPath
        {
            // Fills the path and bounds cache on first use after a change.
            get
            {
                UpdateElementPathAndBounds();

                return _ElementPath;
            }
        }

        /// <summary>
        /// Pairs the zoom a hit-test path was made for with the geometry; CalculateHitTestPath
        /// keeps only paths made for the element's current size here.
        /// </summary>
        protected Tuple<double, Geometry> CachedHitTestPath { get; private set; }

        /// <summary>
        /// Off by default; AdjustProperties hides the DataSource entry from the property grid while
        /// this is false.
        /// </summary>
        protected bool DataSourcePropertyVisible
        {
            get => GetFlag(ElementFlags.DataSourcePropertyVisible);
            set => SetFlag(ElementFlags.DataSourcePropertyVisible, value);
        }

        /// <summary>
        /// Flag indiciating whether the element supports a CAD location.
        /// </summary>
        /// <remarks>
        /// Defaults to <see langword="true"/>
        /// </remarks>
        public bool SupportsCadLocations
        {
            get => GetFlag(ElementFlags.SupportsCadLocations);
            protected set => SetFlag(ElementFlags.SupportsCadLocations, value);
        }

        /// <summary>
        /// Flag indiciating whether the element supports HyperRef.
        /// </summary>
        /// <remarks>
        /// Defaults to <see langword="true"/>
        /// </remarks>
        public bool SupportsHyperRefs
        {
            get => GetFlag(ElementFlags.SupportsHyperRefs);
            protected set => SetFlag(ElementFlags.SupportsHyperRefs, value);
        }

        [I18NName("Prop.BoundsLocation", typeof(Element))]
        [I18NDescription("BoundsLocation", typeof(Element))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public UnitPoint BoundsLocation
        {
            // Top-left corner of the element's bounds in parent coordinates, which for a rotated
            // element is the corner of the enclosing box and not the transform location.
            get => new UnitPoint(GetBounds(BoundsReference.Parent).Location, PageUnit.Mm);
            set
            {
                // Moves the element by the difference between the old and the new corner; bounds
                // at (10, 5) and a new value of (12, 5) give old minus new of (-2, 0), so Location
                // grows by 2 in X, and differences inside the transform epsilon change nothing.
                UnitPoint oldLocation = BoundsLocation;

                if (oldLocation.AsMm.X.IsEqualTo(value.AsMm.X, ElementTransform.ValueChangeEpsilon)
                    && oldLocation.AsMm.Y.IsEqualTo(value.AsMm.Y, ElementTransform.ValueChangeEpsilon)
                )
                {
                    return;
                }

                Transform.Location -= oldLocation - value;
            }
        }

        /// <summary>
        /// Changed only through SetParent, which also clears caches and raises the parent-set
        /// hooks.
        /// </summary>
        [Browsable(false)]
        public Element Parent { get; private set; }

        [Browsable(false)]
        public Container ParentContainer
        {
            // Skips ancestors that are not containers and returns the nearest one, or null when no
            // ancestor is a container.
            get
            {
                var current = Parent;

                while (current != null && !(current is Container))
                {
                    current = current.Parent;
                }

                return current as Container;
            }
        }

        protected bool DeserializationInProgress => GetFlag(ElementFlags.DeserializationInProgress);

        /// <summary>
        /// An element that returns true has its own caches cleared whenever a descendant changes or
        /// is re-parented, as done in OnChanged and SetParent.
        /// </summary>
        protected virtual bool InvalidateOnChildChange => false;

        /// <summary>
        /// Created on first use through the overridable InitializeModificationHelper, so a derived
        /// type can supply its own helper.
        /// </summary>
        [Browsable(false)]
        public ModificationHelper ModificationHelper => _ModificationHelper ?? (_ModificationHelper = InitializeModificationHelper());

        [Browsable(false)]
        public virtual Rect GlobalSnapLineBounds => GetBounds(BoundsReference.Global);

        [Browsable(false)]
        public ElementID[] LastConnectedSelritraInfoProviders
        {
            get => _LastConnectedSelritraInfoProviders;
            // Null is stored as the shared empty array; after a change, any zero-length array is
            // replaced by the shared one as well, because Set compares arrays by reference and a
            // later assignment of the shared empty array then counts as no change.
            set
            {
                if (Set(ref _LastConnectedSelritraInfoProviders, value ?? EmptyLinkIDList))
                {
                    if (_LastConnectedSelritraInfoProviders.Length == 0)
                    {
                        _LastConnectedSelritraInfoProviders = EmptyLinkIDList;
                    }
                }
            }
        }

        /// <summary>
        /// Null means no children; FindAllChildItems treats null and an empty sequence alike.
        /// </summary>
        protected virtual IEnumerable<Element> ChildItems => null;

        [Browsable(false)]
        public virtual bool IsPinnable => true;

        [I18NName("Prop.Pinned", typeof(Element))]
        [I18NDescription("Pinned", typeof(Element))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public virtual bool Pinned
        {
            get => GetFlag(ElementFlags.Pinned);
            set
            {
                // Written through the flag bits instead of Set, so the change test and the
                // OnChanged call are done here by hand.
                if (GetFlag(ElementFlags.Pinned) != value)
                {
                    SetFlag(ElementFlags.Pinned, value);

                    OnChanged(nameof(Pinned));
                }
            }
        }

        [I18NName("Prop.ElementTransform", typeof(Element))]
        [I18NDescription("ElementTransform", typeof(Element))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        public ElementTransform Transform { get; }

        [I18NName("Prop.CanOptimizeConnectionPoint", typeof(Element))]
        [I18NDescription("CanOptimizeConnectionPoint", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        [PropertyMetadata(Default = true)]
        [DefaultValue(true)]
        public virtual bool CanOptimizeConnectionPoint
        {
            get => GetFlag(ElementFlags.CanOptimizeConnectionPoint);
            set
            {
                // The flag is stored before OptimizeLinks runs so that the page sees the new
                // value, and listeners are told only after the links have been optimized.
                if (GetFlag(ElementFlags.CanOptimizeConnectionPoint) != value)
                {
                    SetFlag(ElementFlags.CanOptimizeConnectionPoint, value);

                    // Set this property first, because OptimizeLinks checks if we are allowed
                    // to optimize our link points.
                    OptimizeLinks();

                    OnChanged(nameof(CanOptimizeConnectionPoint));
                }
            }
        }

        [I18NName("Prop.HasGroupConnectionPoints", typeof(Element))]
        [I18NDescription("HasGroupConnectionPoints", typeof(Element))]
        [I18NCategory("Misc", typeof(WellKnownCategories))]
        [Attributes.EditorProperty]
        [PropertyMetadata(Default = true)]
        [DefaultValue(true)]
        public bool HasGroupConnectionPoints
        {
            get => GetFlag(ElementFlags.HasGroupConnectionPoints);
            set
            {
                // Only a real change raises OnChanged; Serialize writes this flag only when it is
                // false.
                if (GetFlag(ElementFlags.HasGroupConnectionPoints) != value)
                {
                    SetFlag(ElementFlags.HasGroupConnectionPoints, value);

                    OnChanged(nameof(HasGroupConnectionPoints));
                }
            }
        }

        [Browsable(false)]
        public virtual ConnectionPointCollection ConnectionPoints
        {
            get
            {
                // First access builds a new collection holding the default points, so this getter
                // never returns null.
                if (_ConnectionPoints == null)
                {
                    _ConnectionPoints = new ConnectionPointCollection();
                    ConnectionPointCollection.AddDefaultConnectionPoints(_ConnectionPoints);
                }

                return _ConnectionPoints;
            }
        }

        [Obsolete]
        public IInspectionPlanService InspectionPlanService => DataProvider?.InspectionPlanService;

        /// <summary>
        /// Multiplies the element's own matrix by each ancestor's matrix from the parent outward;
        /// with WPF's row-vector matrices a point goes through this element first, then the parent,
        /// up to the root. The result is frozen.
        /// </summary>
        private Transform CreateGlobalRenderTransform()
        {
            var matrix = RenderTransform.Value;

            for (var element = Parent; element != null; element = element.Parent)
            {
                matrix *= element.RenderTransform.Value;
            }

            var result = new MatrixTransform(matrix);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Writes the value without OnChanged, so no cache is cleared and no Changed event is
        /// raised.
        /// </summary>
        protected void SetDataGroupingTypeSilent(DataGroupingType dataGroupingType)
        {
            _DataGroupingType = dataGroupingType;
        }

        protected void SetDataSourceTypeSilent(DataSourceType dataSourceType)
        {
            _DataSource = dataSourceType;
        }

        public bool IsVisible(bool designMode, ReportRenderOptions renderOptions)
        {
            // Printing uses only Printable; other outputs show every element in design mode and
            // otherwise evaluate Visible, so a hidden element still appears in the designer, but a
            // non-printable element is left out of printing even in design mode.
            if (renderOptions == ReportRenderOptions.Printer)
                return Printable.GetValue(this);
            else
                return designMode || Visible.GetValue(this);
        }

        /// <summary>
        /// Breadth-first walk over ChildItems that collects every descendant, excluding this
        /// element itself.
        /// </summary>
        private IList<Element> FindAllChildItems()
        {
            var result = new List<Element>(16);
            var queue = new Queue<Element>(16);
            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var children = current.ChildItems;

                if (children != null)
                {
                    foreach (var child in children)
                    {
                        result.Add(child);
                        queue.Enqueue(child);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Clears this element's geometry caches, the caches of ancestors that ask for it, and the
        /// global matrix of every descendant, because a descendant's global matrix contains this
        /// element's matrix; then it raises Changed and tells the page.
        /// </summary>
        protected virtual void OnChanged([CallerMemberName] string propertyName = null)
        {
            _ElementPath = null;
            _ElementMatrix = null;
            _GlobalMatrix = null;

            CachedHitTestPath = null;

            for (Element parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent.InvalidateOnChildChange)
                {
                    parent._ElementPath = null;
                    parent._ElementMatrix = null;
                    parent._GlobalMatrix = null;

                    parent.CachedHitTestPath = null;
                }
            }

            // Descendants keep their own path and local matrix, which do not depend on this
            // element.
            foreach (var element in FindAllChildItems())
            {
                element._GlobalMatrix = null;
            }

            Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            Page?.OnChildChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the default equality comparer, which compares arrays by reference; it returns false
        /// and raises nothing when the values are equal, otherwise it stores the value and calls
        /// OnChanged with the caller's property name.
        /// </summary>
        protected bool Set<T>(ref T field, T newValue = default(T), [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
                return false;

            field = newValue;
            OnChanged(propertyName);

            return true;
        }

        private void DataBinding_Changed(object sender, PropertyChangedEventArgs e)
        {
            OnChanged(nameof(DataBinding));
        }

        /// <summary>
        /// Ensures the cache, then returns the local rectangle or its axis-aligned box after the
        /// parent or global transform; any reference other than Local or Parent is treated as
        /// global. A 20 by 10 rectangle rotated 90 degrees gives a 10 by 20 box.
        /// </summary>
        public Rect GetBounds(BoundsReference reference)
        {
            UpdateElementPathAndBounds();

            switch (reference)
            {
                case BoundsReference.Local:
                    return _ElementBounds;

                case BoundsReference.Parent:
                    return RenderTransform.TransformBounds(_ElementBounds);

                default:
                    return GlobalRenderTransform.TransformBounds(_ElementBounds);
            }
        }

        [Browsable(false)]
        public virtual UnitPoint GetCenterPoint(UnitSize size)
        {
            return (UnitPoint)size / 2;
        }

        public void BringToFront()
        {
            // Acts only when the parent is a container; the child count is passed as the target
            // index.
            if (Parent is Container c)
                c.Children.Move(this, c.Children.Count);
        }

        public void BringOneLevelToFront()
        {
            if (Parent is Container c)
                c.Children.Move(this, c.Children.IndexOf(this) + 1);
        }

        public void SendToBack()
        {
            (Parent as Container)?.Children.Move(this, 0);
        }

        public void SendOneLevelToBack()
        {
            // The count check skips a lone child; otherwise the target index is one less than the
            // current position.
            if (Parent is Container c && c.Children.Count > 1)
                c.Children.Move(this, c.Children.IndexOf(this) - 1);
        }

        public void AssignLinkID(ElementID id)
        {
            // Replaces the ID without OnChanged, so no cache is cleared and no event is raised.
            ID = id;
        }

        /// <summary>
        /// Gives every element returned by FindAll a fresh ID while recording old to new IDs. Only
        /// when all IDs are replaced does it call OnLinkIDChanged on this element and then on each
        /// found element, so every hook sees the complete mapping, which the method also returns.
        /// </summary>
        public Dictionary<ElementID, ElementID> MakeUniqueLinkID()
        {
            var affectedContainers = new HashSet<Container>();
            var mapping = new Dictionary<ElementID, ElementID>();

            foreach (var elt in this.FindAll<Element>(true, true, false))
            {
                var oldId = elt.ID;
                elt.ID = ElementID.Create();
                mapping[oldId] = elt.ID;

                if (elt.ParentContainer != null)
                    affectedContainers.Add(elt.ParentContainer);
            }

            OnLinkIDChanged(mapping);

            foreach (var item in this.FindAll<Element>(true, true, false))
            {
                item.OnLinkIDChanged(mapping);
            }

            return mapping;
        }

        /// <summary>
        /// Called when new link ids are created - prevents object reference break.
        /// </summary>
        protected virtual void OnLinkIDChanged(Dictionary<ElementID, ElementID> linkIdMapping)
        {
        }

        /// <summary>
        /// Equality depends only on the ID, so two distinct objects with the same ID compare equal,
        /// consistent with GetHashCode.
        /// </summary>
        public bool Equals(Element other)
        {
            return other != null
                   && other.ID == ID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Element);
        }

        [SuppressMessage("Microsoft.Usage", "CA2303:Do not hardcode locale-specific strings as parameters", Justification = "Just a technical simplification.")]
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public virtual void Render(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // Skips drawing entirely when IsVisible returns false for the current mode and output.
            if (!IsVisible(DesignMode, renderOptions))
                return;

            // Everything below draws in the element's local millimetre coordinates; the finally
            // block pops this transform on every path, including the early return for empty tiles.
            dc.PushTransform(RenderTransform);

            try
            {
                // A stored UpdateData failure is rethrown so the catch block draws the error
                // placeholder instead of the content.
                if (_UpdateDataException != null)
                    throw _UpdateDataException;

                // A licensed type renders directly; otherwise the content is rasterised and drawn
                // as a faint grey image.
                if (PiWebFeatureSwitch.IsLicensed(GetType()))
                    RenderCore(dc, renderOptions);
                else
                {
                    // Build watermark tiles
                    var tiles = new DrawingGroup();

                    using (var drawingContext = tiles.Open())
                        RenderCore(drawingContext, renderOptions);

                    // Content with empty bounds produces no image, and nothing more is drawn.
                    var tilesBounds = tiles.Bounds;

                    if (tilesBounds.IsEmpty)
                        return;

                    // Moves the content to the origin, then scales millimetres to 96 dpi pixels at
                    // 96/25.4, about 3.78; a 25 millimetre wide element becomes about 94 pixels
                    // after truncation to int.
                    tiles.Transform = new TransformGroup
                    {
                        Children =
                        {
                            new TranslateTransform(-tilesBounds.X, -tilesBounds.Y),
                            new ScaleTransform(
                                96d / 25.4,
                                96d / 25.4
                            )
                        }
                    };

                    // Add white backplate
                    tiles.Children.Insert(0, new GeometryDrawing
                    {
                        Brush = Brushes.White,
                        Geometry = new RectangleGeometry(tilesBounds)
                    });

                    // Pixel size of the bitmap, read after the transform and truncated towards
                    // zero.
                    var tilesWidth = (int)tiles.Bounds.Width;
                    var tilesHeight = (int)tiles.Bounds.Height;

                    // Converts the rendered bitmap to 8-bit greyscale.
                    var imageSource = new FormatConvertedBitmap();
                    imageSource.BeginInit();
                    imageSource.Source = tiles.ToBitmap(tilesWidth, tilesHeight, 96, 96);
                    imageSource.DestinationFormat = PixelFormats.Gray8;
                    imageSource.EndInit();

                    // Draws the greyscale image at 20 percent opacity over the element's original
                    // bounds, then pops that opacity.
                    dc.PushOpacity(0.2);
                    dc.DrawImage(imageSource, tilesBounds);
                    dc.Pop();
                }
            }
            catch (Exception ex)
            {
                // A rethrown UpdateData failure is not logged again, because UpdateData has
                // already logged it.
                if (_UpdateDataException == null)
                {
                    _Log.ErrorFormat(CultureInfo.InvariantCulture, "Exception during Render: {0}, {1}, {2}\n{3}", ex.Message, ex.GetType().FullName, ex.TargetSite, ex.StackTrace);
                }

                /* Gets ugly but we do not want to get fancy here
                 *
                 * Render an alternative content and place hold rectangle if the element was not initialized, e.g.
                 * has no SystemExpressions
                */

                var pen = new Pen(Brushes.Red, 0.1);
                // Placeholder: a white rectangle with a thin red frame and a red cross over the
                // local bounds, with the exception message in red monospace text.
                var rect = GetBounds(BoundsReference.Local);
                dc.DrawRectangle(Brushes.White, pen, rect);
                dc.DrawLine(pen, new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom));
                dc.DrawLine(pen, new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Top));

                var message = new FontStyle(Brushes.Red, new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10));

                dc.DrawText(message.CreateFormattedText(ex.Message, rect.Size, true), rect.Location);
            }
            finally
            {
                dc.Pop();
            }
        }

        /// <summary>
        /// Draws the background first and the border last; between them comes either the status
        /// text or the DoRender content.
        /// </summary>
        private void RenderCore(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            RenderBackground(dc, renderOptions);

            var currentPage = Page;

            // The status text replaces DoRender only when the report has at least one status
            // handler and RenderDataBinding actually drew something.
            if (currentPage?.Report?.ActiveElementStatusInfoHandler == null
                || !currentPage.Report.ActiveElementStatusInfoHandler.Any()
                || !RenderDataBinding(dc, GetBounds(BoundsReference.Local), renderOptions))
            {
                DoRender(dc, renderOptions);
            }

            RenderBorder(dc, renderOptions);
        }

        /// <summary>
        /// Joins one line from each status handler and trims the result; an empty result returns
        /// false so the caller draws the normal content, otherwise it draws a white box with a
        /// black frame holding the text in a 4 point font.
        /// </summary>
        protected virtual bool RenderDataBinding(DrawingContext dc, Rect bounds, ReportRenderOptions renderOptions)
        {
            var currentPage = Page;
            if (currentPage?.Report == null)
            {
                return false;
            }

            var statusInfoConfigurator = new StringBuilder();
            foreach (var statusInfoFunction in currentPage.Report.ActiveElementStatusInfoHandler)
            {
                statusInfoConfigurator.AppendLine(statusInfoFunction(this));
            }

            var statusInfo = statusInfoConfigurator.ToString().Trim();
            if (statusInfo.Length == 0)
            {
                return false;
            }

            dc.PushTransform(new TranslateTransform(bounds.X, bounds.Y));

            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 0.3), new Rect(bounds.Size));

            using (var font = new System.Drawing.Font(SysFonts.DefaultFont.FontFamily, 4))
            {
                var fontStyle = new FontStyle(Brushes.Black, font);

                // For an element taller than wide, the text is laid out in the swapped size and
                // drawn rotated 90 degrees about the centre, so it runs along the long side.
                if (bounds.Height > bounds.Width)
                {
                    var text = fontStyle.CreateFormattedText(statusInfo, new Size(bounds.Height, bounds.Width), true);
                    var rotateTransform = new RotateTransform(90, bounds.Size.Width / 2, bounds.Size.Height / 2);

                    var textLocation = rotateTransform.Transform(new Point());
                    textLocation = new TranslateTransform(-bounds.Size.Height, text.AlignText(System.Drawing.ContentAlignment.MiddleCenter, new Size(bounds.Size.Height, bounds.Width)).Y).Transform(textLocation);

                    dc.PushTransform(rotateTransform);
                    dc.DrawText(text, textLocation);
                    dc.Pop();
                }
                else
                {
                    var text = fontStyle.CreateFormattedText(statusInfo, bounds.Size, true);
                    var textLocation = text.AlignText(System.Drawing.ContentAlignment.MiddleCenter, bounds.Size);
                    dc.DrawText(text, textLocation);
                }
            }

            dc.Pop();
            return true;
        }

        /// <summary>
        /// Icon side in millimetres is pixels divided by DPI times 25.4; 32 pixels at 96 dpi gives
        /// about 8.47. The icon is drawn square from its width at a 2 millimetre inset, and when
        /// that does not fit it shrinks to the smaller side minus 0.2, at least 0.1, and is
        /// centred.
        /// </summary>
        protected void RenderIcon(DrawingContext dc, ImageSource src)
        {
            var imgSize = src.Width / Globals.Globals.DpiX * 25.4;

            var x = 2d;
            var y = 2d;

            // Example: a 6 by 20 millimetre element with an 8.47 millimetre icon fails the check
            // because 8.47 exceeds 6 minus 4, so the side becomes 5.8, x becomes 0.2 and y becomes
            // 7.2.
            if (imgSize > Transform.Size.Width.AsMm - 2 * x || imgSize > Transform.Size.Height.AsMm - 2 * y)
            {
                imgSize = Math.Max(0.1, Math.Min(Transform.Size.Width.AsMm, Transform.Size.Height.AsMm) - 0.2);
                x = 0.1 + Math.Max(0, (Transform.Size.Width.AsMm - imgSize) / 2);
                y = 0.1 + Math.Max(0, (Transform.Size.Height.AsMm - imgSize) / 2);
            }

            dc.DrawImage(src, new Rect(x, y, imgSize, imgSize));
        }

        /// <summary>
        /// Computes a path for any size without reading or filling the cache.
        /// </summary>
        public Geometry CalculateElementPath(UnitSize size)
        {
            CalculateElementPathAndBounds(size, out var result, out _);
            return result;
        }

        /// <summary>
        /// Default shape: a rectangle from the origin to the size in millimetres; overrides supply
        /// other shapes, and the bounds returned here become the local bounds used by GetBounds.
        /// </summary>
        protected virtual void CalculateElementPathAndBounds(UnitSize size, out Geometry path, out Rect bounds)
        {
            bounds = new Rect(size.AsMm);
            path = new RectangleGeometry(bounds);
        }

        /// <summary>
        /// Does nothing while a path is cached; otherwise it computes the path and bounds together
        /// and freezes the path.
        /// </summary>
        private void UpdateElementPathAndBounds()
        {
            var result = _ElementPath;

            if (result != null)
                return;

            CalculateElementPathAndBounds(Transform.Size, out result, out _ElementBounds);
            result.Freeze();

            _ElementPath = result;
        }

        /// <summary>
        /// Reuses the cached path when the zoom matches within 0.01 and either no size is given or
        /// it equals the current size. A newly computed path is cached only when no size was given;
        /// a call with an explicit size leaves the earlier cache entry in place.
        /// </summary>
        public Geometry CalculateHitTestPath(double zoom, UnitSize? size = null)
        {
            Geometry result = null;
            var cached = CachedHitTestPath;

            if (cached != null && cached.Item1.IsEqualTo(zoom, 0.01) && (!size.HasValue || size.Value == Transform.Size))
                result = cached.Item2;

            if (result == null)
            {
                result = InternalCalculateHitTestPath(zoom, size);
                result.Freeze();

                if (!size.HasValue)
                    cached = new Tuple<double, Geometry>(zoom, result);

                CachedHitTestPath = cached;
            }

            return result;
        }

        /// <summary>
        /// The base shape ignores the zoom and returns the cached element path, or a new path when
        /// a size different from the current one is requested.
        /// </summary>
        protected virtual Geometry InternalCalculateHitTestPath(double zoom, UnitSize? size)
        {
            var defaultPath = ElementPath;

            if (size.HasValue && size.Value != Transform.Size)
                return CalculateElementPath(size.Value);

            return defaultPath;
        }

        [SuppressMessage(
            "Design",
            "CA1062: Validate arguments of public methods",
            Justification = "Either done via SetArgument/ValueOutOfRange or GlobalRenderTransform doesn't return null."
        )]
        public UnitPoint Global2Element(UnitPoint globalPoint, bool isVector = false)
        {
            // Inverts the global matrix and falls back to identity when the inverse is not a
            // matrix transform, which is the case for a non-invertible matrix.
            var invertedTransform = (GlobalRenderTransform.Inverse as MatrixTransform)?.Value ?? Matrix.Identity;

            // A point is moved with the translation; a vector, such as an offset or a direction,
            // is transformed without the translation.
            if (!isVector)
                return new UnitPoint(invertedTransform.Transform(globalPoint.AsMm), PageUnit.Mm);

            return new UnitPoint(invertedTransform.Transform((Vector)globalPoint.AsMm), PageUnit.Mm);
        }

        [SuppressMessage(
            "Design",
            "CA1062: Validate arguments of public methods",
            Justification = "Either done via SetArgument/ValueOutOfRange or GlobalRenderTransform doesn't return null."
        )]
        [SuppressMessage(
            "Globalization",
            "CA1303: Do not pass literals as localized parameters",
            Justification = "Explicitly not localizable."
        )]
        public UnitPoint Element2Global(UnitPoint localPoint, bool isVector = false)
        {
            // A point goes through the transform; a vector goes through the bare matrix so the
            // translation is left out. The cast relies on GlobalRenderTransform being built as a
            // MatrixTransform.
            if (!isVector)
                return new UnitPoint(GlobalRenderTransform.Transform(localPoint.AsMm), PageUnit.Mm);

            var transform = (MatrixTransform)GlobalRenderTransform;
            return new UnitPoint(transform.Value.Transform(new Vector(localPoint.AsMm.X, localPoint.AsMm.Y)), PageUnit.Mm);
        }

        protected virtual void RenderBackground(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // A solid transparent brush draws nothing.
            if (BackgroundBrush.IsSolidTransparentBrush())
                return;

            // A plain rectangle is drawn as a rectangle; any other shape is filled as a geometry.
            var rect = ElementPath as RectangleGeometry;

            if (rect != null)
                dc.DrawRectangle(BackgroundBrush.CreateBrush(), null, rect.Bounds);
            else
                dc.DrawGeometry(BackgroundBrush.CreateBrush(), null, ElementPath);
        }

        protected virtual void RenderBorder(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // No drawing for a null border or a border of type None.
            if (Border != null && Border.Type != BorderType.None)
                Border.Render(this, dc, renderOptions);
        }

        /// <summary>
        /// Hook for the element's own content, called by RenderCore when no status text replaces
        /// it.
        /// </summary>
        protected virtual void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
        }

        /// <summary>
        /// Hook for loading data; UpdateData calls it and records any exception it throws.
        /// </summary>
        protected virtual void DoUpdateData()
        {
        }

        public virtual List<KeyValuePair<string, string>> GetBundleData(MultiCharacteristicConfiguration characteristics, DataBundle bundle)
        {
            // A null bundle gives a null result instead of an empty list.
            return bundle?.GetData(characteristics);
        }

        public virtual IEnumerable<TooltipShape> FindElementsConnectedTo(PathInformation path) => Enumerable.Empty<TooltipShape>();

        public virtual void Prepare()
        {
        }

        /// <summary>
        /// Clears the previous failure before running, so a successful run removes the error
        /// placeholder; a failure is logged and stored for Render instead of being passed on to the
        /// caller.
        /// </summary>
        public void UpdateData()
        {
            try
            {
                _UpdateDataException = null;
                DoUpdateData();
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat(CultureInfo.InvariantCulture, "Exception during UpdateData: {0}, {1}, {2}\n{3}", ex.Message, ex.GetType().FullName, ex.TargetSite, ex.StackTrace);
                _UpdateDataException = ex;
            }
        }

        public virtual void Clear()
        {
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "item", Justification = "empty should have empty implementation.")]
        public virtual void SetAttributesFor<T>(T item)
        {
        }

        protected virtual ModificationHelper InitializeModificationHelper()
        {
            return new ModificationHelper(this);
        }

        protected virtual void OnParentSet()
        {
            // Repairs the data binding only once the element sits on a page that has finished
            // loading.
            var page = Page;

            if (page == null || !page.IsLoaded)
                return;

            Page?.DataBindingRepairer.Repair(this);
        }

        internal protected void SetParent(Element parent)
        {
            // The old page is read before Parent changes so a move between pages can be detected.
            var oldPage = Page;
            Parent = parent;
            // The new page, if any, drops its link ID cache because the set of elements under it
            // has changed.
            Page?.ClearLinkIdCache();

            // When the page changes, each element found by FindAll gets the parent-set hook,
            // because their Page has changed as well.
            if (oldPage != Page)
            {
                foreach (var element in this.FindAll(true, true, false))
                {
                    element.RaiseOnParentSet();
                }
            }

            // Clears the same caches as OnChanged, on this element and on ancestors that ask for
            // it, but raises no Changed event.
            _ElementPath = null;
            _ElementMatrix = null;
            _GlobalMatrix = null;

            CachedHitTestPath = null;

            for (var item = Parent; item != null; item = item.Parent)
            {
                if (item.InvalidateOnChildChange)
                {
                    item._ElementPath = null;
                    item._ElementMatrix = null;
                    item._GlobalMatrix = null;

                    item.CachedHitTestPath = null;
                }
            }

            OnParentSet();
        }

        internal void RaiseOnParentSet()
        {
            OnParentSet();
        }

        /// <summary>
        /// Does nothing for an element without a parent or page; otherwise the page optimizes this
        /// element's links.
        /// </summary>
        protected void OptimizeLinks()
        {
            if (Parent == null)
                return;

            Page?.OptimizeLinks(this);
        }

        protected virtual void PerformParentLayout()
        {
            ParentContainer?.Layout.InvalidateLayout();
        }

        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Exception usage is correct.")]
        internal void TransformChanged(string propertyName)
        {
            if (DeserializationInProgress)
                return;

            OnChanged(propertyName);

            OptimizeLinks();
            PerformParentLayout();
        }

        private bool GetFlag(ElementFlags flags)
        {
            // True only when every bit of the mask is set.
            return (_Flags & flags) == flags;
        }

        private void SetFlag(ElementFlags flags, bool doSet)
        {
            // Sets or clears the mask bits and leaves every other flag unchanged.
            _Flags = doSet ? _Flags | flags : _Flags & ~flags;
        }

        public string[] DependentVariables
        {
            get
            {
                var result = new List<string>();

                AddDependentVariables(result);

                // Returns the shared empty array when nothing was collected.
                return result.Count > 0 ? result.ToArray() : EmptyStringArray;
            }
        }

        protected virtual void AddDependentVariables(ICollection<string> dependentVariables)
        {
            // Only expression-mode values with a non-empty expression count; hyper reference
            // expressions follow, and duplicates are kept as they come.
            if (Visible.UseExpression && !string.IsNullOrEmpty(Visible.Expression))
                dependentVariables.Add(Visible.Expression);

            if (Printable.UseExpression && !string.IsNullOrEmpty(Printable.Expression))
                dependentVariables.Add(Printable.Expression);

            foreach (var hyperRef in HyperRef)
            {
                foreach (var expression in hyperRef.GetExpressions())
                {
                    dependentVariables.Add(expression);
                }
            }
        }

        /// <summary>
        /// Called by EndDeserialization with the file version so stored expressions are rewritten
        /// by SystemVarConverter for that version.
        /// </summary>
        protected virtual void UpdateDependentVariables(Version version)
        {
            Visible.Expression = SystemVarConverter.UpdateExpression(Visible.Expression, version);
            Printable.Expression = SystemVarConverter.UpdateExpression(Printable.Expression, version);
        }

        [Browsable(false)]
        public DataBinding DataBinding
        {
            get
            {
                // Created on first read, with the multi-characteristic type taken from the class
                // attribute when one exists, and subscribed so its changes reach OnChanged.
                if (_DataBinding != null)
                    return _DataBinding;

                _DataBinding = new DataBinding();

                var dataBindingConditionAttribute = DataBindingConditionAttribute.Get(GetType());
                if (dataBindingConditionAttribute != null)
                {
                    _DataBinding.MultiType = dataBindingConditionAttribute.DefaultMultiCharacteristicType;
                }

                _DataBinding.Changed += DataBinding_Changed;

                return _DataBinding;
            }
            set
            {
                // Unsubscribing before Set and subscribing after it keeps exactly one handler,
                // even when the same instance is assigned again and Set makes no change.
                if (_DataBinding != null)
                {
                    _DataBinding.Changed -= DataBinding_Changed;
                }

                Set(ref _DataBinding, value);

                if (_DataBinding != null)
                {
                    _DataBinding.Changed += DataBinding_Changed;
                }
            }
        }

        public virtual bool IgnoreDataBindingInDesignMode => false;

        [Browsable(false)]
        public virtual MeasurementDataType RequestedMeasurementDataOnUpdate
        {
            get
            {
                var resultingMeasurementDataType = MeasurementDataType.None;

                // Keeps the highest requested type over hyper references and system variables, and
                // stops as soon as the highest value is reached.
                foreach (var hyperRef in HyperRef)
                {
                    resultingMeasurementDataType = resultingMeasurementDataType.GetHighestValue(hyperRef.UpdateRequestMeasurementDataType);

                    if (resultingMeasurementDataType.IsHighestValue())
                        return resultingMeasurementDataType;
                }

                foreach (var systemVar in SystemVarHelper.GetVariables(this))
                {
                    resultingMeasurementDataType = resultingMeasurementDataType.GetHighestValue(ReportSystemVarHelper.GetMeasurementDataType(systemVar, this));

                    if (resultingMeasurementDataType.IsHighestValue())
                        return resultingMeasurementDataType;
                }

                return resultingMeasurementDataType;
            }
        }

        [Browsable(false)]
        public virtual MeasurementDataType RequestedMeasurementDataOnPrepare
        {
            get
            {
                var resultingMeasurementDataType = MeasurementDataType.None;

                // Characteristic or value filters, or a characteristic comparer, make preparation
                // request measurement values; otherwise nothing is requested.
                if (this.GetPlotDataFilters().Any(f => f.FilterType == PlotDataFilterType.Characteristic || f.FilterType == PlotDataFilterType.Value)
                    || this.GetCharacteristicComparer() != null)
                {
                    resultingMeasurementDataType = MeasurementDataType.MeasurementValues;
                }

                return resultingMeasurementDataType;
            }
        }

        /// <summary>
        /// Without a page or report the element counts as being in design mode.
        /// </summary>
        [Browsable(false)]
        public bool DesignMode => Page?.Report == null || Page.Report.DesignMode;

        IDataBindingSource IDataBindingSource.Parent => Parent;

        PageID? IDataBindingSource.PageID => Page?.ID;

        SearchCriteriaSelector IDataBindingSource.SearchCriteriaSelector
        {
            get
            {
                // An element not on a page gets the empty selector.
                return Page == null ? SearchCriteriaSelector.Empty : SearchCriteriaSelector.Create(Page, this);
            }
        }

        /// <summary>
        /// ID, Transform, Printable and Visible are written every time; everything else is written
        /// only when it differs from the state BeginDeserialization resets, so an absent node reads
        /// back as the default.
        /// </summary>
        public virtual void Serialize(IWritableNode node)
        {
            if (_DataBinding != null)
            {
                node.PushNode(nameof(DataBinding));
                _DataBinding.Serialize(node);
                node.PopNode();
            }

            if (!Equals(Border, BorderStyle.DefaultBorder))
            {
                node.PushNode("BorderRes");
                node.WriteResource(Border);
                node.PopNode();
            }

            var id = ID;
            id.Serialize(node, "Id");

            node.PushNode("Transform");
            Transform.Serialize(node);
            node.PopNode();

            // CanOptimizeConnectionPoint is written only when false and Pinned only when true, the
            // opposite of each flag's default.
            if (!GetFlag(ElementFlags.CanOptimizeConnectionPoint))
            {
                node.WriteBooleanElement("CanOptimizeConnectionPoint", false);
            }

            if (GetFlag(ElementFlags.Pinned))
            {
                node.WriteBooleanElement("Pinned", true);
            }

            // Brushes and rotation angle need to be written in the same order as they were written in the past.
            if (_BackgroundBrush != null && !Equals(_BackgroundBrush, DefaultBackgroundBrush))
            {
                node.PushNode("BackgroundRes");
                node.WriteResource(_BackgroundBrush);
                node.PopNode();
            }

            // Each action is written with its type info so Deserialize can create the right
            // subclass before reading it.
            if (HyperRef.Length != 0)
            {
                node.PushNode(nameof(HyperRefAction) + "List");

                foreach (var link in HyperRef)
                {
                    node.PushNode(nameof(HyperRefAction));
                    node.WriteTypeInfo(link);
                    link.Serialize(node);
                    node.PopNode();
                }

                node.PopNode();
            }

            if (ConnectionPoints.Count > 0)
            {
                // The collection is written only when at least one point reports that it needs
                // serialization; otherwise the points are left out.
                if (ConnectionPoints.Any(p => p.NeedsSerialization))
                {
                    node.PushNode("ConnectionPointCollection");
                    ConnectionPoints.Serialize(node);
                    node.PopNode();
                }
            }

            if (!Margin.Equals(Padding.Empty))
            {
                node.PushNode("MarginRes");
                node.WriteResource(Margin);
                node.PopNode();
            }

            if (LastConnectedSelritraInfoProviders.Length != 0)
            {
                node.PushNode("LastConnectedSelritraInfoProviders");

                foreach (var selritraInfoId in LastConnectedSelritraInfoProviders)
                {
                    selritraInfoId.Serialize(node, "SelritraInfoProviderId");
                }

                node.PopNode();
            }

            if (!GetFlag(ElementFlags.HasGroupConnectionPoints))
            {
                node.WriteBooleanElement(nameof(HasGroupConnectionPoints), false);
            }

            if (!string.IsNullOrEmpty(SelectionGroup))
            {
                node.WriteStringElement(nameof(SelectionGroup), SelectionGroup);
            }

            node.PushNode(nameof(Printable));
            Printable.Serialize(node);
            node.PopNode();

            node.PushNode(nameof(Visible));
            Visible.Serialize(node);
            node.PopNode();
        }

        /// <summary>
        /// Handles one child node per call, chosen by node name, and returns true when it consumed
        /// the node and false for names it does not know.
        /// </summary>
        public virtual bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                // No unsubscribe is needed here because BeginDeserialization has already detached
                // and cleared any previous binding.
                case nameof(DataBinding):
                    var dataBinding = new DataBinding();
                    node.Deserialize(dataBinding);
                    _DataBinding = dataBinding;
                    _DataBinding.Changed += DataBinding_Changed;
                    return true;

                case "Id":
                    ID = ElementID.Deserialize(node);
                    return true;

                // Names such as this one, a single HyperRefAction, Size, Location, RotationAngle,
                // ConnectionPoints, IsHidden, BackColor, BorderStyle, BackgroundBrush and Margin
                // are never written by Serialize but are still read.
                case "HyperRef":
                    _HyperRef = new[] { LegacyHyperRef.Deserialize(node) };
                    return true;

                case nameof(HyperRefAction):
                    _HyperRef = new[] { (HyperRefAction)node.CreateObjectFromTypeInfo() };
                    node.Deserialize(_HyperRef[0]);
                    return true;

                case nameof(HyperRefAction) + "List":
                    var hyperRefList = new List<HyperRefAction>();

                    foreach (var linkNode in node.ReadNodes())
                    {
                        var action = (HyperRefAction)linkNode.CreateObjectFromTypeInfo();
                        linkNode.Deserialize(action);
                        hyperRefList.Add(action);
                    }

                    _HyperRef = hyperRefList.ToArray();
                    return true;

                case "BackgroundRes":
                    _BackgroundBrush = node.ReadResource<BrushStyle>();
                    return true;

                case "BorderRes":
                    _Border = node.ReadResource<BorderStyle>();

                    // A read default border is stored as null, matching the field's convention.
                    if (_Border.Equals(BorderStyle.DefaultBorder))
                        _Border = null;

                    return true;

                case "Pinned":
                    SetFlag(ElementFlags.Pinned, node.ReadBooleanElement());
                    return true;

                // ---------------------------------------------------------------------------

                case "Size":
                    Transform.Size = node.ReadSerializableElement<UnitSize>();
                    return true;

                case "Location":
                    Transform.Location = node.ReadSerializableElement<UnitPoint>();
                    return true;

                case "RotationAngle":
                    Transform.RotationAngle = node.ReadDoubleElement();
                    return true;

                case "CanOptimizeConnectionPoint":
                    SetFlag(ElementFlags.CanOptimizeConnectionPoint, node.ReadBooleanElement());
                    return true;

                case "ConnectionPointCollection":
                    _ConnectionPoints = new ConnectionPointCollection();
                    _ConnectionPoints.Deserialize(node);

                    // A collection holding only default points is replaced by a copy-on-write
                    // wrapper over the shared defaults.
                    if (ConnectionPointCollection.HasDefaultConnectionPointsOnly(_ConnectionPoints))
                    {
                        _ConnectionPoints = new CopyOnWriteConnectionPointCollection(DefaultConnectionPointsCollection);
                    }

                    return true;

                // Reads points grouped under nodes with an ID attribute and skips nodes without
                // one; int.Parse throws on an ID that is not numeric. Points are added through the
                // ConnectionPoints getter, so they join the default points it creates.
                case "ConnectionPoints":
                    var pointConverter = new PointFConverter();

                    foreach (var connPointNode in node.ReadNodes())
                    {
                        var idString = connPointNode.HasAttribute("ID") ? connPointNode.ReadStringAttribute("ID") : null;

                        if (idString != null)
                        {
                            var id = int.Parse(idString);

                            foreach (var pointNode in connPointNode.ReadNodes("Point"))
                            {
                                var p = pointConverter.ConvertFromString(pointNode.ReadStringElement());

                                if (p != null)
                                {
                                    var point = (PointF)p;

                                    // Image elements get image connection points; other elements
                                    // get compatible points built from the parsed PointF.
                                    if (this is ImageElement)
                                        ConnectionPoints.Add(new ImageConnectionPoint(new Point(point.X, point.Y), id));
                                    else
                                        ConnectionPoints.Add(new ConnectionPointCollection.CompatibleConnectionPoint(point, id));
                                }
                            }
                        }
                    }

                    return true;

                case "Transform":
                    Transform.Deserialize(node);
                    return true;

                case "MarginRes":
                    _Margin = node.ReadResource<Padding>();
                    return true;

                case "LastConnectedSelritraInfoProviders":
                    // Goes through the property setter, so an empty list is normalised to the
                    // shared array and OnChanged runs.
                    LastConnectedSelritraInfoProviders = node.ReadNodes().Select(selritraInfoNode => ElementID.Deserialize(selritraInfoNode)).ToArray();
                    return true;

                case nameof(HasGroupConnectionPoints):
                    SetFlag(ElementFlags.HasGroupConnectionPoints, node.ReadBooleanElement());
                    return true;

                case "SelectionGroup":
                    _SelectionGroup = node.ReadStringElement();
                    return true;

                case nameof(Printable):
                    Printable.Deserialize(node);
                    return true;

                // Stored with the opposite meaning: a literal value is negated into Visible, while
                // an expression is kept unchanged.
                case "IsHidden":
                    Visible.Deserialize(node);

                    if (!Visible.UseExpression)
                        Visible.Value = !Visible.Value;

                    return true;

                case nameof(Visible):
                    Visible.Deserialize(node);
                    return true;

                case "BackColor":
                    _BackgroundBrush = new BrushStyle(node.ReadColorElement(), 1d);
                    return true;

                case "BorderStyle":
                    _Border = BorderStyle.Deserialize(node);

                    if (_Border.Equals(BorderStyle.DefaultBorder))
                        _Border = null;

                    return true;

                case "BackgroundBrush":
                    _BackgroundBrush = BrushStyle.Deserialize(node);

                    return true;

                case nameof(Margin):
                    _Margin = Padding.Deserialize(node);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Resets every field that Serialize may omit, so an absent node means the default, and
        /// sets the flag that silences TransformChanged until EndDeserialization.
        /// </summary>
        public virtual void BeginDeserialization(Version version)
        {
            SetFlag(ElementFlags.Pinned, false);

            SetFlag(ElementFlags.CanOptimizeConnectionPoint, true);

            SetFlag(ElementFlags.DeserializationInProgress, true);

            _HyperRef = EmptyHyperRefList;
            _Border = BorderStyle.DefaultBorder;
            _BackgroundBrush = DefaultBackgroundBrush;
            _Margin = Padding.Empty;
            _SelectionGroup = string.Empty;
            if (_DataBinding != null)
            {
                _DataBinding.Changed -= DataBinding_Changed;
            }

            _DataBinding = null;
            LastConnectedSelritraInfoProviders = EmptyLinkIDList;
        }

        /// <summary>
        /// Clears the deserializing flag before notifying the page, so later transform changes
        /// raise events again.
        /// </summary>
        public virtual void EndDeserialization(Version version)
        {
            SetFlag(ElementFlags.DeserializationInProgress, false);

            if (Page != null)
            {
                Page.ClearLinkIdCache();
                Page.OnChildChanged(this, new PropertyChangedEventArgs("{deserialization}"));
            }

            // Add back missing connection points.

            if (!ConnectionPoints.Contains(DefaultConnectionPoint.Top.Id))
            {
                ConnectionPoints.Add(DefaultConnectionPoint.Top);
            }

            if (!ConnectionPoints.Contains(DefaultConnectionPoint.Left.Id))
            {
                ConnectionPoints.Add(DefaultConnectionPoint.Left);
            }

            if (!ConnectionPoints.Contains(DefaultConnectionPoint.Bottom.Id))
            {
                ConnectionPoints.Add(DefaultConnectionPoint.Bottom);
            }

            if (!ConnectionPoints.Contains(DefaultConnectionPoint.Right.Id))
            {
                ConnectionPoints.Add(DefaultConnectionPoint.Right);
            }

            // Expressions are upgraded before the final OnChanged, so listeners see the rewritten
            // values.
            UpdateDependentVariables(version);

            OnChanged(string.Empty);
        }

        /// <summary>
        /// Orders the base properties in the grid and removes entries that do not apply:
        /// BoundsLocation always, Margin under a container without a layout definition or with the
        /// default layout, DataSource unless enabled, and HyperRef unless supported.
        /// </summary>
        public virtual void AdjustProperties(Attributes.DescriptorCollection<Attributes.PropertyDescriptor> propertyDescriptors)
        {
            propertyDescriptors.Remove("BoundsLocation");

            propertyDescriptors["DataSource"].EditorProperties.Position = 8;

            propertyDescriptors["Border"].EditorProperties.Position = 5;
            propertyDescriptors["BackgroundBrush"].EditorProperties.Position = 6;

            propertyDescriptors["Margin"].EditorProperties.Position = 1;
            propertyDescriptors["Transform"].EditorProperties.Position = 10;

            propertyDescriptors["Pinned"].EditorProperties.Position = 20;

            propertyDescriptors["SelectionGroup"].EditorProperties.Position = 10;

            propertyDescriptors["Visible"].EditorProperties.Position = 20;
            propertyDescriptors["Printable"].EditorProperties.Position = 30;

            propertyDescriptors["HasGroupConnectionPoints"].EditorProperties.Position = 50;
            propertyDescriptors["CanOptimizeConnectionPoint"].EditorProperties.Position = 51;

            propertyDescriptors["HyperRef"].EditorProperties.Position = 200;

            if (ParentContainer != null)
            {
                if (ParentContainer.LayoutDefinition == null
                    || ParentContainer.LayoutDefinition is Layout.DefaultLayoutDefinition)
                {
                    propertyDescriptors.Remove("Margin");
                }
            }

            if (!DataSourcePropertyVisible)
            {
                propertyDescriptors.Remove("DataSource");
            }

            if (!SupportsHyperRefs)
            {
                propertyDescriptors.Remove("HyperRef");
            }
        }

        /// <summary>
        /// Null when the element has no page or report.
        /// </summary>
        [Browsable(false)]
        public ISystemVarCollection SystemVariables => Page?.Report?.SystemInformation;

        /// <summary>
        /// A new wrapper around this element is built on every read.
        /// </summary>
        [Browsable(false)]
        public object UserData => new PiWebSystemVarUserData(this);
    }
}
