// Stand-in for the outside scene graph of Zenlelio.DortaRa.SimpleX: nodes, groups and branches. They hold the
// shapes the callers build so that bounds can be computed; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX
{
	public abstract class SceneNode : IDisposable
	{
		/// <summary>
		/// Null means the node takes the visibility of its parent.
		/// </summary>
		public bool? IsVisible { get; set; }

		/// <summary>
		/// The model-space positions of everything below this node.
		/// </summary>
		protected internal abstract IEnumerable<Position3> GetPositions();

		/// <summary>
		/// The axis-aligned box around all positions below this node.
		/// </summary>
		public AlignedBox ComputeBounds() => new BoundingBoxBuilder( true ).Add( new[] { this } ).ToBounds();

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// A node that holds shapes.
	/// </summary>
	public abstract class SceneGroup : SceneNode
	{
		public Appearance Appearance { get; set; }

		public bool IsLighted { get; set; } = true;

		public bool IsTopMost { get; set; }

		public TexturingHint TexturingHint { get; set; }
	}

	/// <summary>
	/// A node that holds other nodes.
	/// </summary>
	public class SceneBranch : SceneNode
	{
		private readonly List<SceneNode> _Children = new List<SceneNode>();

		public SceneBranch()
		{
		}

		/// <summary>
		/// With ownsChildren the branch disposes its children when they are removed or when it is disposed.
		/// </summary>
		public SceneBranch( bool ownsChildren )
		{
			OwnsChildren = ownsChildren;
		}

		public bool OwnsChildren { get; }

		public IReadOnlyList<SceneNode> ChildNodes => _Children;

		public void AddChild( SceneNode node )
		{
			if( node == null )
				throw new ArgumentNullException( nameof( node ) );
			_Children.Add( node );
		}

		public void AddChildren( IEnumerable<SceneNode> nodes )
		{
			foreach( var node in nodes )
				AddChild( node );
		}

		public void RemoveChild( SceneNode node )
		{
			if( _Children.Remove( node ) && OwnsChildren )
				node.Dispose();
		}

		public void ClearChildren()
		{
			if( OwnsChildren )
				foreach( var child in _Children )
					child.Dispose();
			_Children.Clear();
		}

		protected internal override IEnumerable<Position3> GetPositions() => _Children.Where( c => c.IsVisible != false ).SelectMany( c => c.GetPositions() );

		public override void Dispose()
		{
			ClearChildren();
		}
	}

	/// <summary>
	/// A set of nodes drawn with a common appearance and priority (for example to grey out unselected shapes).
	/// </summary>
	public class SceneLayer : IDisposable
	{
		private readonly HashSet<SceneNode> _Nodes = new HashSet<SceneNode>();

		public SceneLayer( int priority )
		{
			Priority = priority;
		}

		public int Priority { get; }

		public Appearance Appearance { get; set; }

		public bool IsVisible { get; set; } = true;

		public IEnumerable<SceneNode> Nodes => _Nodes;

		public void AddNode( SceneNode node ) => _Nodes.Add( node );

		public void RemoveNode( SceneNode node ) => _Nodes.Remove( node );

		public void Dispose() => _Nodes.Clear();
	}
}
