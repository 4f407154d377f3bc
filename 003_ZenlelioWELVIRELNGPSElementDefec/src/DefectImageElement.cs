/*
 * Displays a defect report image, either a stored picture or one slice of a 3D volume, and draws
 * defect markers over it. The asset provider uses the three GetOptions implementations to decide
 * which defects, image files and volume slices to deliver to this element. UpdateImage reloads
 * defects, then the volume, then the displayed image. DoRender then draws that image with either a
 * full marker overlay or a cropped detail overlay. The fields _Defects, _Volume, _Tooltips and
 * TrimmingRect carry state between these steps. Defects must be loaded before any overlay is
 * built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider;
using Zenlelio.WELVIREL.NGPS.Element.Defect.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Types;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Volume;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Consumes three asset kinds (defects, image raw data, volumes), each through its own
	/// GetOptions, and exposes the marker positions of the last full overlay as tooltips.
	/// </summary>
	[Icon(typeof(DefectImageElement))]
	[ToolboxVisible(true)]
	[I18NCategory("Defect", typeof(KnownElementCategories))]
	[I18NTooltip("Tooltip", typeof(DefectImageElement))]
	[I18NDescription("Description", typeof(DefectImageElement))]
	[TooltipHandler(typeof(DefectImageElementTooltipProvider))]
	[HandleDataTag(HandleDataTagMode.ElementIsPageAndTemplate)]
	public class DefectImageElement : ImageElement, IRawDataAssetConsumer<DefectItem>, IRawDataAssetConsumer<RawDataItem>, IRawDataAssetConsumer<VolumeItem>, IDefectTooltipElement
	{
		/// <summary>
		/// Requires all four services and throws ArgumentNullException for a missing one. The raw
		/// data service and CAD provider go to the base image element instead.
		/// </summary>
		public DefectImageElement(
			IInspectionPlanService inspectionPlanService,
			IRawDataService rawDataService,
			IRawDataAssetProvider<RawDataItem> rawDataProvider,
			IRawDataAssetProvider<DefectItem> defectProvider,
			IRawDataAssetProvider<VolumeItem> volumeProvider,
			ICadDataProvider cadDataProvider) : base(rawDataService, cadDataProvider)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_RawDataProvider = rawDataProvider ?? throw new ArgumentNullException(nameof(rawDataProvider));
			_DefectProvider = defectProvider ?? throw new ArgumentNullException(nameof(defectProvider));
			_VolumeProvider = volumeProvider ?? throw new ArgumentNullException(nameof(volumeProvider));

			// A new element starts with the data source editor shown and with aspect ratio and
			// size kept; deserialized values can later override the last two.
			DataSourcePropertyVisible = true;
			KeepAspectRatio = true;
			KeepSize = true;

			// Plane starts as the constant slice 0 and is read-only, so only its value or
			// expression changes, never the instance.
			Plane = new Evaluable<int>(0);
			// A plane change selects another volume slice and another detail plane, so the image
			// is rebuilt before listeners are told.
			Plane.Changed += (s, e) =>
			{
				UpdateImage();
				OnChanged(nameof(Plane));
			};
		}

		/// <summary>
		/// Used until a report sets another name; an empty name is later stored as "*".
		/// </summary>
		private const string DefaultSourceImageRawDataName = "SourceImage.jpg";

		/// <summary>
		/// Fallback object for both the provider getter when no provider is set and the color used
		/// by GetDefectColor when a provider returns no color.
		/// </summary>
		private readonly DefaultDefectColorProvider _DefaultDefectColorProvider = new DefaultDefectColorProvider();
		private readonly IRawDataAssetProvider<VolumeItem> _VolumeProvider;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IRawDataAssetProvider<RawDataItem> _RawDataProvider;
		private readonly IRawDataAssetProvider<DefectItem> _DefectProvider;
		/// <summary>
		/// Selects the raw data source kind and is converted by DefectImageKindHelper.Convert when
		/// asset options are built.
		/// </summary>
		private DefectImageSourceType _DynamicType;
		private DefectImageViewMode _Mode;
		private string _SourceImageRawDataName = DefaultSourceImageRawDataName;
		private DefectImageDetailScaling _ImageDetailScaling = DefectImageDetailScaling.Fixed;
		private PenStyle _DefectPointPen = new PenStyle(Brushes.Black, 0.1);
		private Peak _DefectPointPeak = new Peak(PeakType.Circle, new UnitValue(2, PageUnit.Mm));
		private DefectColorProviderBase _DefectColorProvider = new DefaultDefectColorProvider();
		private bool _ShowDefectLabels;
		private string _DefectLabelValue;
		private Direction _Direction = Direction.Z;
		private FontStyle _DefectLabelFont = new FontStyle(Brushes.Black, new Typeface("Arial"), 8.0);
		private HorizontalAlignment _DefectLabelHorizontalAlignment = HorizontalAlignment.Center;
		private VerticalAlignment _DefectLabelVerticalAlignment = VerticalAlignment.Center;
		private BrushStyle _DefectLabelBackground = new BrushStyle(Brushes.Transparent);
		/// <summary>
		/// Filled by UpdateDefects; null or empty makes every overlay method return null.
		/// </summary>
		private IEnumerable<DefectItem> _Defects;
		private DefectImageType _DefectImageType;
		/// <summary>
		/// First volume asset, or null; GetPlane uses its size along Direction as the upper bound
		/// of the slice index.
		/// </summary>
		private VolumeItem _Volume;
		/// <summary>
		/// Screen positions of drawn markers paired with their defects; refilled by each full
		/// overlay render and cleared by UpdateImage.
		/// </summary>
		private readonly List<(Zenlelio.WELVIREL.Globals.UnitPoint, DefectItem)> _Tooltips = new List<(Zenlelio.WELVIREL.Globals.UnitPoint, DefectItem)>();

		#region Properties

		/// <summary>
		/// The displayed image is loaded from raw data by UpdateImageSource, so this returns false.
		/// </summary>
		[Browsable(false)]
		protected override bool ImageSerializationEnabled => false;

		/// <summary>
		/// Asks the data update for measurement values only.
		/// </summary>
		[Browsable(false)]
		public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.MeasurementValues;

		/// <summary>
		/// Width passed to DefectHelper.GetDetailImageBounds in Fixed detail scaling only. The
		/// setter raises no change event; the value is read the next time DoRender builds the
		/// detail overlay.
		/// </summary>
		[EditorProperty]
		[NumericPropertyMetadata(
			ColumnCount = 2,
			MinValue = 10.0,
			ShowIcon = true,
			ShowText = true,
			ResourceType = typeof(DefectImageElement))]
		public int DetailImageWidth { get; set; } = 50;

		/// <summary>
		/// Height counterpart of DetailImageWidth with the same rules; the minimum of 10 lives only
		/// in the editor metadata.
		/// </summary>
		[EditorProperty]
		[NumericPropertyMetadata(
			ColumnCount = 2,
			MinValue = 10.0,
			ShowIcon = true,
			ShowText = true,
			ResourceType = typeof(DefectImageElement))]
		public int DetailImageHeight { get; set; } = 50;

		/// <summary>
		/// Selects how CreateDetailOverlay cuts the detail region (Tight, Fixed or Full).
		/// RefreshEditorOnChange matters because AdjustProperties shows the size fields only for
		/// Fixed.
		/// </summary>
		[I18NDescription("DetailImageScaling", typeof(DefectImageElement))]
		[I18NName("Prop.DetailImageScaling", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		[EnumPropertyMetadata(ResourceType = typeof(DefectImageDetailScaling))]
		public DefectImageDetailScaling ImageDetailScaling
		{
			get => _ImageDetailScaling;
			set
			{
				if (value == _ImageDetailScaling) return;

				_ImageDetailScaling = value;
				UpdateImage();
				OnChanged(nameof(ImageDetailScaling));
			}
		}

		/// <summary>
		/// Overridden only to make the inherited flag visible and editable in the property grid;
		/// storage stays in the base class.
		/// </summary>
		[Browsable(true)]
		[EditorProperty]
		[PropertyMetadata(Default = false)]
		public sealed override bool KeepSize
		{
			get => base.KeepSize;
			set => base.KeepSize = value;
		}

		/// <summary>
		/// Same as KeepSize: the override only adds editor attributes.
		/// </summary>
		[Browsable(true)]
		[EditorProperty]
		[PropertyMetadata(Default = false)]
		public sealed override bool KeepAspectRatio
		{
			get => base.KeepAspectRatio;
			set => base.KeepAspectRatio = value;
		}

		/// <summary>
		/// Changing the source kind changes the options given to the raw data provider, so the
		/// cached asset list for this element is dropped before the image is rebuilt from fresh
		/// data.
		/// </summary>
		[I18NDescription(nameof(DynamicType), typeof(DefectImageElement))]
		[I18NName("Prop.DynamicType", typeof(DefectImageElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 2)]
		[EnumPropertyMetadata(ResourceType = typeof(DefectImageSourceType))]
		public DefectImageSourceType DynamicType
		{
			get => _DynamicType;
			set
			{
				if (value == _DynamicType) return;

				_DynamicType = value;

				// Clear cached raw data since source assumption changed
				ClearRawData();

				UpdateImage();

				OnChanged(nameof(DynamicType));
			}
		}

		/// <summary>
		/// Switches between a stored image (Image) and a volume slice (Volume). This choice
		/// controls GetImageSource, the Y flip in rendering and which GetOptions returns non-null.
		/// It is serialized under the element name DefectImageSourceType.
		/// </summary>
		[I18NDescription(nameof(DefectImageSourceType), typeof(DefectImageElement))]
		[I18NName("Prop.DefectImageSourceType", typeof(DefectImageElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 2)]
		[EnumPropertyMetadata(ResourceType = typeof(DefectImageType))]
		public DefectImageType DefectImageType
		{
			get => _DefectImageType;
			set
			{
				if (value == _DefectImageType)
				{
					return;
				}

				_DefectImageType = value;

				UpdateImage();

				OnChanged(nameof(DefectImageType));
			}
		}

		/// <summary>
		/// Total draws every defect as a marker over the whole image; Detail crops to the defects
		/// and draws the bitmap from CreateDetailOverlay.
		/// </summary>
		[I18NDescription(nameof(Mode), typeof(DefectImageElement))]
		[I18NName("Prop.Mode", typeof(DefectImageElement))]
		[I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 2)]
		[EnumPropertyMetadata(ResourceType = typeof(DefectImageViewMode))]
		public DefectImageViewMode Mode
		{
			get => _Mode;
			set
			{
				if (value == _Mode) return;

				_Mode = value;
				UpdateImage();

				OnChanged(nameof(Mode));
			}
		}

		/// <summary>
		/// Holds semicolon-separated wildcards for image raw data names. Null or empty is
		/// normalized to "*", which GetOptions treats as no name filter. A changed name invalidates
		/// the cached raw data like DynamicType does.
		/// </summary>
		[I18NDescription(nameof(SourceImageRawDataName), typeof(DefectImageElement))]
		[I18NName("Prop.SourceImageRawDataName", typeof(DefectImageElement))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = DefaultSourceImageRawDataName)]
		public string SourceImageRawDataName
		{
			get => _SourceImageRawDataName;
			set
			{
				if (string.IsNullOrEmpty(value))
					value = "*";
				if (_SourceImageRawDataName != value)
				{
					_SourceImageRawDataName = value;

					// Clear cached raw data since source assumption changed
					ClearRawData();

					UpdateImage();

					OnChanged(nameof(SourceImageRawDataName));
				}
			}
		}

		/// <summary>
		/// The getter falls back to the default provider, so callers never receive null from it.
		/// </summary>
		[Style(false)]
		[I18NDescription(nameof(DefectColorProvider), typeof(DefectImageElement))]
		[I18NName("Prop.DefectColorProvider", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(DefectColorProviderPropertyViewModel))]
		public DefectColorProviderBase DefectColorProvider
		{
			// This fallback is also what the setter compares against, so setting the default
			// instance while none is stored is a no-op.
			get => _DefectColorProvider ?? _DefaultDefectColorProvider;
			set
			{
				if (value == DefectColorProvider)
				{
					return;
				}

				// Unsubscribe from current provider
				if (_DefectColorProvider is not null)
				{
					// Detaching from the old provider stops its later changes from raising
					// OnChanged on this element.
					_DefectColorProvider.Changed -= DefectColorProviderChanged;
				}

				// Set new provider
				_DefectColorProvider = InMemorySnapshot.Clone<DefectColorProviderBase>(value, null);

				// Subscribe to new provider
				_DefectColorProvider.Changed += DefectColorProviderChanged;

				OnChanged(nameof(DefectColorProvider));
			}
		}

		/// <summary>
		/// Labels are drawn only in Total mode. AdjustProperties uses this flag to show or hide the
		/// label settings.
		/// </summary>
		[I18NDescription(nameof(ShowDefectLabels), typeof(DefectImageElement))]
		[I18NName("Prop.ShowDefectLabels", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 10)]
		public bool ShowDefectLabels
		{
			get => _ShowDefectLabels;
			set
			{
				if (value == _ShowDefectLabels) return;

				_ShowDefectLabels = value;

				OnChanged(nameof(ShowDefectLabels));
			}
		}

		[Style(false)]
		[I18NDescription(nameof(DefectLabelFont), typeof(DefectImageElement))]
		[I18NName("Prop.DefectLabelFont", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public FontStyle DefectLabelFont
		{
			get => _DefectLabelFont;
			set => Set(ref _DefectLabelFont, value, nameof(DefectLabelFont));
		}

		/// <summary>
		/// A formula evaluated per defect by Evaluate. Null, empty or whitespace suppresses labels
		/// even when ShowDefectLabels is true.
		/// </summary>
		[Style(false)]
		[I18NDescription(nameof(DefectLabelValue), typeof(DefectImageElement))]
		[I18NName("Prop.DefectLabelValue", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
		public string DefectLabelValue
		{
			get => _DefectLabelValue;
			set
			{
				if (value == _DefectLabelValue) return;

				_DefectLabelValue = value;
				OnChanged(nameof(DefectLabelValue));
			}
		}

		/// <summary>
		/// Stretch is filtered from the editor; DrawAlignedText leaves the x position unshifted for
		/// any value it has no case for.
		/// </summary>
		[Style(false)]
		[I18NDescription(nameof(DefectLabelHorizontalAlignment), typeof(DefectImageElement))]
		[I18NName("Prop.DefectLabelHorizontalAlignment", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(EnumPropertyViewModel))]
		[EnumPropertyMetadata(Filter = new object[] { HorizontalAlignment.Stretch }, ResourceType = typeof(DefectImageElement))]
		public HorizontalAlignment DefectLabelHorizontalAlignment
		{
			get => _DefectLabelHorizontalAlignment;
			set
			{
				if (value == _DefectLabelHorizontalAlignment) return;

				_DefectLabelHorizontalAlignment = value;
				OnChanged(nameof(DefectLabelHorizontalAlignment));
			}
		}

		/// <summary>
		/// Stretch is filtered like the horizontal one; Top, Center and Bottom are the cases
		/// DrawAlignedText moves the text for.
		/// </summary>
		[Style(false)]
		[I18NDescription(nameof(DefectLabelVerticalAlignment), typeof(DefectImageElement))]
		[I18NName("Prop.DefectLabelVerticalAlignment", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(EnumPropertyViewModel))]
		[EnumPropertyMetadata(Filter = new object[] { VerticalAlignment.Stretch }, ResourceType = typeof(DefectImageElement))]
		public VerticalAlignment DefectLabelVerticalAlignment
		{
			get => _DefectLabelVerticalAlignment;
			set
			{
				if (value == _DefectLabelVerticalAlignment) return;

				_DefectLabelVerticalAlignment = value;

				OnChanged(nameof(DefectLabelVerticalAlignment));
			}
		}

		[Style(false)]
		[I18NDescription(nameof(DefectLabelBackground), typeof(DefectImageElement))]
		[I18NName("Prop.DefectLabelBackground", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public BrushStyle DefectLabelBackground
		{
			get => _DefectLabelBackground;
			set
			{
				if (Equals(value, _DefectLabelBackground))
					return;
				_DefectLabelBackground = value;

				OnChanged(nameof(DefectLabelBackground));
			}
		}

		/// <summary>
		/// The color is not editable because each marker gets its brush from GetDefectColor; only
		/// width and dash style take effect.
		/// </summary>
		[EditorProperty]
		[I18NDescription(nameof(DefectPointPen), typeof(DefectImageElement))]
		[I18NName("Prop.DefectPointPen", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[PenStylePropertyMetadata(CanEditColor = false)]
		public PenStyle DefectPointPen
		{
			get => _DefectPointPen;
			set => Set(ref _DefectPointPen, value, nameof(DefectPointPen));
		}

		/// <summary>
		/// Marker shape and size; the size in millimetres also sets the label margin and the
		/// initial bounds of each marker.
		/// </summary>
		[EditorProperty]
		[I18NDescription(nameof(DefectPointPeak), typeof(DefectImageElement))]
		[I18NName("Prop.DefectPointPeak", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		public Peak DefectPointPeak
		{
			get => _DefectPointPeak;
			set => Set(ref _DefectPointPeak, value, nameof(DefectPointPeak));
		}

		/// <summary>
		/// Slice index as a constant or a per-defect expression. The editor range 0 to 65534 is not
		/// enforced here; GetPlane clamps instead.
		/// </summary>
		[I18NDescription(nameof(Plane), typeof(DefectImageElement))]
		[I18NName("Prop.Plane", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(EvaluableIntegerPropertyViewModel))]
		[EvaluableIntegerPropertyMetadata(MinValue = 0, MaxValue = ushort.MaxValue - 1)]
		public Evaluable<int> Plane { get; }

		/// <summary>
		/// The projection axis for overlay markers, the slicing axis for volume images and the axis
		/// given to the detail helpers.
		/// </summary>
		[I18NDescription(nameof(Direction), typeof(DefectImageElement))]
		[I18NName("Prop.Direction", typeof(DefectImageElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[EnumPropertyMetadata(
			Default = Direction.Z,
			ResourceType = typeof(DefectImageElement))]
		public Direction Direction
		{
			get => _Direction;
			set => Set(ref _Direction, value, nameof(Direction));
		}

		#endregion

		/// <summary>
		/// Evaluates Plane in the context of one defect, so an expression can yield a different
		/// slice per defect. A zero-sized volume gives Min(-1, value) and then 0.
		/// </summary>
		private ushort GetPlane(DefectItem defect)
		{
			var value = Plane.GetValue(this, new DefectSystemVarUserData(defect, this));
			// Clamps the evaluated plane to the range 0 to the last slice index along Direction.
			// Without a loaded volume the upper bound is ushort.MaxValue - 1. Example: an expression
			// gives -3 and the size is 200, so the result is 0; it gives 500, so the result is
			// 199.
			return (ushort)Math.Max(Math.Min((_Volume?.GetSize(Direction) ?? ushort.MaxValue) - 1, value), 0);
		}

		#region PropertyChanged

		/// <summary>
		/// Forwards any property change inside the color provider as a change of
		/// DefectColorProvider itself; the image is not rebuilt here.
		/// </summary>
		private void DefectColorProviderChanged(object sender, PropertyChangedEventArgs e)
		{
			OnChanged(nameof(DefectColorProvider));
		}

		/// <summary>
		/// A data binding change changes which raw data belongs to the element, so it clears the
		/// cache and reloads before the base notification runs for every property.
		/// </summary>
		protected override void OnChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == nameof(DataBinding))
			{
				// Clear cached raw data since source assumption changed
				ClearRawData();

				UpdateImage();
			}

			base.OnChanged(propertyName);
		}

		#endregion PropertyChanged

		#region Update Image

		/// <summary>
		/// Drops this element's entry from the raw data provider so the next GetAssetList call
		/// fetches with the current options.
		/// </summary>
		private void ClearRawData()
		{
			_RawDataProvider.Remove(this);
		}

		private void UpdateImage()
		{
			// Important: UpdateDefects must always be called *before* CreateDetailOverlay, because
			// CreateDetailOverlay calls DefectHelper.GetDetailImageBounds and DefectHelper.CreateDetailImage
			// which rely on the list of defects

			_Tooltips.Clear();
			// Resets cropping so the full image is used until CreateDetailOverlay sets a detail
			// crop again during the next Detail render.
			TrimmingRect = DefaultTrimmingRect;

			UpdateDefects();
			UpdateVolume();

			// Needs _Defects and _Volume from the two calls above: the volume branch picks its
			// slice from the first defect and the loaded volume.
			UpdateImageSource();
		}

		/// <summary>
		/// Chooses the overlay for the current Mode. With no defects it returns null and an empty
		/// rectangle, and DoRender then draws no overlay.
		/// </summary>
		private ImageSource CreateDefectOverlay(Size imageSize, out Rect overlayBounds)
		{
			overlayBounds = Rect.Empty;

			if ((_Defects == null) || !_Defects.Any())
			{
				return null;
			}

			ImageSource result = null;
			if (_Defects != null)
			{
				if (_Mode == DefectImageViewMode.Total)
				{
					// The full overlay's bounds may grow past DestinationRect to cover labels, so
					// they are returned through overlayBounds.
					result = CreateFullOverlay(imageSize, DestinationRect, out overlayBounds);
				}
				else
				{
					result = CreateDetailOverlay(imageSize);
					// The detail bitmap covers the same area as the cropped image.
					overlayBounds = DestinationRect;
				}
			}

			return result;
		}

		/// <summary>
		/// Without any image the element draws its icon in design mode and nothing otherwise.
		/// </summary>
		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			if (Image == null && ImageSource == null)
			{
				if (DesignMode)
				{
					RenderIcon(dc, IconAttribute.GetIconFor(typeof(DefectImageElement)).IconWpf32);
				}
				return;
			}

			// A prepared ImageSource wins over rendering the base Image at the element size.
			var untrimmedSource = ImageSource ?? Image.GetImageSource(Transform.Size, renderOptions);

			Size srcSize;
			Rect srcRectangle;
			if (untrimmedSource is BitmapSource source)
			{
				// BitmapSource
				srcSize = new Size(source.PixelWidth, source.PixelHeight);
				srcRectangle = new Rect(srcSize);
			}
			else
			{
				// VectorImage
				srcSize = new Size(untrimmedSource.Width, untrimmedSource.Height);
				// Vector sizes are converted to millimetres: units divided by DPI give inches,
				// times 25.4 gives mm. For example, 96 units at 96 DPI become 25.4 mm. srcSize
				// keeps the raw units.
				srcRectangle = new Rect(new Size(untrimmedSource.Width / Globals.Globals.DpiX * 25.4, untrimmedSource.Height / Globals.Globals.DpiY * 25.4));
			}

			srcRectangle = TrimRectangle(srcRectangle, TrimmingRect);
			// The ratio uses TrimmingRect as it stands before CreateDefectOverlay runs; it only
			// feeds the auto-rotation test.
			var srcRatio = srcRectangle.Width / srcRectangle.Height;

			// Must run before the branch below: in Detail mode CreateDetailOverlay sets
			// TrimmingRect, which decides between the scaled and cropped draw.
			ImageSource defectOverlay = CreateDefectOverlay(srcSize, out var overlayBounds);

			var transforms = CreateRenderTransform(srcRatio);
			dc.PushTransform(transforms);

			if (TrimmingRect == DefaultTrimmingRect)
			{
				DrawScaledImage(dc, untrimmedSource, DestinationRect);
			}
			else
			{
				DrawCroppedImage(dc, untrimmedSource, TrimmingRect, DestinationRect);
			}

			if (defectOverlay != null)
			{
				DrawScaledImage(dc, defectOverlay, overlayBounds);
			}

			// Matches the PushTransform above, so the flip and rotation apply to both the image
			// and the overlay.
			dc.Pop(); // pop transform stack
		}

		/// <summary>
		/// Builds the flip and optional rotation applied to the whole rendering.
		/// </summary>
		private TransformGroup CreateRenderTransform(double srcRatio)
		{
			var transforms = new TransformGroup();

			if (DefectImageType == DefectImageType.Volume)
			{
				// invert Y axis
				var bounds = Transform.Size.AsMm;
				// Volume slices are drawn upside down relative to page coordinates, so the element
				// is mirrored about its horizontal centre line. Bounds are in mm because drawing
				// happens in mm.
				transforms.Children.Add(new ScaleTransform(1, -1, 0.5 * bounds.Width, 0.5 * bounds.Height));
			}

			var dstRatio = Transform.Size.Width / Transform.Size.Height;
			if (AutoRotation != ImageAutoRotation.None)
			{
				// Rotates only when source and element have opposite orientations. For example, a
				// ratio of 1.5 into 0.5 rotates 270 degrees for Left and 90 degrees otherwise. A
				// ratio of exactly 1 on either side never rotates.
				if ((srcRatio > 1.0 && dstRatio < 1.0) || (srcRatio < 1.0 && dstRatio > 1.0))
				{
					transforms.Children.Add(
						new RotateTransform(AutoRotation == ImageAutoRotation.Left ? 270 : 90, Transform.Size.AsMm.Width / 2.0, Transform.Size.AsMm.Height / 2.0));
				}
			}

			return transforms;
		}

		/// <summary>
		/// Draws a source stretched into a region given in mm.
		/// </summary>
		private static void DrawScaledImage(DrawingContext dc, ImageSource source, Rect drawRegionRect)
		{
			var srcBitmap = source as BitmapSource;
			if (srcBitmap != null)
			{
				// For bitmaps, resamples to the pixel size of the region at 96 DPI (96/25.4 px per
				// mm), taking the larger factor so both dimensions are covered. For example, a
				// 25.4 mm wide region needs 96 px, and a 48 px wide source gives factor 2.
				var factor = Math.Max(drawRegionRect.Width * (96.0 / 25.4) / source.Width, drawRegionRect.Height * (96.0 / 25.4) / source.Height);
				source = new TransformedBitmap(srcBitmap, new ScaleTransform(factor, factor));
			}
			dc.DrawImage(source, drawRegionRect);
		}

		/// <summary>
		/// Draws the part of the source given by relativeCroppingRect, whose values are fractions
		/// from 0 to 1 of the source, into drawRegionRect.
		/// </summary>
		private static void DrawCroppedImage(DrawingContext dc, ImageSource source, Rect relativeCroppingRect, Rect drawRegionRect)
		{
			if (source is BitmapSource srcBitmap)
			{
				// draw one big clipped image instead of multiple small images
				var croppedBitmap = new CroppedBitmap(
					srcBitmap,
					new Int32Rect(
						(int)(relativeCroppingRect.X * srcBitmap.PixelWidth + 0.5),
						(int)(relativeCroppingRect.Y * srcBitmap.PixelHeight + 0.5),
						(int)(relativeCroppingRect.Width * srcBitmap.PixelWidth + 0.5),
						(int)(relativeCroppingRect.Height * srcBitmap.PixelHeight + 0.5)));
				DrawScaledImage(dc, croppedBitmap, drawRegionRect);
			}
			else
			{
				// VectorImages
				dc.PushClip(new RectangleGeometry(drawRegionRect));
				dc.PushTransform(new ScaleTransform(1 / relativeCroppingRect.Width, 1 / relativeCroppingRect.Height));
				var srcImageRect = new Rect(-drawRegionRect.Width * relativeCroppingRect.X,
											-drawRegionRect.Height * relativeCroppingRect.Y,
											drawRegionRect.Width,
											drawRegionRect.Height);
				dc.DrawImage(source, srcImageRect);
				// The pops undo the transform and then the clip, in reverse order of pushing.
				dc.Pop(); // transform
				dc.Pop(); // clip
			}
		}

		/// <summary>
		/// Evaluates a label formula with the defect as context. A parse or evaluation failure and
		/// a null result both give null, and callers then draw no label.
		/// </summary>
		private string Evaluate(string expression, DefectItem defect)
		{
			try
			{
				return Zenlelio.WELVIREL.Globals.SystemExpressions.SystemExpressionEngine.ThreadInstance.ParseAndEval(Page?.Report.SystemInformation,
						new DefectSystemVarUserData(defect, this), expression, out _)?.ToString();
			}
			catch (Exception)
			{
				// syntax error or unknown symbol
				return null;
			}
		}

		/// <summary>
		/// Draws one marker (and optional label) per defect into a vector drawing scaled to fit
		/// destinationRect.
		/// </summary>
		private ImageSource CreateFullOverlay(Size totalSize, Rect destinationRect, out Rect overlayBounds)
		{
			overlayBounds = destinationRect;
			// Tooltips are rebuilt with each full render so they match the markers actually drawn.
			_Tooltips.Clear();
			if ((_Defects == null) || !_Defects.Any())
			{
				return null;
			}

			var drawing = new DrawingGroup();
			var pen = DefectPointPen.CreatePen();
			var matrix = Permutation.FromProjectionPlane(DirectionExtensions.ToProjection(Direction)).ToMatrix();
			// Uniform fit of the source size into the destination. For example, 1000x500 into
			// 100x100 gives scale 0.1 and a drawing of 100x50.
			var scale = Math.Min(destinationRect.Width / totalSize.Width, destinationRect.Height / totalSize.Height);
			var drawingSize = new Size(totalSize.Width * scale, totalSize.Height * scale);

			using (var ctx = drawing.Open())
			{
				// The transparent rectangle fixes the drawing's extent to drawingSize, so marker
				// positions keep their relative place when the drawing is stretched to its bounds.
				ctx.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, drawingSize.Width, drawingSize.Height));

				foreach (var defectItem in _Defects)
				{
					var bounds = CreateOverlayDefectMarker(destinationRect, defectItem, matrix, drawingSize, pen, ctx);
					// overlayBounds starts as destinationRect and grows to include every marker
					// and label in page coordinates.
					overlayBounds.Union(bounds);
				}
			}

			// Freezing makes the drawing and image immutable WPF objects that can be reused and
			// drawn without change tracking.
			drawing.Freeze();

			var result = new DrawingImage(drawing);
			result.Freeze();
			return result;
		}

		/// <summary>
		/// Draws one defect's marker and label and returns the page-space area they cover; a null
		/// item draws nothing and returns Rect.Empty.
		/// </summary>
		private Rect CreateOverlayDefectMarker(Rect destinationRect, DefectItem defectItem, Matrix3D matrix, Size drawingSize, Pen pen, DrawingContext ctx)
		{
			var defectLabelRectangle = Rect.Empty;
			if (defectItem == null)
			{
				return defectLabelRectangle;
			}

			var plotSize = defectItem.Plot.GetSize();
			var defect = defectItem.Defect;
			// Uses the centre of the defect's box (position plus half its size), normalized
			// against the plot size before projection.
			var point = DefectHelper.Normalize(new Point3D(defect.Position.X + 0.5 * defect.Size.X, defect.Position.Y + 0.5 * defect.Size.Y, defect.Position.Z + 0.5 * defect.Size.Z), plotSize);
			var projectedPoint = DefectHelper.ProjectToPoint(matrix, point);
			var point2D = new Point(projectedPoint.X * drawingSize.Width, projectedPoint.Y * drawingSize.Height);

			// project to a point determined by the relative position in projectedPoint and the size the destination rectangle
			var globalPosition = new Point(destinationRect.X + projectedPoint.X * destinationRect.Width, destinationRect.Y + projectedPoint.Y * destinationRect.Height);

			if (DefectImageType == DefectImageType.Volume)
			{
				// Volume images are flipped by the render transform, so the y position is measured
				// from the bottom. The same example gives 20 + 80 - 20 = 80.
				globalPosition = new Point(destinationRect.X + projectedPoint.X * destinationRect.Width, destinationRect.Y + destinationRect.Height - projectedPoint.Y * destinationRect.Height);
			}

			var defectColor = GetDefectColor(defectItem);

			// The shared pen is cloned so each marker can carry its own defect color without
			// changing the others.
			var resizedPen = pen.CloneCurrentValue();
			resizedPen.Brush = new SolidColorBrush(defectColor);
			DefectPointPeak.DrawPeak(resizedPen, ctx, point2D);
			defectLabelRectangle = new Rect(globalPosition, new Size(DefectPointPeak.Size.AsMm, DefectPointPeak.Size.AsMm));
			// The tooltip is recorded before the label checks, so every drawn marker gets one
			// whether or not it has a label.
			_Tooltips.Add((Element2Global(new Zenlelio.WELVIREL.Globals.UnitPoint(globalPosition, PageUnit.Mm), false), defectItem));

			if (!ShowDefectLabels || string.IsNullOrWhiteSpace(DefectLabelValue))
			{
				return defectLabelRectangle;
			}

			var text = Evaluate(DefectLabelValue, defectItem);
			if (string.IsNullOrWhiteSpace(text))
			{
				return defectLabelRectangle;
			}

			var formattedText = DefectLabelFont.CreateFormattedText(text);
			// The margin keeps the text clear of the marker: half the peak size plus 1 mm.
			var backgroundBounds = DrawAlignedText(ctx, formattedText, point2D, DefectPointPeak.Size.AsMm * 0.5 + 1);

			// Transform the formatted text bounds into global coordinate space and
			// unite the result with the *defectLabelRectangle*.
			defectLabelRectangle.Union(new Rect(TransformPoint(backgroundBounds.TopLeft, drawingSize, destinationRect),
												TransformPoint(backgroundBounds.BottomRight, drawingSize, destinationRect)));

			return defectLabelRectangle;
		}

		/// <summary>
		/// Maps a point proportionally from a source size to a destination rectangle. For example,
		/// (50, 25) in 100x50 to (10, 20, 200, 100) gives (110, 70).
		/// </summary>
		private static Point TransformPoint(Point p, Size source, Rect destination)
		{
			return new Point(destination.X + (p.X / source.Width) * destination.Width,
							 destination.Y + (p.Y / source.Height) * destination.Height);
		}

		/// <summary>
		/// Places text next to a point by the configured alignments and returns the area it
		/// occupies, including any background padding.
		/// </summary>
		private Rect DrawAlignedText(DrawingContext dc, FormattedText text, Point point, double margin)
		{
			var textWidth = text.Width;
			var textHeight = text.Height;

			var left = point.X;
			var top = point.Y;
			switch (DefectLabelHorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					// Left puts the text's right edge one margin left of the point; Right starts
					// it one margin to the right; Center centres it on the point.
					left -= (textWidth + margin);
					break;
				case HorizontalAlignment.Center:
					left -= 0.5 * textWidth;
					break;
				case HorizontalAlignment.Right:
					left += margin;
					break;
				default:
					break;
			}

			switch (DefectLabelVerticalAlignment)
			{
				case VerticalAlignment.Top:
					// Top puts the text's bottom one margin above the point; Center centres it
					// vertically; Bottom moves it down by its height plus the margin.
					top -= (textHeight + margin);
					break;
				case VerticalAlignment.Center:
					top -= 0.5 * textHeight;
					break;
				case VerticalAlignment.Bottom:
					top += (textHeight + margin);
					break;
				default:
					break;
			}

			//draw background
			Rect result = new Rect(left, top, textWidth, textHeight);
			if (!DefectLabelBackground.IsSolidTransparentBrush())
			{
				// A visible background gets 0.3 of padding on each side; with a transparent
				// background the returned bounds are the bare text box.
				result = new Rect(left - 0.3, top - 0.3, textWidth + 2 * 0.3, textHeight + 2 * 0.3);
				dc.DrawRectangle(DefectLabelBackground.CreateBrush(), null, result);
			}

			if (DefectImageType == DefectImageType.Volume)
			{
				// Mirrors the text about its own vertical middle to cancel the whole-element Y
				// flip, so volume labels read upright.
				dc.PushTransform(new ScaleTransform(1, -1, left, top + 0.5 * textHeight));
			}

			dc.DrawText(text, new Point(left, top));

			if (DefectImageType == DefectImageType.Volume)
			{
				dc.Pop();
			}

			return result;
		}

		/// <summary>
		/// Builds the colored detail bitmap and, as a side effect, sets TrimmingRect to the detail
		/// region that DoRender crops.
		/// </summary>
		private BitmapSource CreateDetailOverlay(Size defectImageSize)
		{
			if ((_Defects == null) || !_Defects.Any())
			{
				return null;
			}

			DefectItem[] defects = _Defects?.ToArray();
			// Sizes are truncated to whole pixels before the region is computed.
			int width = (int)defectImageSize.Width;
			int height = (int)defectImageSize.Height;

			Int32Rect bounds;
			if (ImageDetailScaling == DefectImageDetailScaling.Tight)
			{
				var detailBounds = DefectHelper.GetDetailImageBounds(defects, Direction, width, height);
				// Tight widens the defect bounds by 10% on each side, clamps them to the image and
				// rounds fractional sizes up. For example, X 100 and width 53 in a 1000 px image
				// give left 94.7 truncated to 94 and width 63.6 rounded up to 64.
				double tightLeft = Math.Max(detailBounds.X - detailBounds.Width * 0.1, 0);
				double tightTop = Math.Max(detailBounds.Y - detailBounds.Height * 0.1, 0);
				double tightWidth = Math.Min(detailBounds.Width * 1.20, width - tightLeft);
				double tightHeight = Math.Min(detailBounds.Height * 1.20, height - tightTop);

				int intTightWidth = (int)tightWidth;
				int intTightHeight = (int)tightHeight;

				bounds = new Int32Rect((int)tightLeft, (int)tightTop,
					tightWidth - intTightWidth > 0.0f ? (intTightWidth + 1) : intTightWidth,
					tightHeight - intTightHeight > 0.0f ? (intTightHeight + 1) : intTightHeight);
			}
			else if (ImageDetailScaling == DefectImageDetailScaling.Fixed)
			{
				bounds = DefectHelper.GetDetailImageBounds(defects, Direction, width, height, DetailImageWidth, DetailImageHeight);
			}
			else if (ImageDetailScaling == DefectImageDetailScaling.Full)
			{
				bounds = new Int32Rect(0, 0, width, height);
			}
			else
			{
				// Any other enum value cannot be mapped to a region.
				throw new NotSupportedException(ImageDetailScaling.ToString());
			}

			// Converts the pixel region to fractions of the image, the form DrawCroppedImage
			// expects.
			TrimmingRect = new Rect(bounds.X / defectImageSize.Width,
									bounds.Y / defectImageSize.Height,
									bounds.Width / defectImageSize.Width,
									bounds.Height / defectImageSize.Height);

			double? planeIndex = null;
			if (DefectImageType == DefectImageType.Volume && _Defects?.Any() == true)
			{
				// A volume detail uses the plane of the first defect; image details pass null.
				planeIndex = GetPlane(_Defects.FirstOrDefault());
			}

			return DefectHelper.CreateDetailImage(defects,
													Direction,
													planeIndex,
													width,
													height,
													bounds,
													defect =>
													{
														var color = DefectColorProvider.GetColor(defect, this);
														// Unlike GetDefectColor, a missing color here
														// becomes transparent, so that defect stays
														// invisible in the detail bitmap.
														return color ?? Colors.Transparent;
													});
		}

		/// <summary>
		/// Matches raw data names ending in any extension MemoryEfficientImage knows; used as the
		/// base filter in the raw data options.
		/// </summary>
		private static readonly IRawDataCondition ImageFileCondition
			= new RawDataOrCondition(MemoryEfficientImage.GetKnownImageExtensions().Select(extension => new RawDataNameCondition(("*" + extension).WildcardToRegex(true))).Cast<IRawDataCondition>().ToArray());

		/// <summary>
		/// Accepts only the listed extensions, ignoring case. A null item, blank name or name
		/// without an extension gives false.
		/// </summary>
		private static bool IsImage(RawDataItem item)
		{
			var fileName = item?.Name;
			if (string.IsNullOrWhiteSpace(fileName))
				return false;
			var extension = Path.GetExtension(fileName);
			if (string.IsNullOrWhiteSpace(extension))
				return false;
			return
				string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".gif", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".bmp", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".tif", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".ico", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, ".ppm", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the provider's color for the defect, or the default provider's color when the
		/// provider gives none.
		/// </summary>
		public Color GetDefectColor(DefectItem defect)
		{
			var color = DefectColorProvider.GetColor(defect, this);
			return color ?? _DefaultDefectColorProvider.Color;
		}

		/// <summary>
		/// Loads the picture or volume slice for a defect. A null defect means no measurement or
		/// characteristic filter for images, and the first defect's plane for volumes.
		/// </summary>
		internal ImageSource GetImageSource(DefectItem defect, out MemoryEfficientImage image)
		{
			image = null;
			if (DefectImageType == DefectImageType.Image)
			{
				var measurementUuid = defect?.MeasurementUuid;
				var characteristicUuid = defect?.CharacteristicUuid;

				// Takes the last matching raw data item in the provider's order.
				var imageRawData = _RawDataProvider.GetAssetList(this).LastOrDefault(rawDataItem => IsValidImageSource(rawDataItem, measurementUuid, characteristicUuid));
				if (imageRawData == null)
				{
					return null;
				}

				try
				{
					// A decoding failure is swallowed and ends in null below. image keeps whatever
					// Create returned if the later step throws.
					image = MemoryEfficientImage.Create(new ChunkedMemoryBuffer(imageRawData.Data), imageRawData.Name);

					return image.GetImageSource(Transform.Size, ReportRenderOptions.Display);
				}
				catch
				{
					// ignore
				}
			}
			else if (DefectImageType == DefectImageType.Volume)
			{
				if (_Volume is null)
				{
					return null;
				}

				defect = defect ?? _Defects?.FirstOrDefault();
				// With no defect at all, slice 0 is shown.
				var index = defect is not null ? GetPlane(defect) : (ushort)0;
				var size = _Volume.GetSliceSize(Direction);
				var slice = _Volume.GetSlice(index, Direction);
				// The slice is 8-bit grayscale, one byte per pixel, so the stride equals the
				// width.
				return BitmapSource.Create(size.width, size.height, 96.0, 96.0, PixelFormats.Gray8, BitmapPalettes.Gray256, slice.Data, size.width);
			}

			return null;
		}

		/// <summary>
		/// A null UUID disables that filter; otherwise the item must match the defect's measurement
		/// and, if given, its characteristic.
		/// </summary>
		private static bool IsValidImageSource(RawDataItem rawDataItem, Guid? measurementUuid, Guid? characteristicUuid)
		{
			if (!IsImage(rawDataItem))
			{
				return false;
			}

			if (measurementUuid != null && rawDataItem.MeasurementUuid != measurementUuid)
			{
				// measurement uuid of raw data differs from measurement uuid of defect -> skip image
				return false;
			}

			if (characteristicUuid != null)
			{
				// take image only if it belongs to the characteristic of the defect
				return rawDataItem.InspectionUuid == characteristicUuid;
			}

			return true;
		}

		private void UpdateImageSource()
		{
			// Passes no defect, so the base image is chosen without a defect filter and a volume
			// shows the first defect's plane.
			ImageSource = GetImageSource(null, out var image);
			Image = image;
		}

		/// <summary>
		/// Supplies the sort key the defect provider uses. Without a color scheme provider, or for
		/// other grouping modes, it returns null.
		/// </summary>
		private IComparable GetDefectSortKey(DefectItem item)
		{
			// multiple defects can have the same CharacteristicUuid, but for the order use the CharacteristicUuid
			// so that the group color matches the overlay color
			if (DefectColorProvider is ColorSchemeDefectColorProvider colorSchemeProvider)
			{
				switch (colorSchemeProvider.GroupingMode)
				{
					case DefectGroupingMode.Measurement:
						return item.MeasurementUuid;
					case DefectGroupingMode.Characteristic:
						var entity = _InspectionPlanService.GetEntity(item.CharacteristicUuid);
						// An unknown characteristic gives a null key.
						return entity?.Path.ToString();
					default:
						break;
				}
			}

			return null;
		}

		#endregion Update Image

		#region IRawDataAssetConsumer

		/// <summary>
		/// Reloads defects and rebuilds the image when new data arrives; UpdateImage loads the
		/// defects once more itself.
		/// </summary>
		protected override void DoUpdateData()
		{
			UpdateDefects();
			UpdateImage();
		}

		/// <summary>
		/// Groups the label settings under ShowDefectLabels as a toggle at editor position 16,
		/// keeping the listed order because sorting is off.
		/// </summary>
		private PropertyDescriptor CreateDefectLabelGroup()
		{
			var groupName = ResourceHelper.Get<DefectImageElement>("Prop.DefectLabels");
			var groupDescription = ResourceHelper.Get<DefectImageElement>("DefectLabels");
			return new PropertyDescriptor(groupName)
			{
				Description = groupDescription,
				Category = WellKnownCategories.Appearance,
				EditorProperties =
						new CompositeEditorPropertyAttribute(
							nameof(ShowDefectLabels),
							nameof(DefectLabelValue),
							nameof(DefectLabelFont),
							nameof(DefectLabelBackground),
							nameof(DefectLabelHorizontalAlignment),
							nameof(DefectLabelVerticalAlignment))
						{
							GroupProperty = nameof(ShowDefectLabels),
							Position = 16,
							CollapseChildrenByDefault = false,
							SortChildren = false,
							EntryType = EditorPropertyEntryType.Group
						},
				IsVisible = true
			};
		}

		/// <summary>
		/// Shows peak and pen as one entry at position 15, edited through the peak presenter.
		/// </summary>
		private PropertyDescriptor CreateDefectSymbolGroup()
		{
			var groupName = ResourceHelper.Get<DefectImageElement>("Prop.DefectPeak");
			var groupDescription = ResourceHelper.Get<DefectImageElement>("DefectPeak");
			return new PropertyDescriptor(groupName)
			{
				Description = groupDescription,
				Category = WellKnownCategories.Appearance,
				EditorProperties =
						new CompositeEditorPropertyAttribute(nameof(DefectPointPeak), nameof(DefectPointPen))
						{
							Position = 15,
							PresenterType = typeof(PeakPropertyViewModel),
							EntryType = EditorPropertyEntryType.None
						},
				IsVisible = true
			};
		}

		/// <summary>
		/// Orders and shows property-grid entries according to DefectImageType, Mode,
		/// ShowDefectLabels and ImageDetailScaling, all of which refresh the editor when changed.
		/// </summary>
		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// General
			propertyDescriptors[nameof(DefectImageType)].EditorProperties.Position = 4;
			propertyDescriptors[nameof(DynamicType)].EditorProperties.Position = 5;
			propertyDescriptors[nameof(DataSource)].EditorProperties.Position = 6;
			propertyDescriptors[nameof(SourceImageRawDataName)].EditorProperties.Position = 8;
			propertyDescriptors.With("MultiImageType", d => d.EditorProperties.Position = 10); // the element has no MultiImageType property: With skips a descriptor that is not there

			// Deactivate further settings for volume type setting
			// DefectImageType.Volume
			propertyDescriptors[nameof(SourceImageRawDataName)].IsVisible = DefectImageType == DefectImageType.Image;
			propertyDescriptors.With("MultiImageType", d => d.IsVisible = DefectImageType == DefectImageType.Image);

			// Appearance
			propertyDescriptors[nameof(Plane)].EditorProperties.Position = 9;
			propertyDescriptors[nameof(Mode)].EditorProperties.Position = 10;
			propertyDescriptors[nameof(Direction)].EditorProperties.Position = 11;
			propertyDescriptors[nameof(Plane)].IsVisible = DefectImageType == DefectImageType.Volume;
			propertyDescriptors[nameof(ImageDetailScaling)].IsVisible = Mode == DefectImageViewMode.Detail;
			propertyDescriptors[nameof(DefectPointPen)].IsVisible = Mode == DefectImageViewMode.Total;
			propertyDescriptors[nameof(DefectPointPeak)].IsVisible = Mode == DefectImageViewMode.Total;
			propertyDescriptors[nameof(ShowDefectLabels)].IsVisible = Mode == DefectImageViewMode.Total;
			propertyDescriptors[nameof(DefectColorProvider)].EditorProperties.Position = 14;

			// Detail mode shows the size composite at position 13 and hides all label settings;
			// Total mode shows the label and symbol groups and hides the detail sizes.
			if (Mode == DefectImageViewMode.Detail)
			{
				propertyDescriptors[nameof(ImageDetailScaling)].EditorProperties.Position = 12;
				var detailImageSizeKey = "Prop.DetailImageSize";
				var detailImageSizeName = ResourceHelper.Get<DefectImageElement>("Prop.DetailImageSize");
				var detailImageSizeDescription = ResourceHelper.Get<DefectImageElement>("DetailImageSize");
				var dimensionsNames = new[] { nameof(DetailImageWidth), nameof(DetailImageHeight) };
				propertyDescriptors[detailImageSizeKey] = new PropertyDescriptor(detailImageSizeName)
				{
					Description = detailImageSizeDescription,
					Category = WellKnownCategories.Appearance,
					EditorProperties = new CompositeEditorPropertyAttribute(dimensionsNames)
					{
						Position = 13,
						SortChildren = true,
						PresenterType = typeof(NumericValueListPropertyViewModel),
						EntryType = EditorPropertyEntryType.None
					},
					Metadata = new NumericPropertyMetadataAttribute() { ColumnCount = dimensionsNames.Length }
				};
				propertyDescriptors[nameof(DetailImageWidth)].IsVisible = ImageDetailScaling == DefectImageDetailScaling.Fixed;
				propertyDescriptors[nameof(DetailImageHeight)].IsVisible = ImageDetailScaling == DefectImageDetailScaling.Fixed;

				//properties outside group
				propertyDescriptors[nameof(DefectLabelValue)].IsVisible = false;
				propertyDescriptors[nameof(DefectLabelFont)].IsVisible = false;
				propertyDescriptors[nameof(DefectLabelBackground)].IsVisible = false;
				propertyDescriptors[nameof(DefectLabelHorizontalAlignment)].IsVisible = false;
				propertyDescriptors[nameof(DefectLabelVerticalAlignment)].IsVisible = false;
			}
			else
			{
				//properties outside group
				propertyDescriptors[nameof(DefectLabelValue)].IsVisible = ShowDefectLabels;
				propertyDescriptors[nameof(DefectLabelFont)].IsVisible = ShowDefectLabels;
				propertyDescriptors[nameof(DefectLabelBackground)].IsVisible = ShowDefectLabels;
				propertyDescriptors[nameof(DefectLabelHorizontalAlignment)].IsVisible = ShowDefectLabels;
				propertyDescriptors[nameof(DefectLabelVerticalAlignment)].IsVisible = ShowDefectLabels;
				//properties inside groups
				propertyDescriptors["Prop.DefectLabels"] = CreateDefectLabelGroup();
				propertyDescriptors["Prop.DefectPeak"] = CreateDefectSymbolGroup();
				propertyDescriptors[nameof(DetailImageWidth)].IsVisible = false;
				propertyDescriptors[nameof(DetailImageHeight)].IsVisible = false;
			}
			propertyDescriptors[nameof(KeepAspectRatio)].EditorProperties.Position = 17;
			propertyDescriptors[nameof(KeepSize)].EditorProperties.Position = 18;


			// Hide data source property for dynamics different from measurement
			if (DynamicType != DefectImageSourceType.Measurement && DynamicType != DefectImageSourceType.Value)
			{
				propertyDescriptors.Remove(nameof(DataSource));
			}
		}

		#endregion IRawDataAssetConsumer

		#region Serialization

		/// <summary>
		/// Writes every setting as a named element. The names, including DefectImageSourceType for
		/// the image type, ViewMode and DetailImageScaling, must match the cases in Deserialize.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.WriteEnumElement(nameof(DefectImageSourceType), DefectImageType);
			node.WriteEnumElement(nameof(DynamicType), DynamicType);
			node.WriteStringElement(nameof(SourceImageRawDataName), SourceImageRawDataName);

			node.WriteEnumElement(nameof(DataSource), DataSource);

			node.WriteEnumElement("ViewMode", Mode);
			node.WriteIntegerElement(nameof(DetailImageWidth), DetailImageWidth);
			node.WriteIntegerElement(nameof(DetailImageHeight), DetailImageHeight);
			node.WriteEnumElement("DetailImageScaling", ImageDetailScaling);

			node.WriteEnumElement(nameof(Direction), Direction);

			node.PushNode(nameof(Plane));
			Plane.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DefectPointPen));
			DefectPointPen.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DefectPointPeak));
			DefectPointPeak.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DefectColorProvider));
			// Type info is written first so Deserialize can create the concrete provider type
			// before reading its content.
			node.WriteTypeInfo(DefectColorProvider);
			DefectColorProvider.Serialize(node);
			node.PopNode();

			node.WriteBooleanElement(nameof(ShowDefectLabels), ShowDefectLabels);

			// An empty label formula is not written, so it stays at its initial value after
			// loading.
			if (!string.IsNullOrEmpty(DefectLabelValue))
			{
				node.WriteStringElement(nameof(DefectLabelValue), DefectLabelValue);
			}

			node.PushNode(nameof(DefectLabelFont));
			DefectLabelFont.Serialize(node);
			node.PopNode();

			node.PushNode(nameof(DefectLabelBackground));
			DefectLabelBackground.Serialize(node);
			node.PopNode();

			node.WriteEnumElement(nameof(DefectLabelHorizontalAlignment), DefectLabelHorizontalAlignment);
			node.WriteEnumElement(nameof(DefectLabelVerticalAlignment), DefectLabelVerticalAlignment);
		}

		/// <summary>
		/// Handles one named node per call and returns false for names it does not know. Most cases
		/// write backing fields directly, which avoids cache clearing and image rebuilds while
		/// loading.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			if (base.Deserialize(node))
				return true;

			switch (node.Name)
			{
				case nameof(DefectImageSourceType):
					_DefectImageType = node.ReadEnumElement<DefectImageType>();
					return true;
				case nameof(DynamicType):
					_DynamicType = node.ReadEnumElement<DefectImageSourceType>();
					return true;

				case nameof(SourceImageRawDataName):
					_SourceImageRawDataName = node.ReadStringElement();
					return true;

				case nameof(DataSource):
					SetDataSourceTypeSilent(DataSourceTypeHelper.Deserialize(node));
					return true;

				case "ViewMode":
					_Mode = node.ReadEnumElement<DefectImageViewMode>();
					return true;

				case nameof(DefectColorProvider):
					// Creates the provider from the stored type info and attaches the change
					// handler only when an object was created.
					_DefectColorProvider = (DefectColorProviderBase)node.CreateObjectFromTypeInfo();
					if (_DefectColorProvider != null)
					{
						node.Deserialize(_DefectColorProvider);
						_DefectColorProvider.Changed += DefectColorProviderChanged;
					}
					return true;

				case "DetailImageScaling":
					_ImageDetailScaling = node.ReadEnumElement<DefectImageDetailScaling>();
					return true;

				case nameof(DetailImageWidth):
					DetailImageWidth = node.ReadIntegerElement();
					return true;

				case nameof(DetailImageHeight):
					DetailImageHeight = node.ReadIntegerElement();
					return true;

				case nameof(Direction):
					_Direction = node.ReadEnumElement<Direction>();
					return true;

				case nameof(Plane):
					var planeExpression = node.ReadStringElement();
					// A stored value starting with '$' is taken as a Plane expression; anything
					// else is read as Plane's own serialized form.
					if (!string.IsNullOrEmpty(planeExpression) && planeExpression[0] == '$')
					{
						Plane.UseExpression = true;
						Plane.Expression = planeExpression;
					}
					else
					{
						Plane.Deserialize(node);
					}
					return true;

				case nameof(DefectPointPeak):
					DefectPointPeak = Peak.Deserialize(node);
					return true;

				case nameof(DefectPointPen):
					var pen = PenStyle.Deserialize(node);
					// Only width and dash style are kept from the stored pen; its color is reset
					// to black because markers take their color from the provider.
					DefectPointPen = new PenStyle(Colors.Black, pen.Width, pen.DashStyle);
					return true;

				case nameof(ShowDefectLabels):
					ShowDefectLabels = node.ReadBooleanElement();
					return true;

				case nameof(DefectLabelFont):
					DefectLabelFont = FontStyle.Deserialize(node);
					return true;

				case nameof(DefectLabelBackground):
					DefectLabelBackground = BrushStyle.Deserialize(node);
					return true;

				case nameof(DefectLabelValue):
					DefectLabelValue = node.ReadStringElement();
					return true;

				case nameof(DefectLabelHorizontalAlignment):
					_DefectLabelHorizontalAlignment = node.ReadEnumElement<HorizontalAlignment>();
					return true;

				case nameof(DefectLabelVerticalAlignment):
					_DefectLabelVerticalAlignment = node.ReadEnumElement<VerticalAlignment>();
					return true;

				default:
					return false;
			}
		}

		#endregion Serialization

		#region Raw data consumer

		private void UpdateVolume()
		{
			// Uses the first volume asset, or null when there is none.
			_Volume = _VolumeProvider.GetAssetList(this).FirstOrDefault();
		}

		private void UpdateDefects()
		{
			// The provider delivers the list for this element using the options from the defect
			// GetOptions, including the sort key.
			_Defects = _DefectProvider.GetAssetList(this);
		}

		/// <summary>
		/// Reports the expressions this element reads so their variables are supplied: the Plane
		/// expression only for volumes, and the color formulas for a three-color scale or a color
		/// scheme grouped by property.
		/// </summary>
		protected override void AddDependentVariables(ICollection<string> dependentVariables)
		{
			base.AddDependentVariables(dependentVariables);

			if (DefectImageType == DefectImageType.Volume && Plane.UseExpression && !string.IsNullOrEmpty(Plane.Expression))
			{
				dependentVariables.Add(Plane.Expression);
			}

			if (DefectColorProvider is ThreeColorScaleDefectColorProvider scale && !string.IsNullOrEmpty(scale.Formula))
			{
				dependentVariables.Add(scale.Formula);
			}

			if (DefectColorProvider is ColorSchemeDefectColorProvider color
				&& color.GroupingMode == DefectGroupingMode.Property
				&& !string.IsNullOrEmpty(color.Formula))
			{
				dependentVariables.Add(color.Formula);
			}
		}

		/// <summary>
		/// Rewrites stored expressions for the given version. Plane and the color formulas are
		/// converted whatever the image type or grouping mode.
		/// </summary>
		protected override void UpdateDependentVariables(Version version)
		{
			base.UpdateDependentVariables(version);

			Plane.Expression = SystemVarConverter.UpdateExpression(Plane.Expression, version);

			if (DefectColorProvider is ThreeColorScaleDefectColorProvider scale)
			{
				scale.Formula = SystemVarConverter.UpdateExpression(scale.Formula, version);
			}

			if (DefectColorProvider is ColorSchemeDefectColorProvider color)
			{
				color.Formula = SystemVarConverter.UpdateExpression(color.Formula, version);
			}
		}

		#endregion Raw data consumer

		#region IDefectTooltipElement

		public IEnumerable<(Zenlelio.WELVIREL.Globals.UnitPoint tooltipLocation, DefectItem defectItem)> GetTooltips()
		{
			// Returns the live list, not a snapshot. It holds the markers of the last full overlay
			// render and stays empty in Detail mode after UpdateImage.
			return _Tooltips;
		}

		#endregion IDefectTooltipElement

		#region Interface implementations

		[Browsable(false)]
		RawDataAssetConsumerOptions<DefectItem> IRawDataAssetConsumer<DefectItem>.GetOptions()
		{
			// Only sorting is requested, keyed by GetDefectSortKey so that group colors match
			// overlay colors.
			return new DefectConsumerOptions { Sorting = GetDefectSortKey };
		}

		[Browsable(false)]
		RawDataAssetConsumerOptions<RawDataItem> IRawDataAssetConsumer<RawDataItem>.GetOptions()
		{
			// Volume elements need no image raw data, so null is returned.
			if (DefectImageType != DefectImageType.Image)
			{
				return null;
			}

			// "*" or empty means any image file; otherwise the name must also match one of the
			// semicolon-separated wildcards, such as "a*.png;b.jpg".
			var searchRegex = string.IsNullOrEmpty(SourceImageRawDataName) || SourceImageRawDataName == "*" ? null : SourceImageRawDataName;
			var source = DefectImageKindHelper.Convert(DynamicType);

			return new RawDataOptions(string.IsNullOrEmpty(searchRegex)
										? ImageFileCondition
										: new RawDataAndCondition(ImageFileCondition, new RawDataNameCondition(searchRegex.SemicolonSeparatedWildcardsToRegEx(true))),
										null,
										source,
										DataSource);
		}

		[Browsable(false)]
		public RawDataAssetConsumerOptions<VolumeItem> GetOptions()
		{
			// Image elements request no volume.
			if (DefectImageType != DefectImageType.Volume)
			{
				return null;
			}

			IReadOnlyList<DefectItem> defects = _DefectProvider.GetAssetList(this);
			// The plane comes from the first defect delivered to this element, so only the slice
			// that GetImageSource will show is requested.
			ushort plane = GetPlane(defects.FirstOrDefault());

			var rawDataCondition = new RawDataOrCondition(
				new RawDataNameCondition("*.volx".WildcardToRegex(true)),
				new RawDataMimeTypeCondition("application/x-zenlelio-piweb-volume"));

			var source = DefectImageKindHelper.Convert(DynamicType);
			return new VolumeConsumerOptions
			{
				RequiredSlices = new[] { new VolumeSliceRangeDefinition(Direction, plane, plane) },
				RawDataCondition = rawDataCondition,
				Source = source
			};
		}

		#endregion Interface implementations
	}
}
