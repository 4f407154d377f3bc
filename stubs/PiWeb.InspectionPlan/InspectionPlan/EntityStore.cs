// Stand-in for the outside inspection plan library: the entities that a model holds in memory, by path and by uuid, with the children known per parent.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	internal sealed class EntityStore
	{
		#region members

		private readonly object _Lock = new object();
		private readonly Dictionary<PathInformation, IInspectionPlanEntity> _ByPath = new Dictionary<PathInformation, IInspectionPlanEntity>();
		private readonly Dictionary<Guid, IInspectionPlanEntity> _ByUuid = new Dictionary<Guid, IInspectionPlanEntity>();

		/// <summary>The children of the parents whose children are completely known.</summary>
		private readonly Dictionary<PathInformation, List<IInspectionPlanEntity>> _Children = new Dictionary<PathInformation, List<IInspectionPlanEntity>>();

		#endregion

		#region methods

		public IInspectionPlanEntity this[ PathInformation path ]
		{
			get
			{
				lock( _Lock )
					return path != null && _ByPath.TryGetValue( path, out var entity ) ? entity : null;
			}
		}

		public IInspectionPlanEntity this[ Guid uuid ]
		{
			get
			{
				lock( _Lock )
					return _ByUuid.TryGetValue( uuid, out var entity ) ? entity : null;
			}
		}

		public IInspectionPlanEntity[] All
		{
			get
			{
				lock( _Lock )
					return _ByPath.Values.ToArray();
			}
		}

		/// <summary>The children of <paramref name="parent"/>, or null while they are not completely known.</summary>
		public IInspectionPlanEntity[] GetChildren( PathInformation parent )
		{
			lock( _Lock )
				return _Children.TryGetValue( parent, out var children ) ? children.ToArray() : null;
		}

		/// <summary>Adds or replaces the entities; a parent that holds all its children is told with <see cref="SetChildrenKnown"/>.</summary>
		public void Add( IEnumerable<IInspectionPlanEntity> entities )
		{
			lock( _Lock )
			{
				foreach( var entity in entities )
				{
					if( _ByPath.TryGetValue( entity.Path, out var old ) )
						_ByUuid.Remove( old.Uuid );
					_ByPath[ entity.Path ] = entity;
					if( entity.Uuid != Guid.Empty )
						_ByUuid[ entity.Uuid ] = entity;

					var parent = entity.Path.ParentPath;
					if( parent != null && _Children.TryGetValue( parent, out var siblings ) )
					{
						siblings.RemoveAll( s => s.Path == entity.Path );
						siblings.Add( entity );
					}
				}
			}
		}

		/// <summary>Marks the children of <paramref name="parents"/> as completely known: those in the store.</summary>
		public void SetChildrenKnown( IEnumerable<PathInformation> parents )
		{
			lock( _Lock )
			{
				var byParent = _ByPath.Values.Where( e => !e.Path.IsRoot ).ToLookup( e => e.Path.ParentPath );
				foreach( var parent in parents )
					_Children[ parent ] = byParent[ parent ].ToList();
			}
		}

		/// <summary>Removes the entity at <paramref name="path"/> and all below it.</summary>
		public void Remove( PathInformation path )
		{
			lock( _Lock )
			{
				foreach( var entity in _ByPath.Values.Where( e => e.Path.IsBelow( path ) ).ToArray() )
				{
					_ByPath.Remove( entity.Path );
					_ByUuid.Remove( entity.Uuid );
					_Children.Remove( entity.Path );
				}
				if( path.ParentPath != null && _Children.TryGetValue( path.ParentPath, out var siblings ) )
					siblings.RemoveAll( s => s.Path == path );
			}
		}

		/// <summary>Forgets which children of <paramref name="path"/> are known, so that they are fetched again.</summary>
		public void ForgetChildren( PathInformation path )
		{
			lock( _Lock )
			{
				foreach( var parent in _Children.Keys.Where( p => p.IsBelow( path ) ).ToArray() )
					_Children.Remove( parent );
			}
		}

		public void Clear()
		{
			lock( _Lock )
			{
				_ByPath.Clear();
				_ByUuid.Clear();
				_Children.Clear();
			}
		}

		#endregion
	}
}
