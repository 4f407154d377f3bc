/*
 * Draws a form plot as a bar chart. Each plot point becomes a bar from its position to its
 * error-scaled measured position, coloured by whether its deviation is outside the tolerance,
 * outside the warning limit, or inside the suppression band. DrawPlot drives a frame: it clips,
 * then draws the base line, the bars, the tolerances when visible, and the text, and finally
 * generates page positions. Brushes and pens are registered by name in InitializePenMagazine and
 * fetched by those names while drawing and in AdjustProperties. The four bar settings are stored
 * in fields, written by Serialize and read back by Deserialize under matching element names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Point = System.Windows.Point;
using Geometry = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[ToolboxVisible(false)]
	public abstract partial class BarplotElementBase<TPlot, TPoint, TGeometry> : GenericFormplotBase<TPlot, TPoint, TGeometry>
		where TPlot : global::Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		#region Constants

		protected const string OutOfToleranceBrush = nameof(OutOfToleranceBrush);
		protected const string OutOfWarnBrush = nameof(OutOfWarnBrush);
		protected const string OutOfSupressionBrush = nameof(OutOfSupressionBrush);
		protected const string BarBrush = nameof(BarBrush);
		protected const string SuppressionLevelPen = nameof(SuppressionLevelPen);
		protected const string WarnLevelPen = nameof(WarnLevelPen);

		#endregion

		#region Fields

		private BarplotToleranceStyle _ToleranceStyle;

		protected readonly Vector3D HalfWidth = new Vector3D( 0.5, 0, 0 );
		private double _SuppressionLevel = 0.001;
		private bool _BarsFilled = true;
		private UnitValue _BarsBorder = new UnitValue( 0.3, PageUnit.Mm, false );

		#endregion

		#region Constructors and Destructors

		/// <summary>
		///     Initializes a new instance of the <see cref="BarplotElementBase{TPlot,TPoint,TGeometry}" /> class.
		/// </summary>
		protected BarplotElementBase(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService) : base(inspectionPlanService, formplotProvider, dataBindingService)
		{
			// Bar plots start with no coordinate system but with the base grid and axis text
			// shown.
			ShowCoordinateSystem = false;
			BaseGridVisible = true;
			AxisTextVisible = true;
		}

		#endregion

		public override bool SupportsMultiPlots => false;

		public override bool ConnectSegments => true;

		[Browsable( false )]
		public override Vector3D Rotation => new Vector3D();

		[I18NName( "Prop.SuppressionLevel", typeof( BarplotElementBase ) )]
		[I18NDescription( "SuppressionLevel", typeof( BarplotElementBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[NumericPropertyMetadata( Default = 0.001, Step = 0.01 )]
		public double SuppressionLevel
		{
			get => _SuppressionLevel;
			set => Set( ref _SuppressionLevel, value );
		}

		[Style( false )]
		[I18NName( "Prop.ToleranceStyle", typeof( BarplotElementBase ) )]
		[I18NDescription( "ToleranceStyle", typeof( BarplotElementBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public BarplotToleranceStyle ToleranceStyle
		{
			get => _ToleranceStyle;
			set => Set( ref _ToleranceStyle, value );
		}

		[Style( false )]
		[I18NName( "Prop.BarsFilled", typeof( BarplotElementBase ) )]
		[I18NDescription( "BarsFilled", typeof( BarplotElementBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true )]
		[DefaultValue( true )]
		[PropertyMetadata( Default = true )]
		public bool BarsFilled
		{
			get => _BarsFilled;
			set => Set( ref _BarsFilled, value );
		}

		[Style( false )]
		[I18NName( "Prop.BarsBorder", typeof( BarplotElementBase ) )]
		[I18NDescription( "BarsBorder", typeof( BarplotElementBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public UnitValue BarsBorder
		{
			get => _BarsBorder;
			set => Set( ref _BarsBorder, value );
		}

		private static PathGeometry PointsToGeometry( ICollection<Point> points, bool closed = false )
		{
			// Returns null for fewer than two points. Otherwise the first point starts the figure
			// and the rest form one stroked polyline, closed only if requested. DrawPeaks always
			// passes four points, so it never gets null.
			if (!points.HasAtLeast( 2 ))
				return null;

			var line = new PolyLineSegment( points.Skip( 1 ), true );
			var figure = new PathFigure( points.First(), new[] {line}, false ) {IsClosed = closed};
			return new PathGeometry( new[] {figure} );
		}

		protected override void InitializePenMagazine()
		{
			base.InitializePenMagazine();
			// The name constants are the lookup keys. DrawPeaks fetches the brushes by them, and
			// AdjustProperties refers to them as "PenMagazine.<name>" paths in its composite
			// editors.
			PenMagazine.CreateBrush( OutOfToleranceBrush, new BrushStyle( CommonColors.IconsRedColor ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Brushes );
			PenMagazine.CreateBrush( OutOfWarnBrush, new BrushStyle( CommonColors.IconsYellowColor ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Brushes );
			PenMagazine.CreateBrush( OutOfSupressionBrush, new BrushStyle( CommonColors.IconsGreenColor ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Brushes );
			PenMagazine.CreateBrush( BarBrush, new BrushStyle( Color.FromRgb( 166, 219, 197 ) ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Brushes );
			PenMagazine.CreatePen( SuppressionLevelPen, new PenStyle( Brushes.Gainsboro, 0.1f, DashStyle.DashDot ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Pens );
			PenMagazine.CreatePen( WarnLevelPen, new PenStyle( CommonColors.IconsYellowHotColor, 0.3f ), typeof( BarplotElementBase ), WellKnownCategories.General, true, PenLegendCategory.Pens );
		}

		protected override void AdjustPlot()
		{
			base.AdjustPlot();
			// Runs after base.AdjustPlot, so these hidden pens are the last state applied here.
			// The bar drawing replaces the peak, nominal and connection lines.
			PenMagazine.SetVisibility( PositivePeakPen, false );
			PenMagazine.SetVisibility( NegativePeakPen, false );
			PenMagazine.SetVisibility( NominalValuePen, false );
			PenMagazine.SetVisibility( ConnectionLinePen, false );

			PenMagazine.SetLegendVisibility( PositivePeakPen, false );
			PenMagazine.SetLegendVisibility( NegativePeakPen, false );
			PenMagazine.SetLegendVisibility( NominalValuePen, false );
			PenMagazine.SetLegendVisibility( ConnectionLinePen, false );
			// ExtremePointPeak loses only its legend entry. DrawPeaks still calls
			// MarkExtremePoints by default.
			PenMagazine.SetLegendVisibility( ExtremePointPeak, false );
		}

		protected override DirLine<TPoint, TGeometry> GetOneDeltaLine()
		{
			// The one-delta line starts at the empty point and points along +Y, the axis along
			// which bars are drawn.
			return new DirLine<TPoint, TGeometry>( DirPoint<TPoint, TGeometry>.Empty, new DirPoint<TPoint, TGeometry>( new Point3D(), new Vector3D( 0, 1, 0 ) ) );
		}

		protected override void DrawPlot( ThreeDGraphics g3, DrawingContext dc )
		{
			// With no cached points nothing is drawn, and page positions are not generated either.
			if (CachedPlotPoints == null || CachedPlotPoints.IsEmpty())
				return;

			// The clip rectangle is the element size grown by one unit on every side. It must stay
			// paired with the Pop below, because each push needs one pop to restore the context.
			dc.PushClip( new RectangleGeometry( new Rect( -1, -1, Transform.Size.AsMm.Width + 2, Transform.Size.AsMm.Height + 2 ) ) );

			// The base line is drawn first so the bars, tolerances and text drawn later appear
			// above it.
			DrawBaseLine( g3, dc, CachedPlotPoints );

			DrawPeaks( g3, dc, CachedPlotPoints );
			if (ToleranceVisible)
				DrawTolerances( g3, dc, CachedPlotPoints );
			DrawText( g3, dc );
			GeneratePagePositions( g3, CachedPlotPoints );

			dc.Pop();
		}

		protected virtual void AddToleranceLines( List<List<Point>> lines, ThreeDGraphics g3, Vector3D up, Vector3D positionOffset, Point3D position, double delta )
		{
			// Callers pass the same list for every point, so results build up across calls. Step
			// adds a separate two-point segment per bar. ConnectedStep appends both ends to
			// lines[0], forming one staircase. Curve appends only the bar centre to lines[0]. For
			// a bar at x = 3, Step and ConnectedStep span x = 2.5 to 3.5 at height delta, before
			// error scaling and the paper transform.
			switch (ToleranceStyle)
			{
				case BarplotToleranceStyle.Step:
				case BarplotToleranceStyle.ConnectedStep:
				{
					// Both ends are offset by HalfWidth, so the tolerance step is exactly as wide
					// as the bar.
					var lowerBarPos = new DirPoint<TPoint, TGeometry>( position + positionOffset - HalfWidth, up * delta );
					var upperBarPos = new DirPoint<TPoint, TGeometry>( position + positionOffset + HalfWidth, up * delta );

					var lowerPoint = g3.TransformToPaper( FormplotHelper.PerformErrorScaling( lowerBarPos, Scaling ) );
					var upperPoint = g3.TransformToPaper( FormplotHelper.PerformErrorScaling( upperBarPos, Scaling ) );
					// Inside this case, anything other than Step is ConnectedStep.
					if (ToleranceStyle != BarplotToleranceStyle.Step)
					{
						// The shared first list is created lazily, on the first call that needs
						// it.
						if (lines.IsEmpty())
							lines.Add( new List<Point>() );
						lines[0].AddRange( new[] {new Point( lowerPoint.X, lowerPoint.Y ), new Point( upperPoint.X, upperPoint.Y )} );
					}
					else
						lines.Add( new[] {new Point( lowerPoint.X, lowerPoint.Y ), new Point( upperPoint.X, upperPoint.Y )}.ToList() );

					break;
				}
				case BarplotToleranceStyle.Curve:
				{
					var barPos = new DirPoint<TPoint, TGeometry>( position + positionOffset, up * delta );
					var point = g3.TransformToPaper( FormplotHelper.PerformErrorScaling( barPos, Scaling ) );
					if (lines.IsEmpty())
						lines.Add( new List<Point>() );
					lines[0].Add( new Point( point.X, point.Y ) );
					break;
				}
				default:
					// Enum values outside the three handled styles stop drawing with an exception.
					throw new InvalidOperationException( $"Unknown tolerance style: {ToleranceStyle}" );
			}
		}

		protected static void DrawToleranceLines( IEnumerable<List<Point>> lines, DrawingContext dc, Pen pen )
		{
			// Only lists for which IsMultiple holds are drawn, so a list with a lone point is
			// skipped.
			foreach (var line in lines.Where( line => line.IsMultiple() ))
			{
				dc.DrawGeometry( null, pen, WpfTools.CreatePolygonGeometry( false, true, line ) );
			}
		}

		protected override void DrawPeaks( ThreeDGraphics g3, DrawingContext dc, IEnumerable<DirPoint<TPoint, TGeometry>> plotPoints, bool markExtremePoints = true )
		{
			foreach (var point in plotPoints)
			{
				// Empty points are skipped entirely and produce no bar.
				if (point == DirPoint<TPoint, TGeometry>.Empty)
					continue;

				// The bar base comes from the unscaled position. Its width comes from the paper
				// distance between the points HalfWidth on either side of that position.
				var startPointAsPaper = g3.TransformToPaper( point.Position );
				var lowerBarPosAsPaper = g3.TransformToPaper( point.Position - HalfWidth );
				var upperBarPosAsPaper = g3.TransformToPaper( point.Position + HalfWidth );

				// The bar top is the error-scaled point, so Scaling stretches bar height but not
				// width.
				var scaledMeasurePoint = FormplotHelper.PerformErrorScaling( point, Scaling );
				var scaledMeasurePointAsPaper = g3.TransformToPaper( scaledMeasurePoint );
				var scaledLowerBarPosAsPaper = g3.TransformToPaper( scaledMeasurePoint - HalfWidth );
				var scaledUpperBarPosAsPaper = g3.TransformToPaper( scaledMeasurePoint + HalfWidth );

				var measurePoint = point.Value;
				Brush fillBrush;
				var absDeviation = point.Deviation;
				var tolerance = measurePoint.GetTolerance();
				var warningLimit = measurePoint.GetWarningLimit();

				// If both bounds exist, the value is out when it is above Upper or below Lower.
				// With only one bound, only that side is checked. A null limit, or one with no
				// bounds, never counts as out.
				Boolean ValueIsOutOfLimit( Double value, Tolerance limit )
				{
					if (limit != null)
					{
						if (limit.Upper.HasValue && limit != null && limit.Lower.HasValue)
							return value.IsGreaterThan( limit.Upper.Value ) || value.IsLessThan( limit.Lower.Value );
					}
					if (limit != null)
					{
						if (limit.Upper.HasValue)
							return value.IsGreaterThan( limit.Upper.Value );
					}
					if (limit != null)
					{
						if (limit.Lower.HasValue)
							return value.IsLessThan( limit.Lower.Value );
					}
					return false;
				}

				// True when the deviation lies strictly between -SuppressionLevel and
				// +SuppressionLevel. With the default 0.001, a deviation of 0.0005 is suppressed
				// and 0.002 is not.
				var suppressData = absDeviation.IsLessThan( SuppressionLevel ) && absDeviation.IsGreaterThan( -SuppressionLevel );

				// Checks run in priority order: tolerance, then warning limit, then suppression. A
				// value outside the tolerance is red even when it is also outside the warning
				// limit. Suppressed bars get BarBrush, and all remaining bars get
				// OutOfSupressionBrush.
				if (ValueIsOutOfLimit( absDeviation, tolerance ))
					fillBrush = PenMagazine.GetBrush( OutOfToleranceBrush );
				else if (ValueIsOutOfLimit( absDeviation, warningLimit ))
					fillBrush = PenMagazine.GetBrush( OutOfWarnBrush );
				else if (suppressData)
					fillBrush = PenMagazine.GetBrush( BarBrush );
				else
					fillBrush = PenMagazine.GetBrush( OutOfSupressionBrush );

				// A filled bar is one line whose pen width equals the bar width, drawn from base
				// to scaled top. An unfilled bar is an open path through base-left, top-left,
				// top-right and base-right, stroked with BarsBorder in mm. It has no bottom edge.
				if (_BarsFilled)
					dc.DrawLine( new Pen( fillBrush, Math.Abs( upperBarPosAsPaper.X - lowerBarPosAsPaper.X ) ), startPointAsPaper, scaledMeasurePointAsPaper );
				else
					dc.DrawGeometry( null, new Pen( fillBrush, _BarsBorder.AsMm ), PointsToGeometry( new[] {lowerBarPosAsPaper, scaledLowerBarPosAsPaper, scaledUpperBarPosAsPaper, upperBarPosAsPaper} ) );
			}

			//draw last extreme points above all other plot elements
			if (markExtremePoints)
				MarkExtremePoints( g3, dc );
		}

		public override void Serialize( IWritableNode node )
		{
			// The element names written here must match the cases in Deserialize, or the values
			// will not load back.
			base.Serialize( node );

			node.WriteDoubleElement( "SuppressionLevel", SuppressionLevel );
			node.WriteEnumElement( "ToleranceStyle", ToleranceStyle );
			node.WriteBooleanElement( "BarsFilled", BarsFilled );
			node.WriteSerializableElement( "BarsBorder", BarsBorder );
		}

		public override bool Deserialize( IReadableNode node )
		{
			// Base elements take precedence, so a name the base class handles never reaches this
			// switch.
			if (base.Deserialize( node )) return true;
			switch (node.Name)
			{
				case "SuppressionLevel":
					// Fields are assigned directly rather than through the property setters.
					_SuppressionLevel = node.ReadDoubleElement();
					return true;
				case "ToleranceStyle":
					_ToleranceStyle = node.ReadEnumElement<BarplotToleranceStyle>();
					return true;
				case "BarsFilled":
					_BarsFilled = node.ReadBooleanElement();
					return true;
				case "BarsBorder":
					_BarsBorder = node.ReadSerializableElement<UnitValue>();
					return true;
				// These names are read as pen styles and applied to the PenMagazine entry of the
				// same name.
				case "OutOfSupressionPen":
				case OutOfTolerancePen:
				case OutOfWarnPen:
				case "BarPen":
				case SuppressionLevelPen:
				case WarnLevelPen:
					PenMagazine.UpdatePen( node.Name, PenStyle.Deserialize( node ) );
					return true;
				default:
					// Returning false leaves an unknown element for the caller to handle.
					return false;
			}
		}

		public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			base.AdjustProperties( propertyDescriptors );

			// Positions count up from 32. ToleranceStyle gets 32, WarnLevelPen 33, the suppression
			// group 34, the bars group 35 and BarsFilled 36.
			var position = 32;
			propertyDescriptors["ToleranceStyle"].EditorProperties.Position = position++;
			PenMagazine.SetPosition( WarnLevelPen, position++ );

			// Groups the suppression pen, the bar brush and SuppressionLevel into one editor, kept
			// in the listed order.
			propertyDescriptors.Add( new PropertyDescriptor( "SuppressionLevel_Group" )
			{
				Name = ResourceHelper.Get<BarplotElementBase>( "Prop.SuppressionLevel_Group" ),
				Description = ResourceHelper.Get<BarplotElementBase>( "SuppressionLevel_Group" ),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute( "PenMagazine.SuppressionLevelPen", "PenMagazine.BarBrush", nameof( SuppressionLevel ) )
				{
					Position = position++, SortChildren = false
				}
			} );
			// Inside the group, the suppression pen is labelled with the generic pen name.
			PenMagazine.SetI18nName( SuppressionLevelPen, ResourceHelper.Get<FormplotBase>( "Prop.Pen" ) );

			// Groups the three status brushes and BarsBorder, collapsed by default.
			propertyDescriptors.Add( new PropertyDescriptor( "Bars_Group" )
			{
				Name = ResourceHelper.Get<BarplotElementBase>( "Prop.Bars_Group" ),
				Description = ResourceHelper.Get<BarplotElementBase>( "Bars_Group" ),
				Category = WellKnownCategories.General,
				EditorProperties = new CompositeEditorPropertyAttribute( "PenMagazine.OutOfSupressionBrush", "PenMagazine.OutOfWarnBrush", "PenMagazine.OutOfToleranceBrush", nameof( BarsBorder ) )
				{
					Position = position++, CollapseChildrenByDefault = true, SortChildren = false
				}
			} );
			propertyDescriptors[nameof( BarsFilled )].EditorProperties.Position = position;
			// Rotation always returns a zero vector here, so it is not offered for editing.
			propertyDescriptors.Remove( nameof( Rotation ) );
			propertyDescriptors[BaseGridGroup].IsVisible = false;
			propertyDescriptors[PeakGroup].IsVisible = false;
			propertyDescriptors[ExtremePointsGroup].IsVisible = false;
			propertyDescriptors[ConnectionLineGroup].IsVisible = false;
			// BarsBorder is only used for unfilled bars, so it is hidden while BarsFilled is on.
			// BarsFilled refreshes the editor on change, which re-runs this logic.
			if (BarsFilled)
			{
				propertyDescriptors.Remove( nameof( BarsBorder ) );
			}
		}
	}
}
