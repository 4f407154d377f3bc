using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Roundness plot: the points lie on a nominal circle at their angle, and each radial deviation
	/// is drawn outward or inward from it, scaled by the error scaling.
	/// </summary>
	[ToolboxVisible( true )]
	[Icon( typeof( CircleplotElement ) )]
	[I18NTooltip( "Tooltip", typeof( CircleplotElement ) )]
	[I18NDescription( "Description", typeof( CircleplotElement ) )]
	[TooltipHandler( typeof( CirclePlotElementTooltipProvider ) )]
	public sealed class CircleplotElement : GenericFormplotBase<RoundnessPlot, CirclePoint, CircleGeometry>
	{
		/// <summary>
		/// The nominal circle is drawn with radius 1; deviations are scaled relative to it.
		/// </summary>
		private const double NominalCircleRadius = 1.0;

		private const int NominalCircleResolution = 72;

		public CircleplotElement( IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService )
			: base( inspectionPlanService, formplotProvider, dataBindingService )
		{
			GridDimensionX = GridDimensionY = 8;
		}

		/// <summary>
		/// A roundness plot turns only within the paper plane.
		/// </summary>
		public override Vector3D Rotation
		{
			get => new Vector3D( 0, 0, _Rotation.Z );
			set => base.Rotation = new Vector3D( 0, 0, value.Z );
		}

		public override bool SupportsMultiPlots => true;

		protected override bool SupportsColoredVisualization => true;

		protected override bool SupportsColoredVisualizationStyleOnPeak => true;

		/// <summary>
		/// A square around the nominal circle with room for outward deviations.
		/// </summary>
		protected override Rect ProjectionRect => new Rect( -1.5 * NominalCircleRadius, -1.5 * NominalCircleRadius, 3 * NominalCircleRadius, 3 * NominalCircleRadius );

		public override FormplotDetailModel CreateDetailModel() => new CircleplotElementDetailModel( this );

		protected override DirPoint<CirclePoint, CircleGeometry>[] CreatePlotPoints( int filterStatus )
		{
			if( Data?.CurrentData == null )
				return new DirPoint<CirclePoint, CircleGeometry>[0];

			var points = new List<DirPoint<CirclePoint, CircleGeometry>>();
			foreach( var segment in Data.CurrentData.Formplot.Data.Segments.Where( IsSegmentVisible ) )
			{
				foreach( var point in segment.Points.Where( p => p.CheckFilter( filterStatus ) ) )
				{
					var position = (Point3D)VectorTools.FromCylinder( NominalCircleRadius, point.Angle, 0 );
					var direction = VectorTools.FromCylinder( point.Deviation, point.Angle, 0 );
					points.Add( new DirPoint<CirclePoint, CircleGeometry>( position, direction, point, point.Deviation, GetToleranceUsage( point, point.Deviation ), GetDirPointType( point, point.Deviation ) ) );
				}

				// Segments are joined only when asked to; otherwise an empty point breaks the lines.
				if( !ConnectSegments )
					points.Add( DirPoint<CirclePoint, CircleGeometry>.Empty );
			}

			return points.ToArray();
		}

		protected override DirLine<CirclePoint, CircleGeometry> GetOneDeltaLine()
		{
			return new DirLine<CirclePoint, CircleGeometry>( DirPoint<CirclePoint, CircleGeometry>.Empty, new DirPoint<CirclePoint, CircleGeometry>( new Point3D(), VectorTools.AxisX ) );
		}

		/// <summary>
		/// The largest deviation takes half the nominal radius; without deviations the scale is 1.
		/// </summary>
		protected internal override double CalculateAutoScale( int status )
		{
			var autoScale = base.CalculateAutoScale( status );
			if( !double.IsNaN( autoScale ) )
				return autoScale;

			if( Data?.CurrentData == null )
				return 1;

			var deviations = Data.CurrentData.Formplot.Data.Segments.Where( IsSegmentVisible )
				.SelectMany( s => s.Points.Where( p => p.CheckFilter( status ) ) )
				.Select( p => Math.Abs( p.Deviation ) )
				.ToArray();

			if( deviations.IsEmpty() )
				return 1;

			var maximum = deviations.Max();
			if( maximum.IsEqualTo( 0, 1e-12 ) )
				return 1;

			return PlotBaseHelper.RoundValue( 0.5 * NominalCircleRadius / ( ProjectionScaling * maximum ) );
		}

		/// <summary>
		/// Spokes from the centre, one per grid sector, and the circle of the nominal radius.
		/// </summary>
		protected override DirLine<CirclePoint, CircleGeometry>[] CreateBaseGrid()
		{
			var lines = new List<DirLine<CirclePoint, CircleGeometry>>();
			var sectors = Math.Max( 1, GridDimensionX );

			for( var i = 0; i < sectors; i++ )
			{
				var angle = 2 * Math.PI * i / sectors;
				lines.Add( new DirLine<CirclePoint, CircleGeometry>(
					new DirPoint<CirclePoint, CircleGeometry>( new Point3D(), new Vector3D() ),
					new DirPoint<CirclePoint, CircleGeometry>( (Point3D)VectorTools.FromCylinder( 1.4 * NominalCircleRadius, angle, 0 ), new Vector3D() ) ) );
			}

			for( var i = 0; i < NominalCircleResolution; i++ )
			{
				var start = 2 * Math.PI * i / NominalCircleResolution;
				var end = 2 * Math.PI * ( i + 1 ) / NominalCircleResolution;
				lines.Add( new DirLine<CirclePoint, CircleGeometry>(
					new DirPoint<CirclePoint, CircleGeometry>( (Point3D)VectorTools.FromCylinder( NominalCircleRadius, start, 0 ), new Vector3D() ),
					new DirPoint<CirclePoint, CircleGeometry>( (Point3D)VectorTools.FromCylinder( NominalCircleRadius, end, 0 ), new Vector3D() ) ) );
			}

			return lines.ToArray();
		}

		/// <summary>
		/// The nominal line is the full nominal circle, not only the stretch between the points.
		/// </summary>
		protected override void DrawNominalValue( ThreeDGraphics g3, DrawingContext dc, DirPoint<CirclePoint, CircleGeometry>[] plotPoints )
		{
			var pen = PenMagazine.GetPen( NominalValuePen );
			var circle = Enumerable.Range( 0, NominalCircleResolution + 1 )
				.Select( i => g3.TransformToPaper( (Point3D)VectorTools.FromCylinder( NominalCircleRadius, 2 * Math.PI * i / NominalCircleResolution, 0 ) ) )
				.ToList();

			dc.DrawGeometry( null, pen, WpfTools.CreatePolygonGeometry( false, true, circle ) );
		}
	}
}
