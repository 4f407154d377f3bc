/*
 * A read-only view model over a DatabaseInformation. Each property forwards straight to the model,
 * with no caching or change notification of its own, so a read returns the model's current value.
 */
using Common;
using InformationService;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class DatabaseInformationViewModel : ViewModelBase<DatabaseInformation>
	{
		public DatabaseInformationViewModel([NotNull] DatabaseInformation model)
			: base(model)
		{
		}

		public string Type => Model.Type;

		public string FilePath => Model.FilePath;

		public string DomainServerName => Model.DomainServerName;

		public bool SecurityEnabled => Model.SecurityEnabled;

		public SecurityMode SecurityMode => Model.SecurityMode;

		public AuthenticationMode AuthenticationMode => Model.AuthenticationMode;

		public VersioningType HistoryVersioningType => Model.HistoryVersioningType;
	}
}
