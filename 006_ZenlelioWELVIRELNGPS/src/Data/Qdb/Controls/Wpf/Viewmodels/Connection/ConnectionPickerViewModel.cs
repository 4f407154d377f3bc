using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// View model used to present database connections and to help the user select a specific one.
	/// </summary>
	public class ConnectionPickerViewModel : ViewModelBase<DatabaseConnections>
	{
		#region members

		private DatabaseConnection _SelectedConnection;

		#endregion members

		#region constructors

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public ConnectionPickerViewModel(
			[NotNull] DatabaseConnections connections,
			[NotNull] IDatabaseFileHandling databaseFileHandling,
			[NotNull] IQualityDatabaseFactory qualityDatabaseFactory,
			[CanBeNull] Func<DatabaseConnection, bool> filter = null,
			[CanBeNull] ICollection<DatabaseConnectionType> allowedConnectionTypes = null)
			: base(connections)
		{
			// The creator shares this view model's task manager, so its progress shows in the same
			// overlay the view binds to.
			DynamicDatabaseCreator databaseCreator = new DynamicDatabaseCreator(TaskManager, databaseFileHandling, qualityDatabaseFactory);

			ConnectionOverview = new ConnectionOverviewViewModel(
				Model, 
				CreateConnectionOverviewSettings(filter, allowedConnectionTypes), 
				databaseFileHandling,
				qualityDatabaseFactory,
				new PiWeb.UI.Controls.NotificationArea.NotificationCollection(),
				OnConnectAsync,
				databaseCreator);
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the task manager.
		/// </summary>
		public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel();

		/// <summary>
		/// Gets the messenger that is used to inform other components which connection has been selected.
		/// </summary>
		public IMessenger Messenger => MessengerInstance;

		/// <summary>
		/// Gets the overview of all connection that where applicably from the available ones.
		/// </summary>
		public ConnectionOverviewViewModel ConnectionOverview { get; }

		/// <summary>
		/// Gets the currently selected connection.
		/// </summary>
		public DatabaseConnection SelectedConnection
		{
			get => _SelectedConnection;
			private set => Set(ref _SelectedConnection, value);
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Connecting here only records the choice and asks the view to close; the caller reads
		/// SelectedConnection afterwards. The returned task is already complete.
		/// </summary>
		private System.Threading.Tasks.Task OnConnectAsync(DatabaseConnection connection)
		{
			SelectedConnection = connection;

			Messenger.Send(new CloseViewMessage(true));
			return System.Threading.Tasks.Task.FromResult(true);
		}

		private ConnectionOverviewSettings CreateConnectionOverviewSettings(Func<DatabaseConnection, bool> filter = null, ICollection<DatabaseConnectionType> allowedConnectionTypes = null)
		{
			// With no type restriction every file action is offered; a restriction offers them
			// only when it includes Local connections.
			var showOpenFile = allowedConnectionTypes?.Contains(DatabaseConnectionType.Local) ?? true;

			var typeFilter = allowedConnectionTypes != null
				? new TypeConnectionFilter(allowedConnectionTypes)
				: null;

			var delegateFilter = filter != null
				? new DelegateConnectionFilter(filter)
				: null;

			// When both filters exist a connection must pass both; with one, that one is used;
			// with none, ConnectionFilter stays null.
			return new ConnectionOverviewSettings
			{
				ShowOpenFile = showOpenFile,
				ShowCreateDatabaseFile = showOpenFile,
				ShowCreateDatabaseFileFromQdbFile = showOpenFile,
				EnableOpenFile = showOpenFile,
				EnableCreateDatabaseFile = showOpenFile,
				EnableCreateDatabaseFileFromQdbFile = showOpenFile,
				ConnectionFilter = typeFilter != null && delegateFilter != null
					? new CompositeConnectionFilter(delegateFilter, typeFilter)
					: (IConnectionFilter)typeFilter ?? delegateFilter,
				ConnectionFilterMode = ConnectionFilterMode.Hide,
				EnableFavoriteReordering = filter == null
			};
		}

		#endregion methods
	}
}
