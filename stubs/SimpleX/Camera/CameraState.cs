// Stand-in for the outside classes Zenlelio.DortaRa.SimpleX.CameraState and CameraStateBuilder: an orthographic camera
// (position, target, up direction, view volume), immutable, made with the builder.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public sealed class CameraState : IEquatable<CameraState>
	{
		internal CameraState( Position3 position, Position3 target, UnitDirection3 verticalDirection, ViewVolume viewVolume )
		{
			Position = position;
			Target = target;
			VerticalDirection = verticalDirection;
			ViewVolume = viewVolume;
		}

		public Position3 Position { get; }
		public Position3 Target { get; }
		public UnitDirection3 VerticalDirection { get; }
		public ViewVolume ViewVolume { get; }

		/// <summary>
		/// The unit direction the camera looks along.
		/// </summary>
		public UnitDirection3 ViewDirection => Math.Normalize( Target - Position );

		public static CameraStateBuilder Create() => new CameraStateBuilder( CameraStateBuilder.DefaultCameraState );

		public static CameraStateBuilder Create( CameraState start ) => new CameraStateBuilder( start );

		public bool Equals( CameraState other ) => other != null && Position == other.Position && Target == other.Target && VerticalDirection == other.VerticalDirection && ViewVolume.Equals( other.ViewVolume );
		public override bool Equals( object obj ) => Equals( obj as CameraState );
		public override int GetHashCode() => Position.GetHashCode() ^ Target.GetHashCode() * 31 ^ VerticalDirection.GetHashCode() * 17;
	}

	public sealed class CameraStateBuilder
	{
		private Position3 _Position;
		private Position3 _Target;
		private UnitDirection3 _VerticalDirection;
		private ViewVolume _ViewVolume;

		internal CameraStateBuilder( CameraState start )
		{
			if( start == null )
			{
				// Looks down the negative Z axis from above the origin, Y up, 200 units wide.
				_Position = new Position3( 0, 0, 1000 );
				_Target = Position3.Zeros;
				_VerticalDirection = UnitDirection3.UnitDirectionY;
				_ViewVolume = new ViewVolume( -100, 100, -100, 100, 0.1f, 20000 );
				return;
			}

			_Position = start.Position;
			_Target = start.Target;
			_VerticalDirection = start.VerticalDirection;
			_ViewVolume = start.ViewVolume;
		}

		public static CameraState DefaultCameraState { get; } = new CameraStateBuilder( null ).ToCameraState();

		public CameraStateBuilder SetPosition( Position3 position )
		{
			_Position = position;
			return this;
		}

		public CameraStateBuilder SetTarget( Position3 target )
		{
			_Target = target;
			return this;
		}

		public CameraStateBuilder SetVerticalDirection( UnitDirection3 verticalDirection )
		{
			_VerticalDirection = verticalDirection;
			return this;
		}

		public CameraStateBuilder SetViewVolume( ViewVolume viewVolume )
		{
			_ViewVolume = viewVolume;
			return this;
		}

		public CameraState ToCameraState() => new CameraState( _Position, _Target, _VerticalDirection, _ViewVolume );

		public static implicit operator CameraState( CameraStateBuilder builder ) => builder?.ToCameraState();

		/// <summary>
		/// Moves camera and target within the view plane by the given distances (in model units, X to the right, Y up).
		/// </summary>
		public static CameraState Pan( CameraState state, float distanceX, float distanceY )
		{
			var right = Math.Normalize( Math.Cross( state.ViewDirection, state.VerticalDirection ) );
			var up = Math.Normalize( Math.Cross( right, state.ViewDirection ) );
			var offset = right * distanceX + up * distanceY;
			return CameraState.Create( state ).SetPosition( state.Position + offset ).SetTarget( state.Target + offset ).ToCameraState();
		}

		/// <summary>
		/// Scales the view volume of the reference state in X and Y by 1 / factor (factor 2 shows half the width).
		/// </summary>
		public static CameraState Zoom( CameraState state, float factor, CameraState reference )
		{
			if( factor <= 0 || float.IsNaN( factor ) || float.IsInfinity( factor ) )
				return state;
			var v = ( reference ?? state ).ViewVolume;
			var cx = 0.5f * ( v.MinX + v.MaxX );
			var cy = 0.5f * ( v.MinY + v.MaxY );
			var hx = 0.5f * v.WidthX / factor;
			var hy = 0.5f * v.WidthY / factor;
			return CameraState.Create( state ).SetViewVolume( new ViewVolume( cx - hx, cx + hx, cy - hy, cy + hy, v.MinZ, v.MaxZ ) ).ToCameraState();
		}
	}
}
