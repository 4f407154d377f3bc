// Stand-in for the outside types Zenlelio.DortaRa.SimpleX.StaticShapeGroup and IStaticShapeGroupBuilder<T>: a group
// of shapes built once, each shape a list of geometry resources with its appearance and transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX
{
	public interface IStaticShapeGroupBuilder<in TResource> where TResource : GeometryResource
	{
		/// <summary>
		/// The number of shapes started so far.
		/// </summary>
		int CurrentShapeId { get; }

		IStaticShapeGroupBuilder<TResource> NewShape();

		IStaticShapeGroupBuilder<TResource> NewShape( Appearance appearance );

		IStaticShapeGroupBuilder<TResource> Add( TResource resource );

		/// <summary>
		/// Pushes a transform for the following resources (multiplied with the current one).
		/// </summary>
		IStaticShapeGroupBuilder<TResource> PushTransform( Transform3 transform );

		/// <summary>
		/// Pushes a transform applied inside the current one.
		/// </summary>
		IStaticShapeGroupBuilder<TResource> PushApplyTransform( Transform3 transform );

		IStaticShapeGroupBuilder<TResource> PopTransform();

		StaticShapeGroup ToShapeGroup();
	}

	public class StaticShapeGroup : SceneGroup
	{
		internal StaticShapeGroup( IReadOnlyList<StaticShape> shapes )
		{
			Shapes = shapes;
		}

		public IReadOnlyList<StaticShape> Shapes { get; }

		public static IStaticShapeGroupBuilder<TResource> Create<TResource>( RenderDevice device, bool ownsResources = false ) where TResource : GeometryResource
		{
			return new Builder<TResource>( device );
		}

		protected internal override IEnumerable<Position3> GetPositions() => Shapes.SelectMany( s => s.Resources.SelectMany( r => r.Resource.Positions.Select( p => r.Transform * p ) ) );

		private sealed class Builder<TResource> : IStaticShapeGroupBuilder<TResource> where TResource : GeometryResource
		{
			private readonly List<StaticShape> _Shapes = new List<StaticShape>();
			private readonly Stack<Transform3> _Transforms = new Stack<Transform3>();

			public Builder( RenderDevice device )
			{
				Device = device ?? throw new ArgumentNullException( nameof( device ) );
			}

			public RenderDevice Device { get; }

			public int CurrentShapeId => _Shapes.Count;

			private Transform3 Current => _Transforms.Count > 0 ? _Transforms.Peek() : Transform3.Identity;

			public IStaticShapeGroupBuilder<TResource> NewShape() => NewShape( null );

			public IStaticShapeGroupBuilder<TResource> NewShape( Appearance appearance )
			{
				_Shapes.Add( new StaticShape( appearance ) );
				return this;
			}

			public IStaticShapeGroupBuilder<TResource> Add( TResource resource )
			{
				if( _Shapes.Count == 0 )
					NewShape();
				_Shapes[_Shapes.Count - 1].Add( resource, Current );
				return this;
			}

			public IStaticShapeGroupBuilder<TResource> PushTransform( Transform3 transform )
			{
				_Transforms.Push( Current * transform );
				return this;
			}

			public IStaticShapeGroupBuilder<TResource> PushApplyTransform( Transform3 transform ) => PushTransform( transform );

			public IStaticShapeGroupBuilder<TResource> PopTransform()
			{
				_Transforms.Pop();
				return this;
			}

			public StaticShapeGroup ToShapeGroup() => new StaticShapeGroup( _Shapes.ToArray() );
		}
	}

	public sealed class StaticShape
	{
		private readonly List<(GeometryResource Resource, Transform3 Transform)> _Resources = new List<(GeometryResource, Transform3)>();

		internal StaticShape( Appearance appearance )
		{
			Appearance = appearance;
		}

		public Appearance Appearance { get; set; }

		public IReadOnlyList<(GeometryResource Resource, Transform3 Transform)> Resources => _Resources;

		internal void Add( GeometryResource resource, Transform3 transform ) => _Resources.Add( (resource, transform) );
	}
}
