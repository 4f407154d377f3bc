// Stand-in for the outside inspection plan library: a model that answers through another model and passes its events on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class DecoratedInspectionPlanModel : AbstractInspectionPlanModel
	{
		#region constructors

		public DecoratedInspectionPlanModel( IAbstractInspectionPlanModel baseModel )
			: base( ( baseModel as AbstractInspectionPlanModel )?.QualityDatabaseFactory )
		{
			BaseModel = baseModel ?? throw new ArgumentNullException( nameof( baseModel ) );
			Base = baseModel as AbstractInspectionPlanModel;
			if( Base != null )
				ForwardEvents( Base );
			else
				baseModel.CatalogsChanged += ( s, e ) => RaiseCatalogsChanged();
		}

		#endregion

		#region properties

		public IAbstractInspectionPlanModel BaseModel { get; }

		/// <summary>The base model, where it is a full model; null for a model that only answers reads.</summary>
		private AbstractInspectionPlanModel Base { get; }

		public override IInspectionPlanEntity this[ PathInformation path ] => BaseModel[ path ];

		public override IInspectionPlanEntity this[ PathInformation path, DateTime date ] => BaseModel[ path, date ];

		public override IInspectionPlanEntity this[ Guid uuid ] => BaseModel[ uuid ];

		public override IInspectionPlanEntity this[ Guid uuid, DateTime date ] => BaseModel[ uuid, date ];

		public override DatabaseConnection Connection => Base?.Connection;

		public override bool IsConnected => BaseModel.IsConnected;

		public override Api.DataService.Rest.Configuration Configuration => BaseModel.Configuration;

		public override CatalogCollection Catalogs => BaseModel.Catalogs;

		public override RawDataModel RawDataModel => Base?.RawDataModel;

		public override ServiceInformation ServiceInformation => Base?.ServiceInformation;

		public override InterfaceVersionRange InterfaceVersionRange => Base?.InterfaceVersionRange;

		public override InspectionPlanEntityComparer Comparer
		{
			get => Base?.Comparer ?? base.Comparer;
			set
			{
				if( Base != null )
					Base.Comparer = value;
				else
					base.Comparer = value;
			}
		}

		public override bool UseHistory
		{
			get => Base?.UseHistory ?? false;
			set
			{
				if( Base != null )
					Base.UseHistory = value;
			}
		}

		#endregion

		#region methods

		/// <summary>Passes the events of <paramref name="model"/> on as events of this model.</summary>
		protected void ForwardEvents( AbstractInspectionPlanModel model )
		{
			model.Changed += ( s, e ) => RaiseChanged();
			model.AttributesChanged += ( s, e ) => RaiseAttributesChanged( e );
			model.ItemsChanged += ( s, e ) => RaiseItemsChanged( e );
			model.ItemsFetching += ( s, e ) => RaiseItemsFetching( e );
			model.ItemsFetched += ( s, e ) => RaiseItemsFetched( e );
			model.ComparerChanged += ( s, e ) => RaiseComparerChanged();
			model.ConnectionStateChanged += ( s, e ) => RaiseConnectionStateChanged();
			model.CatalogsChanged += ( s, e ) => RaiseCatalogsChanged();
		}

		public override void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler ) => Base?.Connect( connection, loginRequestHandler );

		public override void Disconnect() => Base?.Disconnect();

		public override bool IsCurrent( PathInformation path, uint version, DateTime timeStamp ) => Base?.IsCurrent( path, version, timeStamp ) ?? base.IsCurrent( path, version, timeStamp );

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true ) => BaseModel.GetChildren( parentPath, sorted );

		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath ) => BaseModel.HasChildren( parentPath );

		public override void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths ) => BaseModel.FetchAll( e, recursive, paths );

		public override Task RefreshCatalogues() => Base?.RefreshCatalogues() ?? base.RefreshCatalogues();

		public override void FetchHistory( IEnumerable<PathInformation> paths ) => Base?.FetchHistory( paths );

		#endregion
	}
}
