// Stand-in for the outside instancing types of Zenlelio.DortaRa.SimpleX: a prototype geometry placed many times,
// each instance with its own appearance and transformer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX
{
	public interface IInstancingShapePrototypeBuilder<in TResource> where TResource : GeometryResource
	{
		IInstancingShapePrototypeBuilder<TResource> Add( TResource resource );

		IInstancingShapePrototypeBuilder<TResource> PushTransform( Transform3 transform );

		IInstancingShapePrototypeBuilder<TResource> PushApplyTransform( Transform3 transform );

		IInstancingShapePrototypeBuilder<TResource> PopTransform();

		InstancingShapePrototype ToPrototype();
	}

	public sealed class InstancingShapePrototype : IDisposable
	{
		private InstancingShapePrototype( RenderDevice device, IReadOnlyList<(GeometryResource Resource, Transform3 Transform)> resources )
		{
			Device = device;
			Resources = resources;
		}

		public RenderDevice Device { get; }

		public IReadOnlyList<(GeometryResource Resource, Transform3 Transform)> Resources { get; private set; }

		public bool IsDisposed { get; private set; }

		public static IInstancingShapePrototypeBuilder<TResource> Create<TResource>( RenderDevice device, bool ownsResources = false ) where TResource : GeometryResource
		{
			return new Builder<TResource>( device ?? throw new ArgumentNullException( nameof( device ) ) );
		}

		public void Dispose()
		{
			IsDisposed = true;
		}

		private sealed class Builder<TResource> : IInstancingShapePrototypeBuilder<TResource> where TResource : GeometryResource
		{
			private readonly RenderDevice _Device;
			private readonly List<(GeometryResource, Transform3)> _Resources = new List<(GeometryResource, Transform3)>();
			private readonly Stack<Transform3> _Transforms = new Stack<Transform3>();

			public Builder( RenderDevice device )
			{
				_Device = device;
			}

			private Transform3 Current => _Transforms.Count > 0 ? _Transforms.Peek() : Transform3.Identity;

			public IInstancingShapePrototypeBuilder<TResource> Add( TResource resource )
			{
				_Resources.Add( (resource, Current) );
				return this;
			}

			public IInstancingShapePrototypeBuilder<TResource> PushTransform( Transform3 transform )
			{
				_Transforms.Push( Current * transform );
				return this;
			}

			public IInstancingShapePrototypeBuilder<TResource> PushApplyTransform( Transform3 transform ) => PushTransform( transform );

			public IInstancingShapePrototypeBuilder<TResource> PopTransform()
			{
				_Transforms.Pop();
				return this;
			}

			public InstancingShapePrototype ToPrototype() => new InstancingShapePrototype( _Device, _Resources.ToArray() );
		}
	}

	/// <summary>
	/// One placed instance of a prototype.
	/// </summary>
	public sealed class InstancingShape : SceneNode
	{
		internal InstancingShape( InstancingShapePrototype prototype, Appearance appearance, Transformer transformer )
		{
			Prototype = prototype;
			Appearance = appearance;
			Transformer = transformer;
		}

		public InstancingShapePrototype Prototype { get; }

		public Appearance Appearance { get; set; }

		public Transformer Transformer { get; }

		protected internal override IEnumerable<Position3> GetPositions()
		{
			var transform = Transformer?.Transform ?? Transform3.Identity;
			return Prototype.Resources.SelectMany( r => r.Resource.Positions.Select( p => transform * ( r.Transform * p ) ) );
		}
	}

	public interface IInstancingShapeGroupBuilder
	{
		IInstancingShapeGroupBuilder AddShape( Appearance appearance, Transformer transformer );

		IInstancingShapeGroupBuilder AddShape( Appearance appearance, Transformer transformer, out InstancingShape shape );

		InstancingShapeGroup ToShapeGroup();
	}

	public class InstancingShapeGroup : SceneGroup
	{
		internal InstancingShapeGroup( InstancingShapePrototype prototype, IReadOnlyList<InstancingShape> shapes )
		{
			Prototype = prototype;
			Shapes = shapes;
		}

		public InstancingShapePrototype Prototype { get; }

		public IReadOnlyList<InstancingShape> Shapes { get; }

		public static IInstancingShapeGroupBuilder Create( InstancingShapePrototype prototype )
		{
			return new Builder( prototype ?? throw new ArgumentNullException( nameof( prototype ) ) );
		}

		protected internal override IEnumerable<Position3> GetPositions() => Shapes.Where( s => s.IsVisible != false ).SelectMany( s => s.GetPositions() );

		private sealed class Builder : IInstancingShapeGroupBuilder
		{
			private readonly InstancingShapePrototype _Prototype;
			private readonly List<InstancingShape> _Shapes = new List<InstancingShape>();

			public Builder( InstancingShapePrototype prototype )
			{
				_Prototype = prototype;
			}

			public IInstancingShapeGroupBuilder AddShape( Appearance appearance, Transformer transformer ) => AddShape( appearance, transformer, out _ );

			public IInstancingShapeGroupBuilder AddShape( Appearance appearance, Transformer transformer, out InstancingShape shape )
			{
				shape = new InstancingShape( _Prototype, appearance, transformer );
				_Shapes.Add( shape );
				return this;
			}

			public InstancingShapeGroup ToShapeGroup() => new InstancingShapeGroup( _Prototype, _Shapes.ToArray() );
		}
	}
}
