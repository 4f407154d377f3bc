/*
 * Exposes a server information model to the UI through read-through properties, so each read
 * returns the model's current value. Only the database information is wrapped, once, in its own
 * view model.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Connection
{
	public class ServerInformationViewModel : ViewModelBase<InformationService.ServerInformation>
	{
		#region Construction

		public ServerInformationViewModel( InformationService.ServerInformation model )
			: base( model )
		{
			// This is built once, so it keeps wrapping whatever database information object the
			// model held when this view model was created.
			DatabaseInformation = new DatabaseInformationViewModel( model.DatabaseInformation );
		}

		#endregion // Construction

		#region Properties

		public string Version => Model.Version;

		public Uri ServiceBaseUri => Model.ServiceBaseUri;

		public string ServerName => Model.ServerName;

		public bool ServerUseSsl => Model.ServerUseSsl;

		public int ServerPort => Model.ServerPort;

		public string ServerInstanceName => Model.ServerInstanceName;

		public DatabaseInformationViewModel DatabaseInformation { get; }

		#endregion // Properties
	}
}
