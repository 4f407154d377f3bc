// Stand-in for the outside inspection plan library: read access to an inspection plan model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public interface IAbstractInspectionPlanModel
	{
		event EventHandler CatalogsChanged;

		IInspectionPlanEntity this[ PathInformation path ] { get; }

		IInspectionPlanEntity this[ PathInformation path, DateTime date ] { get; }

		IInspectionPlanEntity this[ Guid uuid ] { get; }

		IInspectionPlanEntity this[ Guid uuid, DateTime date ] { get; }

		bool IsConnected { get; }

		Api.DataService.Rest.Configuration Configuration { get; }

		CatalogCollection Catalogs { get; }

		IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true );

		InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath );

		IEnumerable<IInspectionPlanEntity> EnumerateDescendants( PathInformation parentPath, EnumerationMode mode = EnumerationMode.All, bool sorted = true, bool includeParent = false );

		void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths );
	}

	/// <summary>A model that puts several models together.</summary>
	public interface IMultiInspectionPlanModel : IAbstractInspectionPlanModel
	{
		IEnumerable<IAbstractInspectionPlanModel> ChildModels { get; }
	}
}
