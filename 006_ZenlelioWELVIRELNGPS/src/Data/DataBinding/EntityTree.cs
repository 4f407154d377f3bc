/*
 * Builds a tree keyed by path elements from inspection plan entities, then walks it depth-first to
 * produce a flat list that is filtered and optionally sorted. InsertEntities must run before
 * Flatten. Each inserted entity creates any missing ancestor nodes through the lookup delegate,
 * but those ancestors appear in the output only if they were inserted themselves. Sorting happens
 * among siblings at each level, so a parent always comes before its descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
	//used to construct a tree of entities for sorting by hierarchy.
	internal class EntityTree
	{
		readonly Func< PathInformation, IInspectionPlanEntity > _LookupEntity;
		/// <summary>
		/// Set for nodes whose entity was inserted, as opposed to ancestors created only to hold
		/// the path.
		/// </summary>
		bool _IsResultEntity;
		IInspectionPlanEntity _Entity;
		Dictionary< PathElement, EntityTree > _Children;

		public EntityTree( IInspectionPlanEntity entity, Func< PathInformation, IInspectionPlanEntity > lookupEntity, bool isResultEntity )
		{
			_Entity = entity;
			_LookupEntity = lookupEntity;
			_IsResultEntity = isResultEntity;
		}

		public void InsertEntities( IEnumerable< IInspectionPlanEntity > entities )
		{
			foreach( var entity in entities )
			{
				InsertEntity( entity );
			}
		}

		void InsertEntity( IInspectionPlanEntity entity )
		{
			var path = entity.Path;
			var parent = this;
			for( var i = 0; i < path.Count; i++ )
			{
				EntityTree child = null;
				if( parent._Children == null )
				{
					parent._Children = new Dictionary< PathElement, EntityTree >();
					// An intermediate node takes the entity looked up for the path prefix of
					// length i + 1, for example the first two elements when i is 1, and starts as
					// a non-result node.
					parent._Children[ path[ i ] ] = child = new EntityTree( _LookupEntity( path.StartPath( i + 1 ) ), _LookupEntity, false );
				}
				else
				{
					if( !parent._Children.TryGetValue( path[ i ], out child ) )
					{
						parent._Children[ path[ i ] ] = child = new EntityTree( _LookupEntity( path.StartPath( i + 1 ) ), _LookupEntity, false );
					}
				}
				parent = child;
			}
			// An entity with an empty path skips the loop and ends at the root, which then becomes
			// a result entity itself.
			parent._IsResultEntity = true;
			// Inserting a second entity with the same path replaces the node's entity, so only the
			// last one is returned.
			parent._Entity = entity;
		}

		public IEnumerable< IInspectionPlanEntity > Flatten( IList< Func< IInspectionPlanEntity, bool > > filter, IComparerBase comparer )
		{
			var result = new List< IInspectionPlanEntity >();
			PopulateResultList( result, this, filter, comparer );
			return result;
		}

		static void PopulateResultList( ICollection< IInspectionPlanEntity > result, EntityTree parent, IList< Func< IInspectionPlanEntity, bool > > filter, IComparerBase comparer )
		{
			if( parent._IsResultEntity )
			{
				if( CheckEntity( filter, parent._Entity ) )
				{
					result.Add( parent._Entity );
				}
			}
			if( parent._Children == null )
				return;
			var children = parent._Children.Values as IEnumerable< EntityTree >;
			if( comparer != null )
			{
				comparer.BeginSortOperation( children.Select( e => e._Entity ) );
				children = children.OrderBy( e => e._Entity, comparer ).ToList();
				// OrderBy is lazy, so the result is materialized above; the sort completes
				// before EndSortOperation runs.
				comparer.EndSortOperation();
			}

			foreach( var entityTree in children )
			{
				PopulateResultList( result, entityTree, filter, comparer );
			}
		}

		internal static bool CheckEntity( IList< Func< IInspectionPlanEntity, bool > > filters, IInspectionPlanEntity entity )
		{
			// With no filters every entity passes; otherwise every filter must accept it.
			return filters == null || filters.Count == 0 || filters.All( filter => filter( entity ) );
		}

		static readonly IList< IInspectionPlanEntity > EmptyEntityList = new List< IInspectionPlanEntity >();
	}
}
