// Stand-in for the outside types Zenlelio.DortaRa.SimpleX.AlignedBox and BoundingBoxBuilder: axis-aligned bounds
// of scene content.
using System.Collections.Generic;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct AlignedBox
	{
		public AlignedBox( Position3 min, Position3 max )
		{
			Min = min;
			Max = max;
			IsEmpty = false;
		}

		public static AlignedBox Empty => new AlignedBox { IsEmpty = true };

		public bool IsEmpty { get; private set; }

		public Position3 Min { get; }
		public Position3 Max { get; }

		public Position3 Center => new Position3( 0.5f * ( Min.X + Max.X ), 0.5f * ( Min.Y + Max.Y ), 0.5f * ( Min.Z + Max.Z ) );

		public Direction3 Size => Max - Min;

		public float Diameter => Size.Length;
	}

	public sealed class BoundingBoxBuilder
	{
		private readonly bool _VisibleOnly;
		private bool _Any;
		private float _MinX, _MinY, _MinZ, _MaxX, _MaxY, _MaxZ;

		/// <summary>
		/// With visibleOnly, hidden nodes do not count.
		/// </summary>
		public BoundingBoxBuilder( bool visibleOnly )
		{
			_VisibleOnly = visibleOnly;
		}

		public BoundingBoxBuilder Add( Position3 position )
		{
			if( !_Any )
			{
				_MinX = _MaxX = position.X;
				_MinY = _MaxY = position.Y;
				_MinZ = _MaxZ = position.Z;
				_Any = true;
				return this;
			}

			_MinX = System.Math.Min( _MinX, position.X );
			_MinY = System.Math.Min( _MinY, position.Y );
			_MinZ = System.Math.Min( _MinZ, position.Z );
			_MaxX = System.Math.Max( _MaxX, position.X );
			_MaxY = System.Math.Max( _MaxY, position.Y );
			_MaxZ = System.Math.Max( _MaxZ, position.Z );
			return this;
		}

		public BoundingBoxBuilder Add( IEnumerable<SceneNode> nodes )
		{
			foreach( var node in nodes )
			{
				if( node == null || ( _VisibleOnly && node.IsVisible == false ) )
					continue;
				foreach( var position in node.GetPositions() )
					Add( position );
			}

			return this;
		}

		public AlignedBox ToBounds() => _Any ? new AlignedBox( new Position3( _MinX, _MinY, _MinZ ), new Position3( _MaxX, _MaxY, _MaxZ ) ) : AlignedBox.Empty;
	}
}
