using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// Represents a <see cref="DatabaseConnection" /> in an observable way, so the user interface can interact easily and listen to property changes.
	/// </summary>
	public class ServerConnectionViewModel : ViewModelBase<DatabaseConnection>
	{
		#region members

		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private DatabaseConnectionState _State;
		private bool _IsActive;
		private bool _IsDefault;
		private bool _IsRecentlyUsed;
		private DatabaseConnectionType _ConnectionType;
		private string _VersionWsdl;
		private string _Edition;
		private string _Version;
		private string _FriendlyAddress;
		private bool _UsesSsl;
		private string _RootPartName;
		private bool _IsSecurityEnabled;
		private bool _IsValidatingConnection;
		private bool _IsEnabled = true;

		#endregion members

		#region constructors

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="qualityDatabaseFactory">Web Api factory. Can't be <code>null</code>.</param>
		public ServerConnectionViewModel([NotNull] DatabaseConnection model, [NotNull] IQualityDatabaseFactory qualityDatabaseFactory)
			: base(model, new Messenger())
		{
			// A new Messenger is passed to the base, so messages from this view model stay off the
			// shared channel.
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));

			// Start from the last known state so the view shows something before the check in
			// UpdateConnectionProperties finishes.
			_State = Model.LastKnownConnectionState;
			_ConnectionType = Model.ConnectionType;
			_RootPartName = Model.RootPart?.Name;

			UpdateUrlRelatedProperties();
			UpdateConnectionProperties();
		}

		/// <summary>
		/// This is async void and called from the constructor, so it runs fire-and-forget;
		/// exceptions from the awaited calls are not observed by the caller.
		/// </summary>
		private async void UpdateConnectionProperties()
		{
			// Return if url is not set (new connection)
			if (Model.DatabaseUrl.IsNullOrEmpty())
			{
				return;
			}

			IsValidatingConnection = true;

			// After ConfigureAwait(false) the following property sets may run off the UI thread.
			await DatabaseConnectionTimeoutDecorator.CheckValidAsync(Model, _QualityDatabaseFactory, false).ConfigureAwait(false);
			State = Model.LastKnownConnectionState;

			// Get service information
			var serviceInformation = Model.ConnectionType != DatabaseConnectionType.Local
				? await DatabaseConnectionTimeoutDecorator.GetServiceInformationAsync(Model, _QualityDatabaseFactory).ConfigureAwait(false)
				: null;

			Version = serviceInformation?.Version;
			Edition = serviceInformation?.Edition;
			VersionWsdl = serviceInformation?.WsdlVersion.ToString();
			IsSecurityEnabled = serviceInformation?.SecurityEnabled ?? false;

			IsValidatingConnection = false;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// The command comiled to show the database connection in the file explorer.
		/// </summary>
		[UsedImplicitly]
		public ICommand ShowInExplorerCommand => new RelayCommand(ExecuteShowInExplorer, () => ConnectionType == DatabaseConnectionType.Local);

		/// <summary>
		/// Gets a flag indicating whether the viewmodel is retrieving information about the backend server.
		/// </summary>
		public bool IsValidatingConnection
		{
			get => _IsValidatingConnection;
			private set => Set(ref _IsValidatingConnection, value);
		}

		/// <summary>
		/// Indicates whether this connection is the default one.
		/// </summary>
		public bool IsDefault
		{
			get => _IsDefault;
			set => Set(ref _IsDefault, value);
		}

		/// <summary>
		/// Gets or sets wether this connection was recently used
		/// </summary>
		public bool IsRecentlyUsed
		{
			get => _IsRecentlyUsed;
			set => Set(ref _IsRecentlyUsed, value);
		}

		/// <summary>
		/// Gets a flag indicating whether the connection was autodiscovered.
		/// </summary>
		public bool IsAutoDiscovered => Model.IsAutoDiscovered;

		/// <summary>
		/// Gets or sets the remoteness of the connection.
		/// </summary>
		public DatabaseConnectionType ConnectionType
		{
			get => _ConnectionType;
			set
			{
				// IsCloud and IsRemote derive from the type, so they are raised only when the type
				// really changed.
				if (!Set(ref _ConnectionType, value))
				{
					return;
				}

				RaisePropertyChanged(nameof(IsCloud));
				RaisePropertyChanged(nameof(IsRemote));
			}
		}

		/// <summary>
		/// Indicates whether this connection is the active one.
		/// </summary>
		public bool IsActive
		{
			get => _IsActive;
			set => Set(ref _IsActive, value);
		}

		/// <summary>
		/// The name of this connection.
		/// </summary>
		public string Name
		{
			get => Model.Name;
			set => Set(() => Model.Name, value);
		}

		/// <summary>
		/// The URL of the associated backend instance, this may be the URL for the Datananagement web service.
		/// </summary>
		public string Url
		{
			get => Model.DatabaseUrl;
			set
			{
				// Friendly address and SSL flag follow the URL, so they are recomputed only on an
				// actual change.
				if (Set(() => Model.DatabaseUrl, value))
				{
					UpdateUrlRelatedProperties();
				}
			}
		}

		/// <summary>
		/// The URL formatted in a nice looking way for the view.
		/// </summary>
		public string FriendlyAddress
		{
			get => _FriendlyAddress;
			private set => Set(ref _FriendlyAddress, value);
		}

		/// <summary>
		/// A flag indicating if the URL uses the secure HTTPS protocol.
		/// </summary>
		public bool UsesSsl
		{
			get => _UsesSsl;
			private set => Set(ref _UsesSsl, value);
		}

		/// <summary>
		/// Gets the name of the root part.
		/// </summary>
		public string RootPartName
		{
			get => _RootPartName;
			private set => Set(ref _RootPartName, value);
		}

		/// <summary>
		/// Gets or sets the user authentication mode the client should use when connectiong to the quality database.
		/// </summary>
		public ClientAuthenticationMode ClientAuthenticationMode
		{
			get => Model.ClientAuthenticationMode;
			set => Set(() => Model.ClientAuthenticationMode, value);
		}

		/// <summary>
		/// The DataManagement.WSDL version of the backend.
		/// </summary>
		public string VersionWsdl
		{
			get => _VersionWsdl;
			private set => Set(ref _VersionWsdl, value);
		}

		/// <summary>
		/// Gets the edition of the backend.
		/// </summary>
		public string Edition
		{
			get => _Edition;
			private set => Set(ref _Edition, value);
		}

		/// <summary>
		/// Gets the version of the backend.
		/// </summary>
		public string Version
		{
			get => _Version;
			private set => Set(ref _Version, value);
		}

		/// <summary>
		/// Indicates whether the connection is working
		/// </summary>
		public DatabaseConnectionState State
		{
			get => _State;
			protected set => Set(ref _State, value);
		}

		/// <summary>
		/// Indicates whether this connection is a Favorite.
		/// </summary>
		public bool IsFavorite => DatabaseConnections.CreateDefault().Favorites.Contains(Model);

		/// <summary>
		/// Indicates whether the connection was pre-defined.
		/// </summary>
		public bool IsPredefined => Model.IsPredefined;

		/// <summary>
		/// A flag indicating this connection points to a cloud based qualitiy database.
		/// </summary>
		public bool IsCloud => _ConnectionType == DatabaseConnectionType.Cloud;

		/// <summary>
		/// A flag indicating this connection points to a remote quality database.
		/// </summary>
		public bool IsRemote => _ConnectionType == DatabaseConnectionType.Remote || _ConnectionType == DatabaseConnectionType.HelmholtzWebApi || _ConnectionType == DatabaseConnectionType.Cloud;

		/// <summary>
		/// The root part.
		/// </summary>
		public PathInformation RootPart
		{
			get => Model.RootPart;
			set
			{
				if (Set(() => Model.RootPart, value))
				{
					RootPartName = Model.RootPart?.Name;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the backend has security enabled, and the user to use authentication.
		/// </summary>
		public bool IsSecurityEnabled
		{
			get => _IsSecurityEnabled;
			private set => Set(ref _IsSecurityEnabled, value);
		}

		/// <summary>
		/// Gets or sets indicating whether this connection can be selected.
		/// </summary>
		public bool IsEnabled
		{
			get => _IsEnabled;
			set => Set(ref _IsEnabled, value);
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Updates the internal <see cref="IsFavorite" /> flag.
		/// </summary>
		public void UpdateFavoriteState()
		{
			RaisePropertyChanged(nameof(IsFavorite));
		}

		private void ExecuteShowInExplorer()
		{
			try
			{
				// Quotes are stripped from the file path before wrapping it in quotes, so the path
				// cannot end the argument early. Failures to start Explorer are swallowed.
				Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), "/select," + $"\"{ToFilePath(Url)?.Replace("\"", string.Empty)}\"");
			}
			catch (Exception)
			{
				//ignored
			}
		}

		/// <summary>
		/// A helper method to transform the URL to a local file path.
		/// </summary>
		/// <param name="url">The URL from the model.</param>
		/// <returns>Returns the local file description.</returns>
		protected static string ToFilePath(string url)
		{
			if (url == null)
			{
				return null;
			}

			var workString = url;

			workString = new Regex("file:/*").Replace(workString, "");

			workString = HttpUtility.UrlDecode(workString);

			workString = new Regex("/+").Replace(workString, @"\");
			return workString;
		}

		/// <summary>
		/// An empty URL leaves FriendlyAddress and UsesSsl at their previous values.
		/// </summary>
		private void UpdateUrlRelatedProperties()
		{
			if (Model.DatabaseUrl.IsNullOrEmpty())
			{
				return;
			}

			FriendlyAddress = ConnectionType == DatabaseConnectionType.Local
				? ToFilePath(Url)
				: new Regex("/DataServiceSoap", RegexOptions.IgnoreCase).Replace(Url, "");

			// The prefix test is case-sensitive, so "HTTPS:" counts as not secure.
			UsesSsl = Url.StartsWith("https:");
		}

		/// <summary>
		/// Creates a new instance of <see cref="DatabaseConnection" /> from the given ViewModel.
		/// </summary>
		/// <returns>Returns the new instance.</returns>
		public DatabaseConnection CreateConnection()
		{
			return new DatabaseConnection
			{
				Name = Name,
				DatabaseUrl = Url,
				RootPart = RootPart,
				ClientAuthenticationMode = ClientAuthenticationMode
			};
		}

		#endregion methods
	}
}
