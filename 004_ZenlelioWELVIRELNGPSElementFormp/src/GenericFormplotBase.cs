using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Geometry = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry;
using PageUnit = Zenlelio.WELVIREL.Globals.PageUnit;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Typed base of all form plot elements: fetches the plots of its type from the form plot
	/// provider, turns them into plot points, and draws them through a 3D scene that projects the
	/// plot's projection rect, rotated, into the element's viewport.
	/// </summary>
	[ToolboxVisible( false )]
	public abstract class GenericFormplotBase<TPlot, TPoint, TGeometry> : FormplotBase, IRawDataAssetConsumer<FormplotItem>
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		#region Constants

		// Pen, brush and peak keys of the pen magazine shared by all form plots.
		protected const string BasePlanePen = nameof( BasePlanePen );
		protected const string AxisPen = nameof( AxisPen );
		protected const string TolerancesPen = nameof( TolerancesPen );
		protected const string NominalValuePen = nameof( NominalValuePen );
		protected const string ConnectionLinePen = nameof( ConnectionLinePen );
		protected const string PositivePeakPen = nameof( PositivePeakPen );
		protected const string NegativePeakPen = nameof( NegativePeakPen );
		protected const string ExtremePointPeak = nameof( ExtremePointPeak );
		protected const string ExtremePointPeakPen = nameof( ExtremePointPeakPen );
		protected const string AuxiliaryLinesPen = nameof( AuxiliaryLinesPen );
		protected const string NotEvaluatedLinePen = nameof( NotEvaluatedLinePen );
		protected const string InTolerancePen = nameof( InTolerancePen );
		protected const string OutOfTolerancePen = nameof( OutOfTolerancePen );
		protected const string OutOfWarnPen = nameof( OutOfWarnPen );

		// Names of the property groups built in AdjustProperties.
		protected const string BaseGridGroup = "BaseGrid_Group";
		protected const string PeakGroup = "Peak_Group";
		protected const string ExtremePointsGroup = "ExtremePoints_Group";
		protected const string ConnectionLineGroup = "ConnectionLine_Group";
		protected const string ConnectionLineColorSchemeGroup = "ConnectionLineColorScheme_Group";
		protected const string ColoredVisualizationGroup = "ColoredVisualization_Group";
		protected const string AxisTextGroup = "AxisText_Group";
		protected const string NominalLineGroup = "NominalLine_Group";
		protected const string TolerancesGroup = "Tolerances_Group";

		/// <summary>
		/// The projection rect used when a plot has no data of its own.
		/// </summary>
		protected static readonly Rect DefaultRect = new Rect( -1, -1, 2, 2 );

		/// <summary>
		/// The margin in mm between the element border and the plot viewport.
		/// </summary>
		private const double ViewportMargin = 5;

		#endregion

		#region Fields

		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly IRawDataAssetProvider<FormplotItem> _FormplotProvider;
		private readonly IDataBindingService _DataBindingService;

		private GenericMultiFormplotData<TPlot, TPoint, TGeometry> _Data;
		private PenMagazine _PenMagazine;
		private ScaleConfiguration _FormplotScale = new ScaleConfiguration();
		private AutoValue _PaperScaling = new AutoValue();
		private MiniTable _DataTable;
		private MiniTable _InfoTable;

		private bool _ShowCoordinateSystem = true;
		private Point _CoordinateSystemLocation = new Point( 0.1, 0.9 );
		private bool _BaseGridVisible = true;
		private bool _AxisTextVisible = true;
		private FontStyle _AxisTextFont = new FontStyle( Brushes.Black, new Typeface( "Arial" ), 6 );
		private string _Abscissa = string.Empty;
		private string _Ordinate = string.Empty;
		private bool _ToleranceVisible = true;
		private bool _NominalLineVisible = true;
		private bool _PeakConnectionLineVisible = true;
		private bool _PeaksVisible = true;
		private bool _ShowExtremePoints = true;
		private ColorSchemeStyle _ColorScheme = ColorSchemeStyle.None;
		private ColoredVisualizationStyle _ColoredVisualizationStyle = ColoredVisualizationStyle.None;
		private double _ColoredVisualizationThickness = 1.0;
		private bool _PreserveAspectRatio = true;
		private UnitValue _ErrorLength = new UnitValue( 0.01, PageUnit.Mm );
		private InfoTableSetup _InfoTableSetup = new InfoTableSetup();

		private DirPoint<TPoint, TGeometry>[] _CachedPlotPoints;
		private DirLine<TPoint, TGeometry>[] _CachedBaseGrid;
		private DirPoint<TPoint, TGeometry>[] _CachedExtremePoints;

		/// <summary>
		/// Paper millimetres per plot unit of the last built scene.
		/// </summary>
		private double _PaperPerPlotUnit = 1;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericFormplotBase{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		protected GenericFormplotBase( IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService )
		{
			_InspectionPlanService = inspectionPlanService;
			_FormplotProvider = formplotProvider;
			_DataBindingService = dataBindingService;

			ManageScene = true;
			ManageErrorScaling = true;
			ManageProjectionScaling = true;
			GridDimensionX = 10;
			GridDimensionY = 10;
			BaseProjectionScaling = 1;
			Scaling = 1;

			_FormplotScale.Changed += FormplotScaleChanged;
			_PaperScaling.Changed += PaperScalingChanged;

			_DataTable = new MiniTable( this ) { Location = new Point( 0, 0 ), Visible = false };
			_InfoTable = new MiniTable( this ) { Location = new Point( 1, 0 ), Visible = true };

			InitializePenMagazine();
			InitializeValueFormatter();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the typed plot data shown by this element.
		/// </summary>
		[Browsable( false )]
		public new GenericMultiFormplotData<TPlot, TPoint, TGeometry> Data
		{
			get => _Data;
			set
			{
				if( ReferenceEquals( _Data, value ) )
					return;

				_Data = value;
				UpdateSegmentCharacteristicMap();
				OnChanged( nameof( Data ) );
			}
		}

		/// <inheritdoc />
		protected override MultiFormplotData AbstractData => Data;

		/// <summary>
		/// Gets the pens, brushes and peaks used to draw the plot.
		/// </summary>
		[I18NName( "Prop.PenMagazine", typeof( FormplotBase ) )]
		[I18NDescription( nameof( PenMagazine ), typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public PenMagazine PenMagazine => _PenMagazine ?? ( _PenMagazine = new PenMagazine( ( sender, e ) => OnChanged( nameof( PenMagazine ) ) ) );

		/// <summary>
		/// Gets the scale bar settings.
		/// </summary>
		[I18NName( "Prop.Scale", typeof( FormplotBase ) )]
		[I18NDescription( "Scale", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public ScaleConfiguration FormplotScale => _FormplotScale;

		/// <summary>
		/// Gets or sets the scaling between plot units and paper; Auto fits the plot into the element.
		/// </summary>
		[I18NName( "Prop.PaperScaling", typeof( FormplotBase ) )]
		[I18NDescription( "PaperScaling", typeof( FormplotBase ) )]
		[NumericPropertyMetadata( Default = "Auto", Format = "0.###", MinValue = 0, Step = 1 )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true )]
		public virtual AutoValue PaperScaling
		{
			get => _PaperScaling;
			set
			{
				if( value == null )
					return;

				if( _PaperScaling != null )
					_PaperScaling.Changed -= PaperScalingChanged;

				_PaperScaling = value;
				_PaperScaling.Changed += PaperScalingChanged;

				OnChanged( nameof( PaperScaling ) );
			}
		}

		/// <summary>
		/// Gets or sets whether the plot keeps its aspect ratio; only offered by plots that support distortion.
		/// </summary>
		[I18NName( "Prop.PreserveAspectRatio", typeof( FormplotBase ) )]
		[I18NDescription( "PreserveAspectRatio", typeof( FormplotBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		public bool PreserveAspectRatio
		{
			get => _PreserveAspectRatio || !SupportsDistortion;
			set => Set( ref _PreserveAspectRatio, value );
		}

		/// <summary>
		/// Gets or sets whether the coordinate system arrows are drawn.
		/// </summary>
		[I18NName( "Prop.ShowCoordinateSystem", typeof( FormplotBase ) )]
		[I18NDescription( "ShowCoordinateSystem", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool ShowCoordinateSystem
		{
			get => _ShowCoordinateSystem;
			set => Set( ref _ShowCoordinateSystem, value );
		}

		/// <summary>
		/// Gets or sets the location of the coordinate system as a fraction of the element size.
		/// </summary>
		[Browsable( false )]
		public Point CoordinateSystemLocation
		{
			get => _CoordinateSystemLocation;
			set => Set( ref _CoordinateSystemLocation, new Point( Math.Max( 0, Math.Min( 1, value.X ) ), Math.Max( 0, Math.Min( 1, value.Y ) ) ) );
		}

		/// <summary>
		/// Gets or sets whether the base grid is drawn.
		/// </summary>
		[I18NName( "Prop.BaseGridVisible", typeof( FormplotBase ) )]
		[I18NDescription( "BaseGridVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool BaseGridVisible
		{
			get => _BaseGridVisible;
			set => Set( ref _BaseGridVisible, value );
		}

		/// <summary>
		/// Gets or sets whether the axis texts are drawn.
		/// </summary>
		[I18NName( "Prop.AxisTextVisible", typeof( FormplotBase ) )]
		[I18NDescription( "AxisTextVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Axis", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool AxisTextVisible
		{
			get => _AxisTextVisible && SupportsAxisText;
			set => Set( ref _AxisTextVisible, value );
		}

		/// <summary>
		/// Gets or sets the font of the axis texts.
		/// </summary>
		[I18NName( "Prop.AxisTextFont", typeof( FormplotBase ) )]
		[I18NDescription( "AxisTextFont", typeof( FormplotBase ) )]
		[I18NCategory( "Axis", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[Style( true )]
		public FontStyle AxisTextFont
		{
			get => _AxisTextFont;
			set => Set( ref _AxisTextFont, value );
		}

		/// <summary>
		/// Gets or sets the abscissa label; it may hold system variables.
		/// </summary>
		[I18NName( "Prop.Abscissa", typeof( FormplotBase ) )]
		[I18NDescription( "Abscissa", typeof( FormplotBase ) )]
		[I18NCategory( "Axis", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public string Abscissa
		{
			get => _Abscissa;
			set => Set( ref _Abscissa, value ?? string.Empty );
		}

		/// <summary>
		/// Gets or sets the ordinate label; it may hold system variables.
		/// </summary>
		[I18NName( "Prop.Ordinate", typeof( FormplotBase ) )]
		[I18NDescription( "Ordinate", typeof( FormplotBase ) )]
		[I18NCategory( "Axis", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public string Ordinate
		{
			get => _Ordinate;
			set => Set( ref _Ordinate, value ?? string.Empty );
		}

		/// <summary>
		/// Gets or sets whether the tolerance lines are drawn.
		/// </summary>
		[I18NName( "Prop.ToleranceVisible", typeof( FormplotBase ) )]
		[I18NDescription( "ToleranceVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool ToleranceVisible
		{
			get => _ToleranceVisible;
			set => Set( ref _ToleranceVisible, value );
		}

		/// <summary>
		/// Gets or sets whether the nominal line is drawn.
		/// </summary>
		[I18NName( "Prop.NominalLineVisible", typeof( FormplotBase ) )]
		[I18NDescription( "NominalLineVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool NominalLineVisible
		{
			get => _NominalLineVisible;
			set => Set( ref _NominalLineVisible, value );
		}

		/// <summary>
		/// Gets or sets whether the line through the deviation peaks is drawn.
		/// </summary>
		[I18NName( "Prop.PeakConnectionLineVisible", typeof( FormplotBase ) )]
		[I18NDescription( "PeakConnectionLineVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool PeakConnectionLineVisible
		{
			get => _PeakConnectionLineVisible;
			set => Set( ref _PeakConnectionLineVisible, value );
		}

		/// <summary>
		/// Gets or sets whether each deviation is drawn as a peak from the nominal position.
		/// </summary>
		[I18NName( "Prop.PeaksVisible", typeof( FormplotBase ) )]
		[I18NDescription( "PeaksVisible", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public virtual bool PeaksVisible
		{
			get => _PeaksVisible;
			set => Set( ref _PeaksVisible, value );
		}

		/// <summary>
		/// Gets or sets whether the extreme points are marked.
		/// </summary>
		[I18NName( "Prop.ShowExtremePoints", typeof( FormplotBase ) )]
		[I18NDescription( "ShowExtremePoints", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = true )]
		[Style( false )]
		public bool ShowExtremePoints
		{
			get => _ShowExtremePoints;
			set => Set( ref _ShowExtremePoints, value );
		}

		/// <summary>
		/// Gets or sets how the connection line is coloured by segment, characteristic or plot.
		/// </summary>
		[I18NName( "Prop.ColorScheme", typeof( FormplotBase ) )]
		[I18NDescription( "ColorScheme", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[EnumPropertyMetadata( ResourceType = typeof( ColorSchemeStyle ), Default = ColorSchemeStyle.None )]
		[Style( false )]
		public ColorSchemeStyle ColorScheme
		{
			get => _ColorScheme;
			set => Set( ref _ColorScheme, value );
		}

		/// <summary>
		/// Gets or sets how the tolerance usage of the points is shown in colour.
		/// </summary>
		[I18NName( "Prop.ColoredVisualizationStyle", typeof( FormplotBase ) )]
		[I18NDescription( "ColoredVisualizationStyle", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[EnumPropertyMetadata( ResourceType = typeof( ColoredVisualizationStyle ), Default = ColoredVisualizationStyle.None )]
		[Style( false )]
		public ColoredVisualizationStyle ColoredVisualizationStyle
		{
			get => SupportsColoredVisualization ? _ColoredVisualizationStyle : ColoredVisualizationStyle.None;
			set => Set( ref _ColoredVisualizationStyle, value );
		}

		/// <summary>
		/// Gets or sets the line width in mm of the coloured visualization.
		/// </summary>
		[I18NName( "Prop.ColoredVisualizationThickness", typeof( FormplotBase ) )]
		[I18NDescription( "ColoredVisualizationThickness", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[NumericPropertyMetadata( Default = 1.0, MinValue = 0.1, MaxValue = 10, Step = 0.1 )]
		[Style( false )]
		public double ColoredVisualizationThickness
		{
			get => _ColoredVisualizationThickness;
			set => Set( ref _ColoredVisualizationThickness, Math.Max( 0.1, value ) );
		}

		/// <summary>
		/// Gets or sets the deviation that the scale bar stands for when neither scale nor error scaling is automatic.
		/// </summary>
		[Browsable( false )]
		public UnitValue ErrorLength
		{
			get => _ErrorLength;
			set => Set( ref _ErrorLength, value );
		}

		/// <summary>
		/// Gets the table of plot values drawn inside the element; only plots with <see cref="HasDataTable"/> fill it.
		/// </summary>
		[I18NName( "Prop.DataTable", typeof( FormplotBase ) )]
		[I18NDescription( "DataTable", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public MiniTable DataTable => _DataTable;

		/// <summary>
		/// Gets the table of free information drawn inside the element.
		/// </summary>
		[I18NName( "Prop.InfoTable", typeof( FormplotBase ) )]
		[I18NDescription( "InfoTable", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public MiniTable InfoTable => _InfoTable;

		/// <summary>
		/// Gets or sets the texts of the info table.
		/// </summary>
		[I18NName( "Prop.InfoTableSetup", typeof( FormplotBase ) )]
		[I18NDescription( "InfoTableSetup", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty( PresenterType = typeof( Property.ViewModels.InfoTableSetupPropertyViewModel ) )]
		public InfoTableSetup InfoTableSetup
		{
			get => _InfoTableSetup;
			set => Set( ref _InfoTableSetup, value ?? new InfoTableSetup() );
		}

		/// <summary>
		/// Gets whether this plot fills a <see cref="DataTable"/>.
		/// </summary>
		[Browsable( false )]
		public virtual bool HasDataTable => false;

		/// <summary>
		/// Gets the converter for plot values that are not deviations, such as angles.
		/// </summary>
		[Browsable( false )]
		protected internal UnitConverter UnitConverter { get; protected set; }

		/// <summary>
		/// Gets the paper position of each drawn plot point, for tooltips.
		/// </summary>
		[Browsable( false )]
		public Dictionary<Point, DirPoint<TPoint, TGeometry>> PositionToValueMap { get; } = new Dictionary<Point, DirPoint<TPoint, TGeometry>>();

		/// <summary>
		/// Gets the factor applied to deviation vectors in plot units.
		/// </summary>
		[Browsable( false )]
		protected double Scaling { get; set; }

		/// <summary>
		/// Gets the length of the one-delta line of this plot after rotation and projection, in plot units.
		/// </summary>
		[Browsable( false )]
		protected double BaseProjectionScaling { get; set; }

		/// <summary>
		/// Gets the projection scaling used for the automatic error scaling.
		/// </summary>
		[Browsable( false )]
		protected double ProjectionScaling => BaseProjectionScaling.IsEqualTo( 0, 1e-12 ) ? 1 : BaseProjectionScaling;

		/// <summary>
		/// Gets or sets whether this base builds the 3D scene and renders through <see cref="DrawPlot"/>.
		/// </summary>
		protected bool ManageScene { get; set; }

		/// <summary>
		/// Gets or sets whether this base keeps <see cref="Scaling"/> in line with the error scaling.
		/// </summary>
		protected bool ManageErrorScaling { get; set; }

		/// <summary>
		/// Gets or sets whether this base recalculates the projection scaling.
		/// </summary>
		protected bool ManageProjectionScaling { get; set; }

		/// <summary>
		/// Gets or sets whether the plot may be stretched differently along X and Y.
		/// </summary>
		protected bool SupportsDistortion { get; set; }

		/// <summary>
		/// Gets or sets the number of base grid cells along X.
		/// </summary>
		protected int GridDimensionX { get; set; }

		/// <summary>
		/// Gets or sets the number of base grid cells along Y.
		/// </summary>
		protected int GridDimensionY { get; set; }

		/// <summary>
		/// Gets the graphics of the last built scene.
		/// </summary>
		protected ThreeDGraphics Graph3D { get; private set; } = new ThreeDGraphics();

		/// <summary>
		/// Gets the plot points of the current data, built on first use after a change.
		/// </summary>
		protected DirPoint<TPoint, TGeometry>[] CachedPlotPoints => _CachedPlotPoints ?? ( _CachedPlotPoints = CreatePlotPoints( Filter ) ?? new DirPoint<TPoint, TGeometry>[0] );

		/// <summary>
		/// Gets the base grid lines, built on first use after a change.
		/// </summary>
		protected DirLine<TPoint, TGeometry>[] CachedBaseGrid => _CachedBaseGrid ?? ( _CachedBaseGrid = CreateBaseGrid() ?? new DirLine<TPoint, TGeometry>[0] );

		/// <summary>
		/// Gets the extreme points, built on first use after a change.
		/// </summary>
		protected DirPoint<TPoint, TGeometry>[] CachedExtremePoints => _CachedExtremePoints ?? ( _CachedExtremePoints = CalculateExtremePoints() ?? new DirPoint<TPoint, TGeometry>[0] );

		/// <summary>
		/// Gets the rect in plot units that the plot projects into its viewport.
		/// </summary>
		protected virtual Rect ProjectionRect
		{
			get
			{
				var points = CachedPlotPoints.Where( p => p != DirPoint<TPoint, TGeometry>.Empty ).ToArray();
				if( points.IsEmpty() )
					return DefaultRect;

				var rect = Rect.Empty;
				foreach( var point in points )
				{
					rect.Union( new Point( point.Position.X, point.Position.Y ) );
				}

				if( rect.Width.IsEqualTo( 0, 1e-12 ) || rect.Height.IsEqualTo( 0, 1e-12 ) )
					rect.Inflate( rect.Width.IsEqualTo( 0, 1e-12 ) ? 1 : 0, rect.Height.IsEqualTo( 0, 1e-12 ) ? 1 : 0 );

				rect.Inflate( rect.Width / 15.0, rect.Height / 15.0 );
				return rect;
			}
		}

		/// <summary>
		/// Gets whether the plot offers coloured visualization of the tolerance usage.
		/// </summary>
		protected virtual bool SupportsColoredVisualization => false;

		/// <summary>
		/// Gets whether the coloured visualization may be drawn on the peaks.
		/// </summary>
		protected virtual bool SupportsColoredVisualizationStyleOnPeak => false;

		/// <summary>
		/// Gets whether the coloured visualization offers the styles beyond the peaks.
		/// </summary>
		protected virtual bool SupportsExtendedColoredVisualizationStyle => false;

		/// <summary>
		/// Gets whether the plot draws axis texts.
		/// </summary>
		protected virtual bool SupportsAxisText => true;

		#endregion

		#region Data

		/// <inheritdoc />
		public RawDataAssetConsumerOptions<FormplotItem> GetOptions() => new FormplotConsumerOptions();

		/// <summary>
		/// Fetches the form plots of this element's type from the provider.
		/// </summary>
		protected override void DoUpdateData()
		{
			base.DoUpdateData();

			if( _FormplotProvider == null )
				return;

			var items = _FormplotProvider.GetAssetList( this, this ) ?? new FormplotItem[0];
			var plots = items.OfType<FormplotItem<TPlot, TPoint, TGeometry>>()
				.Where( item => item.Data != null )
				.Select( item => new GenericFormplotData<TPlot, TPoint, TGeometry>( item ) { MeasurementTime = item.MeasurementTime } )
				.ToArray();

			// Plots that show one plot at a time keep only the first.
			if( !SupportsMultiPlots && plots.Length > 1 )
				plots = new[] { plots[ 0 ] };

			Data = plots.Length == 0 ? null : new GenericMultiFormplotData<TPlot, TPoint, TGeometry>( plots );
		}

		/// <summary>
		/// Maps every segment of the current data to the plot item that holds it.
		/// </summary>
		private void UpdateSegmentCharacteristicMap()
		{
			SegmentCharacteristicMap.Clear();
			if( _Data == null )
				return;

			foreach( var data in _Data.Data )
			{
				foreach( var segment in data.Formplot.Data.Segments )
				{
					SegmentCharacteristicMap[ segment ] = data.Formplot;
				}
			}
		}

		/// <summary>
		/// Tells whether a segment passes the segment selection.
		/// </summary>
		protected bool IsSegmentVisible( Segment<TPoint, TGeometry> segment )
		{
			if( segment == null )
				return false;

			return SegmentSelection.IsSegmentSelected( segment, GetPlot( segment )?.Name ?? string.Empty );
		}

		/// <summary>
		/// Returns the measured point behind a plot point, or null for a helper point.
		/// </summary>
		protected TPoint GetPoint( DirPoint<TPoint, TGeometry> dirPoint )
		{
			return dirPoint.Value;
		}

		/// <summary>
		/// Returns the tolerance usage of a deviation: 1 at a tolerance limit, NaN without tolerance.
		/// </summary>
		protected static double GetToleranceUsage( TPoint point, double deviation )
		{
			var tolerance = point?.GetTolerance();
			if( tolerance == null )
				return double.NaN;

			if( deviation >= 0 )
			{
				if( tolerance.Upper.HasValue && !tolerance.Upper.Value.IsEqualTo( 0, 1e-12 ) )
					return deviation / Math.Abs( tolerance.Upper.Value );
			}
			else
			{
				if( tolerance.Lower.HasValue && !tolerance.Lower.Value.IsEqualTo( 0, 1e-12 ) )
					return -deviation / Math.Abs( tolerance.Lower.Value );
			}

			return double.NaN;
		}

		/// <summary>
		/// Returns whether a deviation points outward or inward.
		/// </summary>
		protected virtual DirPointType GetDirPointType( TPoint point, double deviation )
		{
			return deviation.IsGreaterThanOrEqualTo( 0, 1e-12 ) ? DirPointType.Positive : DirPointType.Negative;
		}

		/// <summary>
		/// Builds the plot points of the current data for the given point filter.
		/// </summary>
		protected abstract DirPoint<TPoint, TGeometry>[] CreatePlotPoints( int filterStatus );

		/// <summary>
		/// Builds the base grid; by default a grid of <see cref="GridDimensionX"/> by <see cref="GridDimensionY"/> cells over the projection rect.
		/// </summary>
		protected virtual DirLine<TPoint, TGeometry>[] CreateBaseGrid()
		{
			var lines = new List<DirLine<TPoint, TGeometry>>();
			var rect = ProjectionRect;

			if( GridDimensionX > 0 )
			{
				var deltaX = rect.Width / GridDimensionX;
				for( var i = 0; i <= GridDimensionX; i++ )
				{
					lines.Add( new DirLine<TPoint, TGeometry>(
						new DirPoint<TPoint, TGeometry>( new Point3D( rect.Left + i * deltaX, rect.Top, 0 ), new Vector3D() ),
						new DirPoint<TPoint, TGeometry>( new Point3D( rect.Left + i * deltaX, rect.Bottom, 0 ), new Vector3D() ) ) );
				}
			}

			if( GridDimensionY > 0 )
			{
				var deltaY = rect.Height / GridDimensionY;
				for( var i = 0; i <= GridDimensionY; i++ )
				{
					lines.Add( new DirLine<TPoint, TGeometry>(
						new DirPoint<TPoint, TGeometry>( new Point3D( rect.Left, rect.Top + i * deltaY, 0 ), new Vector3D() ),
						new DirPoint<TPoint, TGeometry>( new Point3D( rect.Right, rect.Top + i * deltaY, 0 ), new Vector3D() ) ) );
				}
			}

			return lines.ToArray();
		}

		/// <summary>
		/// Returns the plot points with the smallest and the largest deviation.
		/// </summary>
		protected virtual DirPoint<TPoint, TGeometry>[] CalculateExtremePoints()
		{
			var points = CachedPlotPoints.Where( p => p != DirPoint<TPoint, TGeometry>.Empty && p.Value != null ).ToArray();
			if( points.IsEmpty() )
				return new DirPoint<TPoint, TGeometry>[0];

			var min = points.OrderBy( p => p.Deviation ).First();
			var max = points.OrderByDescending( p => p.Deviation ).First();

			return min == max ? new[] { min } : new[] { min, max };
		}

		/// <summary>
		/// Returns the line that stands for one unit of deviation.
		/// </summary>
		protected virtual DirLine<TPoint, TGeometry> GetOneDeltaLine()
		{
			return new DirLine<TPoint, TGeometry>( DirPoint<TPoint, TGeometry>.Empty, new DirPoint<TPoint, TGeometry>( new Point3D(), VectorTools.AxisZ ) );
		}

		/// <summary>
		/// Fills the data table; plots with <see cref="HasDataTable"/> override it.
		/// </summary>
		protected virtual void InitializeDataTable()
		{ }

		/// <summary>
		/// Returns the automatic error scaling for the given point filter, or NaN when the plot computes its own.
		/// </summary>
		protected internal virtual double CalculateAutoScale( int status )
		{
			return double.NaN;
		}

		#endregion

		#region Value formatting

		/// <inheritdoc />
		protected override void InitializeValueFormatter()
		{
			base.InitializeValueFormatter();
			UnitConverter = new UnitConverter( TypeOfMeasureUnit.LengthAsMm );
		}

		/// <summary>
		/// Formats a length for the plot in the unit of the global settings.
		/// </summary>
		/// <param name="value">The value in mm.</param>
		/// <param name="useSymbol">Whether the unit symbol is appended.</param>
		/// <param name="precision">The number of decimals, or -1 for the default.</param>
		/// <param name="correctPrecision">Whether the decimals are corrected for inch values.</param>
		public static string FormatUnitOfLengthPlotValue( double value, bool useSymbol = true, int precision = -1, bool correctPrecision = true )
		{
			// The converter reads the length unit of the global settings, so the value is shown in
			// mm or inch as the user chose.
			var converter = new UnitConverter( TypeOfMeasureUnit.LengthAsMm );
			return converter.GetConvertedValue( value, useSymbol, precision, correctPrecision );
		}

		/// <summary>
		/// Formats a value of the given unit with a unit converter.
		/// </summary>
		protected static string FormatPlotValueWithUnitConverter( double value, TypeOfMeasureUnit unit, bool useSymbol = true, int precision = -1, bool correctPrecision = false )
		{
			var converter = new UnitConverter( unit );
			return converter.GetConvertedValue( value, useSymbol, precision, correctPrecision );
		}

		/// <summary>
		/// Evaluates the system variables in a text; a faulty expression gives the text as it is.
		/// </summary>
		protected string ResolveSystemVariable( string text )
		{
			if( string.IsNullOrEmpty( text ) || SystemVariables == null )
				return text ?? string.Empty;

			try
			{
				var result = SystemExpressionEngine.ThreadInstance.ParseAndEval( SystemVariables, UserData, text, out _ );
				return result != null ? Convert.ToString( result ) : text;
			}
			catch
			{
				return text;
			}
		}

		#endregion

		#region Scene

		/// <summary>
		/// Gets the area of the element, in mm, that the plot is drawn into.
		/// </summary>
		protected Rect GetViewportArea()
		{
			var size = Transform.Size.AsMm;
			var margin = Math.Min( ViewportMargin, Math.Min( size.Width, size.Height ) / 10 );
			return new Rect( margin, margin, Math.Max( 0, size.Width - 2 * margin ), Math.Max( 0, size.Height - 2 * margin ) );
		}

		/// <summary>
		/// Returns the stretch of the projection rect along X and Y; (1, 1) keeps its aspect ratio.
		/// </summary>
		protected virtual Point GetScaling()
		{
			return new Point( 1, 1 );
		}

		/// <summary>
		/// Builds the rotation of the plot around the centre of the projection rect.
		/// </summary>
		private Matrix3D CreateModelMatrix( Vector3D rotation )
		{
			var rect = ProjectionRect;
			var scaling = GetScaling();
			var matrix = Matrix3D.Identity;

			// Centre the projection rect, stretch it, turn the plot's Y axis upwards on paper and
			// rotate it; rotation angles are in radians.
			matrix.Translate( new Vector3D( -( rect.Left + rect.Width / 2 ), -( rect.Top + rect.Height / 2 ), 0 ) );
			matrix.Scale( new Vector3D( scaling.X, scaling.Y, 1 ) );
			matrix.Rotate( new Quaternion( VectorTools.AxisX, rotation.X * 180 / Math.PI ) );
			matrix.Rotate( new Quaternion( VectorTools.AxisY, rotation.Y * 180 / Math.PI ) );
			matrix.Rotate( new Quaternion( VectorTools.AxisZ, rotation.Z * 180 / Math.PI ) );
			matrix.Scale( new Vector3D( 1, -1, 1 ) );

			return matrix;
		}

		/// <summary>
		/// Returns the bounds of the projected plot; by default the corners of the projection rect.
		/// </summary>
		protected virtual Rect CalculateBoundingRect( Matrix3D currentMatrix )
		{
			var rect = ProjectionRect;
			var bounds = Rect.Empty;
			foreach( var corner in new[] { rect.TopLeft, rect.TopRight, rect.BottomLeft, rect.BottomRight } )
			{
				var point = new Point3D( corner.X, corner.Y, 0 ) * currentMatrix;
				bounds.Union( new Point( point.X, point.Y ) );
			}

			return bounds;
		}

		/// <summary>
		/// Returns the part of the viewport the plot is fitted into; with a kept aspect ratio it is
		/// the largest rect of the plot's aspect ratio, moved to the anchored sides.
		/// </summary>
		protected virtual Rect CalculateAspectCorrectedViewport( Rect logicalViewPort, Rect boundingRect, PlotAnchor anchor, Matrix3D transformAndProjectToDIC )
		{
			if( !PreserveAspectRatio || boundingRect.IsEmpty || boundingRect.Width.IsEqualTo( 0, 1e-12 ) || boundingRect.Height.IsEqualTo( 0, 1e-12 ) )
				return logicalViewPort;

			var plotRatio = boundingRect.Width / boundingRect.Height;
			var width = logicalViewPort.Width;
			var height = logicalViewPort.Height;

			if( width / height > plotRatio )
				width = height * plotRatio;
			else
				height = width / plotRatio;

			var left = logicalViewPort.Left + ( logicalViewPort.Width - width ) / 2;
			var top = logicalViewPort.Top + ( logicalViewPort.Height - height ) / 2;

			if( anchor != null && anchor.AnchorToX )
				left = logicalViewPort.Left;
			if( anchor != null && anchor.AnchorToY )
				top = logicalViewPort.Top;

			return new Rect( left, top, width, height );
		}

		/// <summary>
		/// Builds the scene: the plot is rotated, projected and fitted into the viewport area.
		/// </summary>
		protected ThreeDGraphics CreateGraphics()
		{
			var model = CreateModelMatrix( Rotation );
			var bounds = CalculateBoundingRect( model );
			if( bounds.IsEmpty || bounds.Width.IsEqualTo( 0, 1e-12 ) || bounds.Height.IsEqualTo( 0, 1e-12 ) )
				bounds = new Rect( -1, -1, 2, 2 );

			var viewport = CalculateAspectCorrectedViewport( GetViewportArea(), bounds, new PlotAnchor(), model );

			// Maps the bounds onto -1..1, which ThreeDGraphics then maps onto the viewport.
			var fit = Matrix3D.Identity;
			fit.Translate( new Vector3D( -( bounds.Left + bounds.Width / 2 ), -( bounds.Top + bounds.Height / 2 ), 0 ) );

			double scaleX = 2 / bounds.Width;
			double scaleY = 2 / bounds.Height;
			if( PreserveAspectRatio )
			{
				// Equal factors keep the plot undistorted; the viewport already has its ratio.
				var paperX = viewport.Width / bounds.Width;
				var paperY = viewport.Height / bounds.Height;
				var paper = Math.Min( paperX, paperY );

				if( !PaperScaling.Auto && PaperScaling.Factor > 0 )
					paper = PaperScaling.Factor;

				scaleX = paper * 2 / viewport.Width;
				scaleY = paper * 2 / viewport.Height;
				_PaperPerPlotUnit = paper;
			}
			else
			{
				_PaperPerPlotUnit = Math.Min( viewport.Width / bounds.Width, viewport.Height / bounds.Height );
			}

			fit.Scale( new Vector3D( scaleX, scaleY, 1 ) );

			var graphics = new ThreeDGraphics( model * fit )
			{
				ViewportSize = viewport.Size,
				ViewportLocation = new Point( viewport.Left + viewport.Width / 2, viewport.Top + viewport.Height / 2 )
			};

			Graph3D = graphics;
			return graphics;
		}

		/// <summary>
		/// Recalculates the projection scaling from the current rotation.
		/// </summary>
		protected virtual void CalculateProjectionScaling()
		{
			var oneDeltaLine = GetOneDeltaLine();
			BaseProjectionScaling = CalculateProjectionScaling( Rotation, oneDeltaLine.Start, oneDeltaLine.End );
		}

		/// <summary>
		/// Returns how long the delta from <paramref name="start"/> to <paramref name="end"/> appears
		/// after the given rotation and the projection onto the paper plane.
		/// </summary>
		protected double CalculateProjectionScaling( Vector3D rotation, DirPoint<TPoint, TGeometry> start, DirPoint<TPoint, TGeometry> end )
		{
			var matrix = Matrix3D.Identity;
			matrix.Rotate( new Quaternion( VectorTools.AxisX, rotation.X * 180 / Math.PI ) );
			matrix.Rotate( new Quaternion( VectorTools.AxisY, rotation.Y * 180 / Math.PI ) );
			matrix.Rotate( new Quaternion( VectorTools.AxisZ, rotation.Z * 180 / Math.PI ) );

			var a = ( start.Position + start.Direction ) * matrix;
			var b = ( end.Position + end.Direction ) * matrix;
			var length = new Vector( b.X - a.X, b.Y - a.Y ).Length;

			return length.IsEqualTo( 0, 1e-12 ) ? 1 : length;
		}

		/// <summary>
		/// Transforms vectors of the projection plane into the element rect of the given size.
		/// </summary>
		protected Point[] TransformVectors( IEnumerable<Vector> points, Rect elementRect )
		{
			var g3 = CreateGraphics();
			var size = Transform.Size.AsMm;
			var factorX = size.Width.IsEqualTo( 0, 1e-12 ) ? 1 : elementRect.Width / size.Width;
			var factorY = size.Height.IsEqualTo( 0, 1e-12 ) ? 1 : elementRect.Height / size.Height;

			return points.Select( v =>
			{
				var p = g3.TransformToPaper( new Point3D( v.X, v.Y, 0 ) );
				return new Point( elementRect.Left + p.X * factorX, elementRect.Top + p.Y * factorY );
			} ).ToArray();
		}

		#endregion

		#region Rendering

		/// <inheritdoc />
		protected override void DoRender( DrawingContext dc, ReportRenderOptions renderOptions )
		{
			RenderPlot( dc );
		}

		/// <summary>
		/// Renders the plot. The default builds the scene and draws background, plot, coordinate
		/// system, scale and tables; plots with a scene of their own override it.
		/// </summary>
		protected virtual void RenderPlot( DrawingContext dc )
		{
			AdjustPlot();
			PositionToValueMap.Clear();

			if( ManageProjectionScaling )
				CalculateProjectionScaling();

			if( ManageErrorScaling )
				UpdateErrorScaling();

			if( !ManageScene )
				return;

			var g3 = CreateGraphics();

			DrawBackground( g3, dc );

			dc.PushClip( new RectangleGeometry( new Rect( Transform.Size.AsMm ) ) );
			if( DrawsSeveralPlots )
				DrawEachPlot( g3, dc );
			else
				DrawPlot( g3, dc );
			dc.Pop();

			if( ShowCoordinateSystem )
				DrawCoordinateSystem( g3, dc );

			DrawScale( dc );
			DrawTables( dc );
		}

		/// <summary>
		/// Gets whether the element holds several plots and draws them one after another.
		/// </summary>
		private bool DrawsSeveralPlots => SupportsMultiPlots && Data?.Count > 1;

		/// <summary>
		/// Draws each plot in turn, with <see cref="MultiFormplotData.CurrentDataIndex"/> on it and
		/// its point caches rebuilt; the index returns to its value afterwards.
		/// </summary>
		private void DrawEachPlot( ThreeDGraphics g3, DrawingContext dc )
		{
			var currentDataIndex = Data.CurrentDataIndex;
			for( var index = 0; index < Data.Count; index++ )
			{
				SetCurrentDataIndex( index );
				DrawPlot( g3, dc );
			}

			SetCurrentDataIndex( currentDataIndex );
		}

		/// <summary>
		/// Moves the current data to another plot and drops the points built from the last one.
		/// </summary>
		private void SetCurrentDataIndex( int index )
		{
			Data.CurrentDataIndex = index;
			_CachedPlotPoints = null;
			_CachedExtremePoints = null;
		}

		/// <summary>
		/// Keeps the error scaling factor and the deviation scaling up to date.
		/// </summary>
		private void UpdateErrorScaling()
		{
			if( ErrorScaling.Auto )
			{
				// The handler is detached so that writing the factor does not mark the element as changed.
				ErrorScaling.Changed -= ErrorScalingChanged;
				var autoScale = CalculateAutoScale( Filter );
				ErrorScaling.Factor = !double.IsNaN( autoScale ) && !double.IsInfinity( autoScale ) && autoScale > 0 ? autoScale : 1;
				ErrorScaling.Changed += ErrorScalingChanged;
			}

			Scaling = ErrorScaling.Factor;
		}

		/// <summary>
		/// Adjusts pens and legend to the current data before each drawing.
		/// </summary>
		protected virtual void AdjustPlot()
		{
			PenMagazine.SetVisibility( ConnectionLinePen, PeakConnectionLineVisible );
			PenMagazine.SetVisibility( TolerancesPen, ToleranceVisible );
			PenMagazine.SetVisibility( NominalValuePen, NominalLineVisible );
			PenMagazine.SetVisibility( PositivePeakPen, PeaksVisible );
			PenMagazine.SetVisibility( NegativePeakPen, PeaksVisible );
			PenMagazine.SetVisibility( BasePlanePen, BaseGridVisible );
		}

		/// <summary>
		/// Fills the element with the background brush.
		/// </summary>
		protected virtual void DrawBackground( ThreeDGraphics g3, DrawingContext dc )
		{
			if( BackgroundBrush != null && !BackgroundBrush.IsSolidTransparentBrush() )
				dc.DrawRectangle( BackgroundBrush.CreateBrush(), null, new Rect( Transform.Size.AsMm ) );
		}

		/// <summary>
		/// Draws the plot: grid, coloured visualization, base line, tolerances, nominal line,
		/// connection line, peaks, extreme points and texts. With several plots it is called once
		/// per plot; the grid is drawn with the first plot and the texts with the last.
		/// </summary>
		protected virtual void DrawPlot( ThreeDGraphics g3, DrawingContext dc )
		{
			var plotPoints = CachedPlotPoints;
			var firstPlot = !DrawsSeveralPlots || Data.CurrentDataIndex == 0;
			var lastPlot = !DrawsSeveralPlots || Data.CurrentDataIndex == Data.Count - 1;

			if( BaseGridVisible && firstPlot )
				DrawBaseGrid( CachedBaseGrid, g3, dc );

			if( !plotPoints.IsEmpty() )
			{
				DrawColoredVisualizationStyles( g3, dc );
				DrawBaseLine( g3, dc, plotPoints );

				if( ToleranceVisible )
					DrawTolerances( g3, dc, plotPoints );

				if( NominalLineVisible )
					DrawNominalValue( g3, dc, plotPoints );

				if( PeakConnectionLineVisible )
					DrawConnectionLines( g3, dc, plotPoints );

				if( PeaksVisible )
					DrawPeaks( g3, dc, plotPoints );
				else
					MarkExtremePoints( g3, dc );

				GeneratePagePositions( g3, plotPoints );
			}

			if( PlotDescription.Visible && lastPlot )
				DrawPlotDescriptionText( g3, dc );

			if( AxisTextVisible && lastPlot )
				DrawText( g3, dc );
		}

		/// <summary>
		/// Draws the base grid lines.
		/// </summary>
		protected virtual void DrawBaseGrid( DirLine<TPoint, TGeometry>[] grid, ThreeDGraphics g3, DrawingContext dc )
		{
			if( grid == null )
				return;

			var pen = PenMagazine.GetPen( BasePlanePen );
			foreach( var line in grid )
			{
				dc.DrawLine( pen, g3.TransformToPaper( line.Start.Position ), g3.TransformToPaper( line.End.Position ) );
			}
		}

		/// <summary>
		/// Draws the line of the nominal positions; the default draws nothing, as the nominal line already shows it.
		/// </summary>
		protected virtual void DrawBaseLine( ThreeDGraphics g3, DrawingContext dc, DirPoint<TPoint, TGeometry>[] plotPoints )
		{ }

		/// <summary>
		/// Draws the nominal positions as lines, broken at empty points.
		/// </summary>
		protected virtual void DrawNominalValue( ThreeDGraphics g3, DrawingContext dc, DirPoint<TPoint, TGeometry>[] plotPoints )
		{
			var pen = PenMagazine.GetPen( NominalValuePen );
			foreach( var run in SplitAtEmptyPoints( plotPoints ) )
			{
				DrawPolyline( dc, pen, run.Select( p => g3.TransformToPaper( p.Position ) ) );
			}
		}

		/// <summary>
		/// Draws the upper and lower tolerance limits of the points as lines.
		/// </summary>
		protected virtual void DrawTolerances( ThreeDGraphics g3, DrawingContext dc, DirPoint<TPoint, TGeometry>[] plotPoints )
		{
			var pen = PenMagazine.GetPen( TolerancesPen );
			foreach( var run in SplitAtEmptyPoints( plotPoints ) )
			{
				var upper = new List<Point>();
				var lower = new List<Point>();

				foreach( var point in run )
				{
					var tolerance = point.Value?.GetTolerance();
					var direction = point.Deviation.IsEqualTo( 0, 1e-12 ) ? new Vector3D() : point.Direction / point.Deviation;
					if( tolerance?.Upper != null && direction.Length > 0 )
						upper.Add( g3.TransformToPaper( FormplotHelper.PerformErrorScaling( point.Position, direction * tolerance.Upper.Value, Scaling ) ) );
					if( tolerance?.Lower != null && direction.Length > 0 )
						lower.Add( g3.TransformToPaper( FormplotHelper.PerformErrorScaling( point.Position, direction * tolerance.Lower.Value, Scaling ) ) );
				}

				DrawPolyline( dc, pen, upper );
				DrawPolyline( dc, pen, lower );
			}
		}

		/// <summary>
		/// Draws the line through the scaled deviations, coloured per segment, characteristic or plot.
		/// </summary>
		protected virtual void DrawConnectionLines( ThreeDGraphics g3, DrawingContext dc, IList<DirPoint<TPoint, TGeometry>> plotPoints )
		{
			DirPoint<TPoint, TGeometry>? last = null;
			foreach( var point in plotPoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty )
				{
					last = null;
					continue;
				}

				if( last.HasValue )
				{
					var penName = SelectConnectionLinePen( point );
					if( ColorScheme != ColorSchemeStyle.None )
						PenMagazine.UpdateMultiColorPens( CalculateColorSchemeName( point ), CalculateColorSchemeIndex( point ) );

					dc.DrawLine( PenMagazine.GetPen( penName ),
						g3.TransformToPaper( last.Value.PerformErrorScaling( Scaling ) ),
						g3.TransformToPaper( point.PerformErrorScaling( Scaling ) ) );
				}

				last = point;
			}
		}

		/// <summary>
		/// Returns the pen key for the connection line at a point.
		/// </summary>
		protected virtual string SelectConnectionLinePen( DirPoint<TPoint, TGeometry> dirPt )
		{
			return ConnectionLinePen;
		}

		/// <summary>
		/// Returns the index of the colour of a point under the current colour scheme.
		/// </summary>
		protected virtual int CalculateColorSchemeIndex( DirPoint<TPoint, TGeometry> dirPt )
		{
			var point = GetPoint( dirPt );
			var segment = point?.Segment;
			if( segment == null || Data == null )
				return 0;

			switch( ColorScheme )
			{
				case ColorSchemeStyle.PerSegment:
					return Math.Max( 0, Data.CurrentData?.Formplot.Data.Segments.IndexOf( segment as Segment<TPoint, TGeometry> ) ?? 0 );
				case ColorSchemeStyle.PerCharacteristic:
				case ColorSchemeStyle.PerFormplotData:
					var item = GetPlot( segment );
					return Math.Max( 0, Array.FindIndex( Data.Data, d => ReferenceEquals( d.Formplot, item ) ) );
				default:
					return 0;
			}
		}

		/// <summary>
		/// Returns the name of the colour section of a point under the current colour scheme.
		/// </summary>
		protected virtual string CalculateColorSchemeName( DirPoint<TPoint, TGeometry> dirPt )
		{
			var segment = GetPoint( dirPt )?.Segment;
			if( segment == null )
				return string.Empty;

			switch( ColorScheme )
			{
				case ColorSchemeStyle.PerSegment:
					return segment.Name ?? string.Empty;
				default:
					return GetPlot( segment )?.Name ?? string.Empty;
			}
		}

		/// <summary>
		/// Draws each deviation as a line from its nominal position to the scaled deviation.
		/// </summary>
		protected virtual void DrawPeaks( ThreeDGraphics g3, DrawingContext dc, IEnumerable<DirPoint<TPoint, TGeometry>> plotPoints, bool markExtremePoints = true )
		{
			foreach( var point in plotPoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty )
					continue;

				var pen = GetPlotPointPen( point.Type );
				dc.DrawLine( pen, g3.TransformToPaper( point.Position ), g3.TransformToPaper( point.PerformErrorScaling( Scaling ) ) );
			}

			if( markExtremePoints )
				MarkExtremePoints( g3, dc );
		}

		/// <summary>
		/// Returns the peak pen for a point type.
		/// </summary>
		protected Pen GetPlotPointPen( DirPointType type )
		{
			return PenMagazine.GetPen( ( type & DirPointType.Negative ) != 0 ? NegativePeakPen : PositivePeakPen );
		}

		/// <summary>
		/// Marks the extreme points with the extreme point peak.
		/// </summary>
		protected virtual void MarkExtremePoints( ThreeDGraphics g3, DrawingContext dc )
		{
			if( !ShowExtremePoints )
				return;

			var peak = PenMagazine.GetPeak( ExtremePointPeak, true );
			var pen = PenMagazine.GetPen( ExtremePointPeakPen );
			foreach( var point in CachedExtremePoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty )
					continue;

				peak.DrawPeak( pen, dc, g3.TransformToPaper( point.PerformErrorScaling( Scaling ) ) );
			}
		}

		/// <summary>
		/// Draws the tolerance usage of the points in colour, in the selected style.
		/// </summary>
		protected void DrawColoredVisualizationStyles( ThreeDGraphics g3, DrawingContext dc )
		{
			var style = ColoredVisualizationStyle;
			if( style == ColoredVisualizationStyle.None )
				return;

			DirPoint<TPoint, TGeometry>? last = null;
			foreach( var point in CachedPlotPoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty || double.IsNaN( point.ToleranceUsage ) )
				{
					last = null;
					continue;
				}

				var nominal = g3.TransformToPaper( point.Position );
				var actual = g3.TransformToPaper( point.PerformErrorScaling( Scaling ) );

				switch( style )
				{
					case ColoredVisualizationStyle.OnPeak:
						dc.DrawLine( new Pen( new SolidColorBrush( GetToleranceUsageColor( point.ToleranceUsage ) ), ColoredVisualizationThickness ), nominal, actual );
						break;
					case ColoredVisualizationStyle.OnPeakColorGradient:
						dc.DrawLine( new Pen( CreateToleranceUsageGradient( 0, point.ToleranceUsage, nominal, actual ), ColoredVisualizationThickness ), nominal, actual );
						break;
					case ColoredVisualizationStyle.OnPlotDatapoints:
						dc.DrawEllipse( new SolidColorBrush( GetToleranceUsageColor( point.ToleranceUsage ) ), null, actual, ColoredVisualizationThickness / 2, ColoredVisualizationThickness / 2 );
						break;
					case ColoredVisualizationStyle.OnNominalLine:
						if( last.HasValue )
						{
							var start = g3.TransformToPaper( last.Value.Position );
							dc.DrawLine( new Pen( CreateToleranceUsageGradient( last.Value.ToleranceUsage, point.ToleranceUsage, start, nominal ), ColoredVisualizationThickness ), start, nominal );
						}
						break;
					case ColoredVisualizationStyle.OnConnectionLine:
						if( last.HasValue )
						{
							var start = g3.TransformToPaper( last.Value.PerformErrorScaling( Scaling ) );
							dc.DrawLine( new Pen( CreateToleranceUsageGradient( last.Value.ToleranceUsage, point.ToleranceUsage, start, actual ), ColoredVisualizationThickness ), start, actual );
						}
						break;
				}

				last = point;
			}
		}

		/// <summary>
		/// Creates a brush that runs from the colour of one tolerance usage to that of another.
		/// </summary>
		protected static Brush CreateToleranceUsageGradient( double startUsage, double endUsage, Point start, Point end )
		{
			if( ( start - end ).Length.IsEqualTo( 0, 1e-12 ) )
				return new SolidColorBrush( GetToleranceUsageColor( endUsage ) );

			return new LinearGradientBrush( GetToleranceUsageColor( startUsage ), GetToleranceUsageColor( endUsage ), start, end ) { MappingMode = BrushMappingMode.Absolute };
		}

		/// <summary>
		/// Green inside the tolerance, yellow towards its limit, red beyond it.
		/// </summary>
		private static Color GetToleranceUsageColor( double usage )
		{
			if( double.IsNaN( usage ) )
				return Colors.Gray;

			usage = Math.Abs( usage );
			if( usage > 1 )
				return Colors.Red;

			if( usage < 0.5 )
				return Color.FromRgb( (byte)( 255 * usage * 2 ), 200, 0 );

			return Color.FromRgb( 255, (byte)( 200 * ( 1 - usage ) * 2 ), 0 );
		}

		/// <summary>
		/// Draws the axis texts; the default draws the abscissa and ordinate labels at the viewport corners.
		/// </summary>
		protected virtual void DrawText( ThreeDGraphics g3, DrawingContext dc )
		{
			var viewport = GetViewportArea();

			if( !string.IsNullOrEmpty( Abscissa ) )
			{
				var text = AxisTextFont.CreateFormattedText( ResolveSystemVariable( Abscissa ), Size.Empty, false );
				dc.DrawText( text, new Point( viewport.Right - text.Width, viewport.Bottom - text.Height ) );
			}

			if( !string.IsNullOrEmpty( Ordinate ) )
			{
				var text = AxisTextFont.CreateFormattedText( ResolveSystemVariable( Ordinate ), Size.Empty, false );
				dc.DrawText( text, new Point( viewport.Left, viewport.Top ) );
			}
		}

		/// <summary>
		/// Draws the plot description when it is visible.
		/// </summary>
		protected void DrawPlotDescriptionText( ThreeDGraphics g3, DrawingContext dc )
		{
			DrawPlotDescriptionTextInternal( dc );
		}

		/// <summary>
		/// Draws the plot description at the top left of the element.
		/// </summary>
		protected void DrawPlotDescriptionTextInternal( DrawingContext dc )
		{
			if( !PlotDescription.Visible || string.IsNullOrEmpty( PlotDescription.Description ) )
				return;

			var text = PlotDescription.Font.CreateFormattedText( ResolveSystemVariable( PlotDescription.Description ), new Size( Transform.Size.AsMm.Width, double.PositiveInfinity ), false );
			dc.DrawText( text, new Point( PlotDescription.Position.X * Transform.Size.Width.AsMm + 1, PlotDescription.Position.Y * Transform.Size.Height.AsMm + 1 ) );
		}

		/// <summary>
		/// Draws the coordinate system arrows of the current plot at <see cref="CoordinateSystemLocation"/>.
		/// </summary>
		protected virtual void DrawCoordinateSystem( ThreeDGraphics g3, DrawingContext dc )
		{
			var csMatrix = Data?.CurrentData?.Formplot.Data.Actual?.CoordinateSystem?.ToMatrix() ?? Matrix3D.Identity;

			var axes = new[]
			{
				GetAxisVectorOnPaper( g3, new Vector3D( csMatrix.M11, csMatrix.M21, csMatrix.M31 ) ),
				GetAxisVectorOnPaper( g3, new Vector3D( csMatrix.M12, csMatrix.M22, csMatrix.M32 ) ),
				GetAxisVectorOnPaper( g3, new Vector3D( csMatrix.M13, csMatrix.M23, csMatrix.M33 ) )
			};
			dc.PushTransform( new TranslateTransform( CoordinateSystemLocation.X * Transform.Size.Width.AsMm, CoordinateSystemLocation.Y * Transform.Size.Height.AsMm ) );
			var pen = PenMagazine.GetPen( AxisPen );
			var labels = new[] { "X", "Y", "Z" };
			for( var i = 0; i < axes.Length; i++ )
			{
				var end = new Point( axes[ i ].X, axes[ i ].Y );
				if( ( end - new Point() ).Length.IsEqualTo( 0, 1e-12 ) )
					continue;

				dc.DrawLine( pen, new Point(), end );
				var label = AxisTextFont.CreateFormattedText( labels[ i ], Size.Empty, false );
				dc.DrawText( label, new Point( end.X * 1.2 - label.Width / 2, end.Y * 1.2 - label.Height / 2 ) );
			}
			dc.Pop();
		}

		/// <summary>
		/// Projects an axis onto paper and scales it to 10 mm, or less on small elements.
		/// </summary>
		private Vector GetAxisVectorOnPaper( ThreeDGraphics g3, Vector3D axis )
		{
			var vector = g3.TransformVector( axis );
			var length = Math.Min( 10, 0.1 * Math.Min( Transform.Size.Height.AsMm, Transform.Size.Width.AsMm ) );
			return vector.Length.IsGreaterThan( 0.01 ) ? vector * length / vector.Length : new Vector();
		}

		/// <summary>
		/// Draws the scale bar and stores the drawn length.
		/// </summary>
		private void DrawScale( DrawingContext dc )
		{
			if( !FormplotScale.ScaleVisible )
				return;

			var scaleRenderer = new ScaleRenderer
			{
				Position = new Point( Transform.Size.Width.AsMm * FormplotScale.ScaleLocation.X, Transform.Size.Height.AsMm * FormplotScale.ScaleLocation.Y ),
				OnePlotUnitOnPaperInMm = Scaling * _PaperPerPlotUnit,
				PrintUnit = GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsInch ? PageUnit.Inch : PageUnit.Mm,
				RotationAngleOfScale = FormplotScale.RotationAngle,
				ShowScalingFactor = FormplotScale.ShowActualScalingFactor,
				ShowScalingLength = FormplotScale.ShowActualScaleLength,
				ScaleDeltaFactor = 0.0
			};
			scaleRenderer.LengthOnPaperInMm = FormplotScale.ScaleLength.Auto
				? ScaleHelper.ComputeAutoScaleLengthInMm( scaleRenderer, Transform.Size.Width.AsMm )
				: FormplotScale.ScaleLength.Length.AsMm;
			scaleRenderer.DrawScale( dc, new Pen( Brushes.Black, 0.1 ), AxisTextFont );

			FormplotScale.ActualScaleLength = scaleRenderer.LengthOnPaperInMm;
		}

		/// <summary>
		/// Draws the data table and the info table at their locations.
		/// </summary>
		private void DrawTables( DrawingContext dc )
		{
			if( HasDataTable && DataTable.Visible )
				DataTable.Render( dc );

			if( InfoTable.Visible && !InfoTable.TableData.IsEmpty )
				InfoTable.Render( dc );
		}

		/// <summary>
		/// Records the paper positions of the points for tooltips.
		/// </summary>
		protected virtual void GeneratePagePositions( ThreeDGraphics g3, DirPoint<TPoint, TGeometry>[] plotPoints, bool performErrorScaling = true )
		{
			foreach( var point in plotPoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty )
					continue;

				AddPagePosition( g3.TransformToPaper( performErrorScaling ? point.PerformErrorScaling( Scaling ) : point.Position ), point );
			}
		}

		/// <summary>
		/// Records the paper position of one point for tooltips.
		/// </summary>
		protected void AddPagePosition( Point position, DirPoint<TPoint, TGeometry> point )
		{
			if( point.Value == null )
				return;

			PositionToValueMap[ position ] = point;
		}

		/// <summary>
		/// Tells whether a run of paper points spans more than a single dot, so that drawing it shows anything.
		/// </summary>
		protected static bool ShouldDrawGeometryWithPoints( ICollection<Point> points )
		{
			if( points == null || points.Count < 2 )
				return false;

			var first = points.First();
			return points.Any( p => ( p - first ).Length > 1e-6 );
		}

		/// <summary>
		/// Tells whether the current data is the last of several plots of the same characteristic,
		/// so that lines shared by them are drawn once.
		/// </summary>
		protected bool IsCharacteristicOfCurrentDataLastOfIdenticalCharacteristics()
		{
			var current = Data?.CurrentData;
			if( current == null )
				return false;

			var last = Data.Data.LastOrDefault( d => d.Formplot.Name == current.Formplot.Name );
			return ReferenceEquals( last, current );
		}

		/// <summary>
		/// Splits plot points at the empty points that separate segments.
		/// </summary>
		private static IEnumerable<List<DirPoint<TPoint, TGeometry>>> SplitAtEmptyPoints( IEnumerable<DirPoint<TPoint, TGeometry>> plotPoints )
		{
			var run = new List<DirPoint<TPoint, TGeometry>>();
			foreach( var point in plotPoints )
			{
				if( point == DirPoint<TPoint, TGeometry>.Empty )
				{
					if( run.Count > 0 )
						yield return run;
					run = new List<DirPoint<TPoint, TGeometry>>();
					continue;
				}

				run.Add( point );
			}

			if( run.Count > 0 )
				yield return run;
		}

		private static void DrawPolyline( DrawingContext dc, Pen pen, IEnumerable<Point> points )
		{
			var list = points as IList<Point> ?? points.ToList();
			if( list.Count < 2 )
				return;

			dc.DrawGeometry( null, pen, WpfTools.CreatePolygonGeometry( false, true, list ) );
		}

		#endregion

		#region Pens

		/// <summary>
		/// Creates the pens, brushes and peaks of the plot.
		/// </summary>
		protected virtual void InitializePenMagazine()
		{
			var category = WellKnownCategories.Appearance;
			var type = typeof( FormplotBase );

			PenMagazine.CreatePen( BasePlanePen, new PenStyle( Brushes.LightGray, 0.1 ), type, category, true, PenLegendCategory.Other );
			PenMagazine.CreatePen( AxisPen, new PenStyle( Brushes.Black, 0.2 ), type, category, true, PenLegendCategory.Other );
			PenMagazine.CreatePen( TolerancesPen, new PenStyle( Brushes.Red, 0.2 ), type, category, true, PenLegendCategory.Tolerances );
			PenMagazine.CreatePen( NominalValuePen, new PenStyle( Brushes.Black, 0.2 ), type, category, true, PenLegendCategory.Nominal );
			PenMagazine.CreatePen( ConnectionLinePen, new PenStyle( Brushes.Blue, 0.2 ), type, category, true, PenLegendCategory.Profile );
			// The connection line takes the colours of the colour scheme; plots that colour it otherwise switch this off.
			PenMagazine.SetMultiColorFlag( ConnectionLinePen, true );
			PenMagazine.CreatePen( PositivePeakPen, new PenStyle( Brushes.Blue, 0.1 ), type, category, true, PenLegendCategory.Profile );
			PenMagazine.CreatePen( NegativePeakPen, new PenStyle( Brushes.Blue, 0.1 ), type, category, true, PenLegendCategory.Profile );
			PenMagazine.CreatePen( ExtremePointPeakPen, DefaultExtremePointPeakPen, type, category, true, PenLegendCategory.Other );
			PenMagazine.CreatePeak( ExtremePointPeak, DefaultExtremePointPeak, DefaultExtremePointPeakPen, type, category, false, true, PenLegendCategory.Other );
			PenMagazine.CreatePen( AuxiliaryLinesPen, new PenStyle( Brushes.LightGray, 0.1, DashStyle.Dash ), type, category, true, PenLegendCategory.Other );
			PenMagazine.CreatePen( NotEvaluatedLinePen, new PenStyle( Brushes.Gray, 0.2, DashStyle.Dot ), type, category, true, PenLegendCategory.Profile );
			PenMagazine.CreatePen( InTolerancePen, new PenStyle( Brushes.Green, 0.2 ), type, category, true, PenLegendCategory.Profile );
			PenMagazine.CreatePen( OutOfTolerancePen, new PenStyle( Brushes.Red, 0.2 ), type, category, true, PenLegendCategory.Profile );
			PenMagazine.CreatePen( OutOfWarnPen, new PenStyle( Brushes.Orange, 0.2 ), type, category, true, PenLegendCategory.Profile );
		}

		#endregion

		#region Changes and properties

		/// <summary>
		/// Every change drops the cached points, grid and extreme points.
		/// </summary>
		protected override void OnChanged( [CallerMemberName] string propertyName = null )
		{
			_CachedPlotPoints = null;
			_CachedBaseGrid = null;
			_CachedExtremePoints = null;

			if( propertyName == nameof( Data ) )
			{
				InitializeValueFormatter();
				if( HasDataTable )
					InitializeDataTable();
			}

			if( propertyName == nameof( Data ) || propertyName == nameof( InfoTableSetup ) )
				UpdateInfoTable();

			base.OnChanged( propertyName );
		}

		/// <summary>
		/// Fills the info table from <see cref="InfoTableSetup"/>, resolving the system variables of each cell.
		/// </summary>
		private void UpdateInfoTable()
		{
			var setup = InfoTableSetup;
			var data = new MiniTableData( setup.RowCount );
			var style = new MiniTableStyle();

			for( var col = 0; col < setup.ColumnCount; col++ )
			{
				var column = data.CreateColumn( MiniTableColumnSizeBehavior.FillWidth );
				for( var row = 0; row < setup.RowCount; row++ )
				{
					data[ column, row ] = new MiniTableDataItem( ResolveSystemVariable( setup.GetItem( col, row ) ), style );
				}
			}

			InfoTable.TableData = data;
		}

		private void FormplotScaleChanged( object sender, PropertyChangedEventArgs e )
		{
			OnChanged( "Scale." + e.PropertyName );
		}

		private void PaperScalingChanged( object sender, EventArgs e )
		{
			OnChanged( nameof( PaperScaling ) );
		}

		/// <summary>
		/// Creates the detail model for the runtime detail view.
		/// </summary>
		public override FormplotDetailModel CreateDetailModel() => new FormplotDetailModel<TPlot, TPoint, TGeometry>( this );

		/// <inheritdoc />
		protected override ModificationHelper InitializeModificationHelper()
		{
			return new FormplotBaseModificationHelper<TPlot, TPoint, TGeometry>( this );
		}

		/// <summary>
		/// Adds the property groups of the plot and hides what the plot does not support.
		/// </summary>
		public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			base.AdjustProperties( propertyDescriptors );

			var position = 20;
			AddGroup( propertyDescriptors, BaseGridGroup, "Prop.BaseGrid_Group", "BaseGridVisible", nameof( BaseGridVisible ), position++, nameof( BaseGridVisible ), PenProperty( BasePlanePen ) );
			AddGroup( propertyDescriptors, PeakGroup, "Prop.Peak_Group", "PeaksVisible", nameof( PeaksVisible ), position++, nameof( PeaksVisible ), PenProperty( PositivePeakPen ), PenProperty( NegativePeakPen ) );
			AddGroup( propertyDescriptors, ExtremePointsGroup, "Prop.ExtremePoints_Group", "ShowExtremePoints", nameof( ShowExtremePoints ), position++, nameof( ShowExtremePoints ), PenProperty( ExtremePointPeak ), PenProperty( ExtremePointPeakPen ) );
			AddGroup( propertyDescriptors, ConnectionLineGroup, "Prop.ConnectionLine_Group", "PeakConnectionLineVisible", nameof( PeakConnectionLineVisible ), position++, nameof( PeakConnectionLineVisible ), PenProperty( ConnectionLinePen ) );
			AddGroup( propertyDescriptors, ConnectionLineColorSchemeGroup, "Prop.ConnectionLineColorScheme_Group", "ColorScheme", null, position++, nameof( ColorScheme ) );
			AddGroup( propertyDescriptors, ColoredVisualizationGroup, "Prop.ColoredVisualization_Group", "ColoredVisualizationStyle", null, position++, nameof( ColoredVisualizationStyle ), nameof( ColoredVisualizationThickness ) );
			AddGroup( propertyDescriptors, AxisTextGroup, "Prop.AxisText_Group", "AxisTextVisible", nameof( AxisTextVisible ), position++, nameof( AxisTextVisible ), nameof( AxisTextFont ), nameof( Abscissa ), nameof( Ordinate ) );
			AddGroup( propertyDescriptors, NominalLineGroup, "Prop.NominalLine_Group", "NominalLineVisible", nameof( NominalLineVisible ), position++, nameof( NominalLineVisible ), PenProperty( NominalValuePen ) );
			AddGroup( propertyDescriptors, TolerancesGroup, "Prop.Tolerances_Group", "ToleranceVisible", nameof( ToleranceVisible ), position, nameof( ToleranceVisible ), PenProperty( TolerancesPen ) );

			propertyDescriptors[ ColoredVisualizationGroup ].IsVisible = SupportsColoredVisualization;
			propertyDescriptors[ AxisTextGroup ].IsVisible = SupportsAxisText;

			if( !SupportsDistortion )
				propertyDescriptors.Remove( nameof( PreserveAspectRatio ) );

			if( !HasDataTable )
				propertyDescriptors.Remove( nameof( DataTable ) );

			if( !SupportsSegmentSelection )
				propertyDescriptors.Remove( nameof( SegmentSelection ) );

			if( !SupportsSegmentConnection )
				propertyDescriptors.Remove( nameof( ConnectSegments ) );
		}

		private static string PenProperty( string key ) => $"{nameof( PenMagazine )}.{key}";

		private static void AddGroup( DescriptorCollection<PropertyDescriptor> propertyDescriptors, string groupName, string nameKey, string descriptionKey, string groupProperty, int position, params string[] properties )
		{
			propertyDescriptors.Add( new PropertyDescriptor( groupName )
			{
				Name = ResourceHelper.Get<FormplotBase>( nameKey ),
				Description = ResourceHelper.Get<FormplotBase>( descriptionKey ),
				Category = WellKnownCategories.Appearance,
				EditorProperties = new CompositeEditorPropertyAttribute( properties )
				{
					Position = position,
					GroupProperty = groupProperty,
					CollapseChildrenByDefault = true,
					SortChildren = false
				}
			} );
		}

		#endregion

		#region Serialization

		/// <inheritdoc />
		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			node.WriteBooleanElement( nameof( ShowCoordinateSystem ), ShowCoordinateSystem );
			node.WriteStringElement( nameof( CoordinateSystemLocation ), CoordinateSystemLocation.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
			node.WriteBooleanElement( nameof( BaseGridVisible ), _BaseGridVisible );
			node.WriteBooleanElement( nameof( AxisTextVisible ), _AxisTextVisible );
			node.WriteStringElement( nameof( Abscissa ), Abscissa );
			node.WriteStringElement( nameof( Ordinate ), Ordinate );
			node.WriteBooleanElement( nameof( ToleranceVisible ), ToleranceVisible );
			node.WriteBooleanElement( nameof( NominalLineVisible ), NominalLineVisible );
			node.WriteBooleanElement( nameof( PeakConnectionLineVisible ), PeakConnectionLineVisible );
			node.WriteBooleanElement( nameof( PeaksVisible ), _PeaksVisible );
			node.WriteBooleanElement( nameof( ShowExtremePoints ), ShowExtremePoints );
			node.WriteEnumElement( nameof( ColorScheme ), ColorScheme );
			node.WriteEnumElement( nameof( ColoredVisualizationStyle ), _ColoredVisualizationStyle );
			node.WriteDoubleElement( nameof( ColoredVisualizationThickness ), ColoredVisualizationThickness );
			node.WriteBooleanElement( nameof( PreserveAspectRatio ), _PreserveAspectRatio );
			node.WriteSerializableElement( nameof( ErrorLength ), ErrorLength );

			node.PushNode( nameof( AxisTextFont ) );
			AxisTextFont.Serialize( node );
			node.PopNode();

			node.PushNode( nameof( PaperScaling ) );
			PaperScaling.Serialize( node );
			node.PopNode();

			node.PushNode( "Scale" );
			FormplotScale.Serialize( node );
			node.PopNode();

			node.PushNode( nameof( PenMagazine ) );
			PenMagazine.Serialize( node );
			node.PopNode();

			node.PushNode( nameof( DataTable ) );
			DataTable.Serialize( node );
			node.PopNode();

			node.PushNode( nameof( InfoTable ) );
			InfoTable.Serialize( node );
			node.PopNode();

			node.PushNode( nameof( InfoTableSetup ) );
			InfoTableSetup.Serialize( node );
			node.PopNode();
		}

		/// <inheritdoc />
		public override bool Deserialize( IReadableNode node )
		{
			if( base.Deserialize( node ) )
				return true;

			switch( node.Name )
			{
				case nameof( ShowCoordinateSystem ):
					_ShowCoordinateSystem = node.ReadBooleanElement();
					return true;
				case nameof( CoordinateSystemLocation ):
					_CoordinateSystemLocation = Point.Parse( node.ReadStringElement() );
					return true;
				case nameof( BaseGridVisible ):
					_BaseGridVisible = node.ReadBooleanElement();
					return true;
				case nameof( AxisTextVisible ):
					_AxisTextVisible = node.ReadBooleanElement();
					return true;
				case nameof( Abscissa ):
					_Abscissa = node.ReadStringElement() ?? string.Empty;
					return true;
				case nameof( Ordinate ):
					_Ordinate = node.ReadStringElement() ?? string.Empty;
					return true;
				case nameof( ToleranceVisible ):
					_ToleranceVisible = node.ReadBooleanElement();
					return true;
				case nameof( NominalLineVisible ):
					_NominalLineVisible = node.ReadBooleanElement();
					return true;
				case nameof( PeakConnectionLineVisible ):
					_PeakConnectionLineVisible = node.ReadBooleanElement();
					return true;
				case nameof( PeaksVisible ):
					_PeaksVisible = node.ReadBooleanElement();
					return true;
				case nameof( ShowExtremePoints ):
					_ShowExtremePoints = node.ReadBooleanElement();
					return true;
				case nameof( ColorScheme ):
					_ColorScheme = node.ReadEnumElement<ColorSchemeStyle>();
					return true;
				case nameof( ColoredVisualizationStyle ):
					_ColoredVisualizationStyle = node.ReadEnumElement<ColoredVisualizationStyle>();
					return true;
				case nameof( ColoredVisualizationThickness ):
					_ColoredVisualizationThickness = node.ReadDoubleElement();
					return true;
				case nameof( PreserveAspectRatio ):
					_PreserveAspectRatio = node.ReadBooleanElement();
					return true;
				case nameof( ErrorLength ):
					_ErrorLength = node.ReadSerializableElement<UnitValue>();
					return true;
				case nameof( AxisTextFont ):
					_AxisTextFont = FontStyle.Deserialize( node );
					return true;
				case nameof( PaperScaling ):
					node.Deserialize( _PaperScaling );
					return true;
				case "Scale":
					node.Deserialize( _FormplotScale );
					return true;
				case nameof( PenMagazine ):
					node.Deserialize( PenMagazine );
					return true;
				case nameof( DataTable ):
					node.Deserialize( _DataTable );
					return true;
				case nameof( InfoTable ):
					node.Deserialize( _InfoTable );
					return true;
				case nameof( InfoTableSetup ):
					node.Deserialize( _InfoTableSetup );
					return true;
				default:
					return false;
			}
		}

		#endregion
	}
}
