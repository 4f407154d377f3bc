// Stand-in for the outside classes Zenlelio.DortaRa.SimpleX.View and ViewState: the orthographic projection of a camera
// state onto a view port. ModelToViewTransform maps model coordinates to -1..1 in X and Y (Y up).
namespace Zenlelio.DortaRa.SimpleX
{
	public class View
	{
		public View( CameraState cameraState, ViewPort viewPort )
		{
			CameraState = cameraState ?? CameraStateBuilder.DefaultCameraState;
			ViewPort = viewPort;
		}

		public CameraState CameraState { get; }

		public ViewPort ViewPort { get; }

		/// <summary>
		/// The view volume widened in X or Y so that it has the aspect ratio of the view port.
		/// </summary>
		public ViewVolume EffectiveViewVolume
		{
			get
			{
				var v = CameraState.ViewVolume;
				if( ViewPort.Width == 0 || ViewPort.Height == 0 || v.WidthX <= 0 || v.WidthY <= 0 )
					return v;
				var portAspect = (float)ViewPort.Width / ViewPort.Height;
				var volumeAspect = v.WidthX / v.WidthY;
				var cx = 0.5f * ( v.MinX + v.MaxX );
				var cy = 0.5f * ( v.MinY + v.MaxY );
				if( portAspect > volumeAspect )
				{
					var hx = 0.5f * v.WidthY * portAspect;
					return new ViewVolume( cx - hx, cx + hx, v.MinY, v.MaxY, v.MinZ, v.MaxZ );
				}

				var hy = 0.5f * v.WidthX / portAspect;
				return new ViewVolume( v.MinX, v.MaxX, cy - hy, cy + hy, v.MinZ, v.MaxZ );
			}
		}

		/// <summary>
		/// The length of one pixel in model units.
		/// </summary>
		public float UnitLength => ViewPort.Width == 0 ? 1f : EffectiveViewVolume.WidthX / ViewPort.Width;

		/// <summary>
		/// Model to camera coordinates (X right, Y up, Z towards the viewer, camera at the origin).
		/// </summary>
		public Transform3 ModelToCameraTransform
		{
			get
			{
				var c = CameraState;
				var back = -c.ViewDirection;
				var right = Math.Normalize( Math.Cross( c.VerticalDirection, back ) );
				var up = Math.Normalize( Math.Cross( back, right ) );
				var p = new Direction3( c.Position.X, c.Position.Y, c.Position.Z );
				return Transform3.FromRows(
					right.X, right.Y, right.Z, -Math.Dot( right, p ),
					up.X, up.Y, up.Z, -Math.Dot( up, p ),
					back.X, back.Y, back.Z, -Math.Dot( back, p ) );
			}
		}

		/// <summary>
		/// Model coordinates to normalized view coordinates: X and Y from -1 to 1 over the view volume, Z from -1 (near) to 1 (far).
		/// </summary>
		public Transform3 ModelToViewTransform
		{
			get
			{
				var v = EffectiveViewVolume;
				var sx = v.WidthX == 0 ? 1 : 2 / v.WidthX;
				var sy = v.WidthY == 0 ? 1 : 2 / v.WidthY;
				var sz = v.WidthZ == 0 ? 1 : -2 / v.WidthZ;
				var projection = Transform3.FromRows(
					sx, 0, 0, -( v.MinX + v.MaxX ) / ( v.WidthX == 0 ? 1 : v.WidthX ),
					0, sy, 0, -( v.MinY + v.MaxY ) / ( v.WidthY == 0 ? 1 : v.WidthY ),
					0, 0, sz, -( v.MinZ + v.MaxZ ) / ( v.WidthZ == 0 ? 1 : v.WidthZ ) );
				return projection * ModelToCameraTransform;
			}
		}
	}

	public class ViewState : View
	{
		public ViewState( CameraState cameraState, ViewPort viewPort ) : base( cameraState, viewPort )
		{
		}

		public float UnitsPerPixel => UnitLength;

		/// <summary>
		/// Model coordinates to pixels (origin top left, Y down); Z keeps the normalized depth.
		/// </summary>
		public static Position3 ModelToScreen( Position3 position, ViewState viewState )
		{
			var p = viewState.ModelToViewTransform * position;
			return new Position3( 0.5f * ( p.X + 1 ) * viewState.ViewPort.Width, 0.5f * ( 1 - p.Y ) * viewState.ViewPort.Height, p.Z );
		}
	}
}
