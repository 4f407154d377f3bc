// Stand-in for the outside inspection plan library: the base of the inspection plan models, which answer entities by path or uuid and tell about changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public abstract class AbstractInspectionPlanModel : IAbstractInspectionPlanModel, IDisposable
	{
		#region members

		private InspectionPlanEntityComparer _Comparer = InspectionPlanEntityComparer.Default;

		#endregion

		#region constructors

		protected AbstractInspectionPlanModel( IQualityDatabaseFactory factory )
		{
			QualityDatabaseFactory = factory;
		}

		#endregion

		#region events

		public event EventHandler Changed;

		public event EventHandler<AttributeEventArgs> AttributesChanged;

		public event EventHandler<PathEventArgs> ItemsChanged;

		public event EventHandler<PathEventArgs> ItemsFetching;

		public event EventHandler<PathEventArgs> ItemsFetched;

		public event EventHandler ComparerChanged;

		public event EventHandler ConnectionStateChanged;

		public event EventHandler CatalogsChanged;

		#endregion

		#region properties

		public IQualityDatabaseFactory QualityDatabaseFactory { get; }

		/// <summary>Tells about the progress of long fetches.</summary>
		public Notifier Notifier { get; } = new Notifier();

		public abstract IInspectionPlanEntity this[ PathInformation path ] { get; }

		/// <summary>The entity as it was at <paramref name="date"/>; the current one where no history is known.</summary>
		public virtual IInspectionPlanEntity this[ PathInformation path, DateTime date ]
		{
			get
			{
				var entity = this[ path ];
				return entity?[ date ] ?? entity;
			}
		}

		public abstract IInspectionPlanEntity this[ Guid uuid ] { get; }

		public virtual IInspectionPlanEntity this[ Guid uuid, DateTime date ]
		{
			get
			{
				var entity = this[ uuid ];
				return entity?[ date ] ?? entity;
			}
		}

		public virtual DatabaseConnection Connection => null;

		public virtual bool IsConnected => false;

		public abstract Api.DataService.Rest.Configuration Configuration { get; }

		public abstract CatalogCollection Catalogs { get; }

		public virtual RawDataModel RawDataModel => null;

		public virtual ServiceInformation ServiceInformation => null;

		public virtual InterfaceVersionRange InterfaceVersionRange => null;

		/// <summary>Whether the data service asks who the user is.</summary>
		public bool SecurityEnabled => ServiceInformation?.SecurityEnabled ?? false;

		public virtual InspectionPlanEntityComparer Comparer
		{
			get => _Comparer;
			set
			{
				if( Equals( _Comparer, value ) )
					return;
				_Comparer = value;
				RaiseComparerChanged();
			}
		}

		/// <summary>Whether the earlier versions of the entities are fetched too.</summary>
		public virtual bool UseHistory { get; set; }

		#endregion

		#region methods

		public virtual void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
		{ }

		public virtual void Disconnect()
		{ }

		/// <summary>The name that the root part is shown with: the name of the connection.</summary>
		public string GetRootPartDisplayName() => Connection?.ToString() ?? string.Empty;

		public void Dispose() => Disconnect();

		/// <summary>Whether the entity at <paramref name="path"/> still has this version.</summary>
		public virtual bool IsCurrent( PathInformation path, uint version, DateTime timeStamp )
		{
			var entity = this[ path ];
			return entity != null && entity.Version == version && entity.Timestamp == timeStamp;
		}

		public virtual Task<IInspectionPlanEntity[]> GetChildrenAsync( PathInformation parentPath, bool sorted = true )
		{
			return Task.Run( () => GetChildren( parentPath, sorted ) );
		}

		public abstract IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true );

		public abstract InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath );

		/// <summary>All entities below <paramref name="parentPath"/>, parts and characteristics (<see cref="EnumerationMode.All"/>).</summary>
		public IEnumerable<IInspectionPlanEntity> EnumerateDescendants( PathInformation parentPath ) => EnumerateDescendants( parentPath, EnumerationMode.All );

		/// <summary>The entities below <paramref name="parentPath"/>, depth first, each parent before its children.</summary>
		public virtual IEnumerable<IInspectionPlanEntity> EnumerateDescendants( PathInformation parentPath, EnumerationMode mode, bool sorted = true, bool includeParent = false )
		{
			parentPath = parentPath ?? PathInformation.Root;
			if( mode == EnumerationMode.DescendantsAndSelf || includeParent && mode != EnumerationMode.AllExceptSelf )
			{
				var parent = this[ parentPath ];
				if( parent != null && ( mode != EnumerationMode.OnlyParts || parent.Type == InspectionPlanEntity.Part ) )
					yield return parent;
			}

			var pending = new Stack<IInspectionPlanEntity>( GetChildren( parentPath, sorted ).Reverse() );
			while( pending.Count > 0 )
			{
				var entity = pending.Pop();
				if( mode == EnumerationMode.OnlyParts && entity.Type != InspectionPlanEntity.Part )
					continue;
				yield return entity;
				foreach( var child in GetChildren( entity.Path, sorted ).Reverse() )
					pending.Push( child );
			}
		}

		/// <summary>Fetches the entities below <paramref name="paths"/> (all entities, where no path is given) so that later reads need no round trip.</summary>
		public virtual void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths )
		{ }

		public virtual Task RefreshCatalogues()
		{
			return Task.FromResult( 0 );
		}

		/// <summary>Fetches the earlier versions of the entities at <paramref name="paths"/>.</summary>
		public virtual void FetchHistory( IEnumerable<PathInformation> paths )
		{ }

		/// <summary>Sorts <paramref name="entities"/> with the <see cref="Comparer"/>.</summary>
		protected IInspectionPlanEntity[] Sort( IEnumerable<IInspectionPlanEntity> entities )
		{
			return entities.OrderBy( e => e, (IComparer<IInspectionPlanEntity>)Comparer ?? InspectionPlanEntityComparer.Default ).ToArray();
		}

		protected void RaiseChanged() => Changed?.Invoke( this, EventArgs.Empty );

		protected void RaiseAttributesChanged( AttributeEventArgs e ) => AttributesChanged?.Invoke( this, e );

		protected void RaiseItemsChanged( PathEventArgs e ) => ItemsChanged?.Invoke( this, e );

		protected void RaiseItemsFetching( PathEventArgs e ) => ItemsFetching?.Invoke( this, e );

		protected void RaiseItemsFetched( PathEventArgs e ) => ItemsFetched?.Invoke( this, e );

		protected void RaiseComparerChanged() => ComparerChanged?.Invoke( this, EventArgs.Empty );

		protected void RaiseConnectionStateChanged() => ConnectionStateChanged?.Invoke( this, EventArgs.Empty );

		protected void RaiseCatalogsChanged() => CatalogsChanged?.Invoke( this, EventArgs.Empty );

		#endregion
	}
}
