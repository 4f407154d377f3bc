/*
 * Backs a connection picker that shows three lists of database connections (recently used,
 * favorites and auto-discovered), mirrored from one shared DatabaseConnections store. Refresh
 * rebuilds the lists from the store once in the constructor and then on a 500 ms dispatcher timer,
 * so a command only has to change the store and save it, and the next tick updates the lists. File
 * dialogs, editors and message boxes are requested through messenger messages whose callbacks do
 * the real work. Any connection that is opened or created goes through HandleNewConnection to the
 * optional connect delegate. Dispose stops the timer.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views.Connection;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Microsoft.Win32;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Threading;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	public class ConnectionOverviewViewModel : ViewModelBase, IDisposable, ISearch
	{
		/// <summary>
		/// Used as both the first delay and the period, so the lists catch up with store changes
		/// within about half a second.
		/// </summary>
		private static readonly TimeSpan RefreshTimerInterval = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// Only Refresh writes these three collections; the rest of the class reads them or changes
		/// the store instead.
		/// </summary>
		public ObservableCollection<ServerConnectionViewModel> RecentlyUsedConnections { get; } = new ObservableCollection<ServerConnectionViewModel>();
		public ObservableCollection<ServerConnectionViewModel> FavoriteConnections { get; } = new ObservableCollection<ServerConnectionViewModel>();
		public ObservableCollection<ServerConnectionViewModel> AutodiscoveredConnections { get; } = new ObservableCollection<ServerConnectionViewModel>();

		private readonly DatabaseConnections _DatabaseConnections;
		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		/// <summary>
		/// May be null, in which case opened or created connections are built but nothing further
		/// happens with them.
		/// </summary>
		private readonly Func<DatabaseConnection,Task> _ConnectAsync;
		private readonly NotificationCollection _Notifications;
		/// <summary>
		/// May be null; it decides which file types the open dialog offers and whether a .qdb file
		/// can be opened at all.
		/// </summary>
		private readonly DynamicDatabaseCreator _DynamicDatabaseCreator;
		/// <summary>
		/// Defaults to a filter that lets every connection pass, so without settings every item is
		/// enabled and visible.
		/// </summary>
		private readonly IConnectionFilter _ConnectionFilter;
		private readonly ConnectionFilterMode _ConnectionFilterMode;

		private readonly IDisposable _RefreshAutoDiscoverConnectionsTimer;

		private ConnectionViewType _CurrentView = ConnectionViewType.Favorites;
		private string _Filter;

		/// <summary>
		/// settings and notifications are required, and so are the connection store, file handling
		/// and factory; connectAsync and dynamicDatabaseCreator may be left null.
		/// </summary>
		public ConnectionOverviewViewModel(DatabaseConnections databaseConnections, ConnectionOverviewSettings settings, IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, NotificationCollection notifications, Func<DatabaseConnection, Task> connectAsync = null, DynamicDatabaseCreator dynamicDatabaseCreator = null)
		{
			_DatabaseConnections = databaseConnections ?? throw new ArgumentNullException(nameof(databaseConnections));
			// Checked before SettingsViewModel is built, because that constructor reads settings.
			if(settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			SettingsViewModel = new ConnectionOverviewSettingsViewModel(settings, connectAsync, dynamicDatabaseCreator);
			_ConnectionFilter = settings.ConnectionFilter ?? new DelegateConnectionFilter(_ => true );
			_ConnectionFilterMode = settings.ConnectionFilterMode;
			_Notifications = notifications ?? throw new ArgumentNullException(nameof(notifications));
			_DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			_ConnectAsync = connectAsync;
			_DynamicDatabaseCreator = dynamicDatabaseCreator;

			// Without reordering, DropHandler stays null and favorites can't be dragged.
			if(SettingsViewModel.EnableFavoriteReordering)
			{
				DropHandler = new DropHandlerImpl(_DatabaseConnections);
			}

			// Installs FilterItem on the default view of each collection, which is the view that
			// the Filter setter refreshes.
			InitializeViewSource(RecentlyUsedConnections);
			InitializeViewSource(FavoriteConnections);
			InitializeViewSource(AutodiscoveredConnections);

			// Picks the first tab: recently used if it has any entry, else favorites if it has
			// any, else predefined. For example, 0 recent and 3 favorites keeps Favorites.
			if(_DatabaseConnections.RecentlyUsed.Count > 0)
			{
				_CurrentView = ConnectionViewType.RecentlyUsed;
			}
			else if(_DatabaseConnections.Favorites.Count == 0)
			{
				_CurrentView = ConnectionViewType.Predefined;
			}

			// Fills the lists at once rather than leaving them empty until the first timer tick.
			Refresh();
			// ObserveOnDispatcher runs each Refresh on the UI thread, as the bound
			// ObservableCollections must be changed there.
			_RefreshAutoDiscoverConnectionsTimer = Observable.Timer(RefreshTimerInterval, RefreshTimerInterval).ObserveOnDispatcher().Subscribe( _ => Refresh());
		}

		#region Models

		public ConnectionOverviewSettingsViewModel SettingsViewModel { get; }

		public ConnectionViewType CurrentView
		{
			get => _CurrentView;
			set => Set(ref _CurrentView, value);
		}

		#endregion

		/// <summary>
		/// Each getter builds a new command, and CanExecute reads the settings when it is queried.
		/// </summary>
		public ICommand OpenFileCommand => new RelayCommand(ExecuteOpenFile, () => SettingsViewModel.EnableOpenFile);
		public ICommand CreateDatabaseFileCommand => new RelayCommand(ExecuteCreateDatabaseFile, () => SettingsViewModel.EnableCreateDatabaseFile);
		public ICommand CreateDatabaseFileFromQdbFileCommand => new RelayCommand(ExecuteCreateDatabaseFileFromQdbFile, () => SettingsViewModel.EnableCreateDatabaseFileFromQdbFile);
		public ICommand ShowConnectionCommand => new RelayCommand<ServerConnectionViewModel>(ExecuteShowDatabaseConnection, connection => connection != null);
		public ICommand ConnectCommand => new RelayCommand<ServerConnectionViewModel>(ExecuteConnect, connection => connection != null);
		public ICommand RemoveFromRecentlyUsedConnectionsCommand => new AsyncCommand<ServerConnectionViewModel>(ExecuteRemoveFromRecentlyUsedConnections, c => c != null && c.IsRecentlyUsed, true);
		public ICommand ClearRecentlyUsedConnectionsCommand => new AsyncCommand(ExecuteClearRecentlyUsedConnections, true);
		public ICommand NewFavoriteConnectionCommand => new RelayCommand(ExecuteNewFavoriteConnection, () => SettingsViewModel.EnableCreateFavoriteConnection);
		public ICommand EditFavoriteConnectionCommand => new RelayCommand<ServerConnectionViewModel>(ExecuteEditFavoriteConnection, connection => connection != null);
		public ICommand DuplicateFavoriteConnectionCommand => new AsyncCommand<ServerConnectionViewModel>(ExecuteDuplicateFavoriteConnection, connection => connection != null);
		public ICommand RemoveFromFavoriteConnectionsCommand => new AsyncCommand<ServerConnectionViewModel>(ExecuteRemoveFromFavoriteConnections, c => c != null, true);
		public ICommand ImportFavoriteConnectionsCommand => new RelayCommand(ExecuteImportFavoriteConnections, () => SettingsViewModel.EnableImportFavoriteConnections);
		/// <summary>
		/// Counts the visible FavoriteConnections, so export is disabled while no favorite is
		/// listed even if the store holds hidden ones.
		/// </summary>
		public ICommand ExportFavoriteConnectionsCommand => new RelayCommand(ExecuteExportFavoriteConnections, () => SettingsViewModel.EnableExportFavoriteConnections && FavoriteConnections.Any());
		public IMessenger Messenger => MessengerInstance;

		public string Filter
		{
			get { return _Filter; }
			set
			{
				// Set returns false for an unchanged value, which skips refreshing the three
				// views.
				if(! Set(ref _Filter, value))
				{
					return;
				}

				// Refreshing a view makes it run FilterItem again on each of its items.
				CollectionViewSource.GetDefaultView(RecentlyUsedConnections).Refresh();
				CollectionViewSource.GetDefaultView(FavoriteConnections).Refresh();
				CollectionViewSource.GetDefaultView(AutodiscoveredConnections).Refresh();
			}
		}

		public IDropTarget DropHandler { get; }

		/// <summary>
		/// A null connection is ignored; otherwise the connect delegate, if any, is awaited.
		/// </summary>
		private async Task HandleNewConnection(DatabaseConnection connection)
		{
			if(connection == null)
			{
				return;
			}
			if(_ConnectAsync != null)
			{
				await _ConnectAsync(connection);
			}
		}

		/// <summary>
		/// A disabled item, one the connection filter rejects, shows the settings' tooltip text as
		/// an error instead of connecting. The connect task isn't awaited here.
		/// </summary>
		private void ExecuteConnect(ServerConnectionViewModel connectionViewModel)
		{
			if(connectionViewModel.IsEnabled)
			{
				_ConnectAsync?.Invoke(connectionViewModel.Model);
				return;
			}

			_Notifications.Error(SettingsViewModel.ConnectionDisabledTooltip);
		}

		private void InitializeViewSource(IEnumerable enumeration)
		{
			// Clearing the current position leaves no item preselected in any list.
			var groupCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(enumeration);
			groupCollectionView.Filter = FilterItem;
			groupCollectionView.MoveCurrentToPosition(-1);
		}

		/// <summary>
		/// An empty filter keeps everything. Otherwise only items whose Name contains the text,
		/// ignoring case, are kept: "prod" keeps "Production".
		/// </summary>
		private bool FilterItem(object item)
		{
			if(string.IsNullOrEmpty(Filter))
			{
				return true;
			}

			var connectionViewModel = item as ServerConnectionViewModel;
			return connectionViewModel != null && connectionViewModel.Name.ContainsIgnoreCase(Filter);
		}

		/// <summary>
		/// The editor is shown through RequestView, and only a true result adds the new connection
		/// to favorites and switches to that tab.
		/// </summary>
		private void ExecuteNewFavoriteConnection()
		{
			var connection = new DatabaseConnection();
			var viewModel = new ConnectionEditorViewModel(connection, _DatabaseFileHandling, _QualityDatabaseFactory);
			if(Messenger.RequestView(viewModel) != true)
			{
				return;
			}

			_DatabaseConnections.Favorites.Add(connection);
			CurrentView = ConnectionViewType.Favorites;
			_DatabaseConnections.SaveFavoritesAsync();
		}

		/// <summary>
		/// With a dynamic database creator, .qdb files are offered too, since OpenFileAsync can
		/// then turn them into connections.
		/// </summary>
		private void ExecuteOpenFile()
		{
			var filter = new List<FileExtensionFilter>();
			if(_DynamicDatabaseCreator == null)
			{
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.AnyFile));
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfm));
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfs));
			}
			else
			{
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.AnyQdb));
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfm));
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfs));
				filter.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Qdb));
			}

#pragma warning disable 4014
			// Only a confirmed dialog continues, and only the first selected file is opened.
			var message = new OpenFileDialogMessage(this, async (result, files) => { if(result == true) await OpenFileAsync(files[0]); })
#pragma warning restore 4014
			{
				Filters = filter.ToArray()
			};
			Messenger.Send(message);
		}

		private async Task OpenFileAsync(string fileName)
		{
			try
			{
				// The extension test ignores case, so "LINE.QDB" takes this branch as well.
				if(string.Equals(Path.GetExtension(fileName), ".qdb", StringComparison.OrdinalIgnoreCase))
				{
					if(_DynamicDatabaseCreator != null)
					{
						DatabaseConnection connection = await _DynamicDatabaseCreator.CreateTemporaryDfmFile(fileName);
						await HandleNewConnection(connection);
					}
					return;
				}

				var databaseConnection = new DatabaseConnection
				{
					DatabaseUrl = new Uri(fileName).AbsoluteUri,
					Name = Path.GetFileNameWithoutExtension(fileName)
				};
				await HandleNewConnection(databaseConnection);
			}
			catch(Exception e)
			{
				_Notifications.Error(e.GetBaseException().Message);
			}
		}

		private void ExecuteCreateDatabaseFile()
		{
			// The saved file's extension picks the database type; any extension other than .dfm or
			// .dfs gets an error notification instead.
			var saveMessage = new SaveFileDialogMessage(this, async (result, file) =>
			{
				if(result != true)
				{
					return;
				}

				string extension = Path.GetExtension(file);
				if(string.Equals(extension, ".dfm", StringComparison.OrdinalIgnoreCase))
				{
					await CreateDfmFileAsync(file);
				}
				else if(string.Equals(extension, ".dfs", StringComparison.OrdinalIgnoreCase))
				{
					await CreateSqLiteFileAsync(file);
				}
				else
				{
					_Notifications.Error(ResourceHelper.Format<ConnectionOverviewViewModel>("CreateDataBaseFileError", Path.GetFileName(file), extension));
				}
			})
			{
				Filters = new []
				{
					FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfm),
					FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfs)
				}
			};
			MessengerInstance.Send(saveMessage);
		}

		private Task CreateDfmFileAsync(string fileName)
		{
			return CreateFileAsync(fileName, DatabaseFileType.Dfm);
		}

		private Task CreateSqLiteFileAsync(string fileName)
		{
			return CreateFileAsync(fileName, DatabaseFileType.Dfs);
		}

		/// <summary>
		/// Replaces whatever is at the path: the file is deleted, then the database of the given
		/// type is deleted and created anew through file handling, and only then is the connection
		/// handed on. Any exception along the way becomes a notification and no connection is
		/// passed on.
		/// </summary>
		private async Task CreateFileAsync(string fileName, DatabaseFileType databaseFileType)
		{
			try
			{
				if(File.Exists(fileName))
				{
					File.Delete(fileName);
				}

				DatabaseConnection connection = new DatabaseConnection
				{
					Name = Path.GetFileNameWithoutExtension(fileName),
					DatabaseUrl = new Uri(fileName).AbsoluteUri
				};

				_DatabaseFileHandling.DeleteDatabase(fileName, databaseFileType);
				_DatabaseFileHandling.CreateDatabase(fileName, databaseFileType);
				await HandleNewConnection(connection);
			}
			catch(Exception e)
			{
				_Notifications.Error(e.GetBaseException().Message);
			}
		}

		/// <summary>
		/// Two chained dialogs: first a .qdb file is picked, then a save dialog proposes its name
		/// with .dfs, so "line.qdb" suggests "line.dfs".
		/// </summary>
		private void ExecuteCreateDatabaseFileFromQdbFile()
		{
#pragma warning disable 4014
			var openQdbFileMessage = new OpenFileDialogMessage(this, (openResult, qdbFiles) => {
					if(openResult == false) return;

					var saveDatabaseFileMessage = new SaveFileDialogMessage(this, async (saveResult, databaseFile) => {
						// A saved name with an extension other than .dfm or .dfs ends here with no
						// notification.
						if(saveResult != true) return;

						string extension = Path.GetExtension(databaseFile);
						if(string.Equals(extension, ".dfm", StringComparison.OrdinalIgnoreCase))
						{
							await CreateDfmFileFromQdbFileAsync(qdbFiles[0], databaseFile);
						}
						else if(string.Equals(extension, ".dfs", StringComparison.OrdinalIgnoreCase))
						{
							await CreateDfsFileFromQdbFileAsync(qdbFiles[0], databaseFile);
						}
					})
					{
						FileName = Path.GetFileNameWithoutExtension(qdbFiles[0]) + ".dfs",
						Filters = new []
						{
							FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfm),
							FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Dfs)
						}
					};
					MessengerInstance.Send(saveDatabaseFileMessage);
				})
#pragma warning restore 4014
			{
				Filters = new []
				{
					FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Qdb)
				}
			};
			MessengerInstance.Send(openQdbFileMessage);
		}

		/// <summary>
		/// The creator builds the DFM file from the .qdb file and returns the connection for it,
		/// which is then handed on like any new connection.
		/// </summary>
		private async Task CreateDfmFileFromQdbFileAsync(string qdbFile, string dfmFile)
		{
			try
			{
				DatabaseConnection connection = await _DynamicDatabaseCreator.CreateDfmFile(dfmFile, qdbFile);
				await HandleNewConnection(connection);
			}
			catch(Exception e)
			{
				_Notifications.Error(e.GetBaseException().Message);
			}
		}

		private async Task CreateDfsFileFromQdbFileAsync(string qdbFile, string dfsFile)
		{
			try
			{
				DatabaseConnection connection = await _DynamicDatabaseCreator.CreateDfsFile(dfsFile, qdbFile);
				await HandleNewConnection(connection);
			}
			catch(Exception e)
			{
				_Notifications.Error(e.GetBaseException().Message);
			}
		}

		/// <summary>
		/// Adds a copy of the connection to favorites under a name that differs from the names in
		/// the favorites list, saves the favorites, and then shows the Favorites tab.
		/// </summary>
		private async Task ExecuteDuplicateFavoriteConnection(ServerConnectionViewModel connection)
		{
			var copy = new DatabaseConnection(connection.Model);
			// Only names in the visible FavoriteConnections are checked, not hidden entries in the
			// store.
			string uniqueName = copy.Name.FindUniqueName(FavoriteConnections.Select(c => c.Name));
			copy.Name = uniqueName;
			_DatabaseConnections.Favorites.Add(copy);

			await _DatabaseConnections.SaveFavoritesAsync();

			CurrentView = ConnectionViewType.Favorites;

			connection.UpdateFavoriteState();
		}

		/// <summary>
		/// The editor works on a copy, so a cancelled edit leaves the original untouched. On OK the
		/// edited model replaces the old one in favorites, which are saved, and then in recently
		/// used, which isn't saved here.
		/// </summary>
		private void ExecuteEditFavoriteConnection(ServerConnectionViewModel connection)
		{
			if(connection == null)
			{
				return;
			}

			var viewmodel = new ConnectionEditorViewModel(new DatabaseConnection(connection.Model), _DatabaseFileHandling, _QualityDatabaseFactory);
			var message = new RequestViewMessage(viewmodel, async result =>
			{
				if(result != true)
				{
					return;
				}

				_DatabaseConnections.Favorites.Replace(connection.Model, viewmodel.Model);
				await _DatabaseConnections.SaveFavoritesAsync();

				_DatabaseConnections.RecentlyUsed.Replace(connection.Model, viewmodel.Model);
			}, true);
			Messenger.Send(message);
		}

		/// <summary>
		/// Opens the editor in read-only mode on a copy, so nothing shown there can change the
		/// stored connection.
		/// </summary>
		private void ExecuteShowDatabaseConnection(ServerConnectionViewModel connection)
		{
			if(connection == null)
			{
				return;
			}

			var message = new RequestViewMessage(new ConnectionEditorViewModel(new DatabaseConnection(connection.Model), _DatabaseFileHandling, _QualityDatabaseFactory) { IsReadonlyMode = true }, resp: null, wait: true);
			Messenger.Send(message);
		}

		/// <summary>
		/// Rebuilds the three lists from the store while holding a lock on the store object. Each
		/// sync matches view models to connections with Equals and uses the factory for connections
		/// that need a new view model. The factories set flags only on view models they create, so
		/// the loops below set IsRecentlyUsed and IsDefault on every item afterwards.
		/// </summary>
		private void Refresh()
		{
			lock(_DatabaseConnections)
			{
				// Reverse shows the store's last recent entry first: a store of [A, B, C] is
				// listed as C, B, A.
				RecentlyUsedConnections.SyncWithExact(_DatabaseConnections.RecentlyUsed.Where(IsConnectionVisible).Reverse().ToList(), (vm, c) => Equals(vm.Model, c), connection => new ServerConnectionViewModel(connection, _QualityDatabaseFactory) { IsRecentlyUsed = true, IsEnabled = _ConnectionFilter.LetsPass(connection) });
				FavoriteConnections.SyncWithExact(_DatabaseConnections.Favorites.Where(IsConnectionVisible).ToList(), (vm, c) => Equals(vm.Model, c), connection => new ServerConnectionViewModel(connection, _QualityDatabaseFactory) { IsDefault = connection == _DatabaseConnections.DefaultConnection, IsEnabled = _ConnectionFilter.LetsPass(connection) });
				AutodiscoveredConnections.SyncWithExact(_DatabaseConnections.AutoDiscover.Where(IsConnectionVisible).ToList(), (vm, c) => Equals(vm.Model, c), connection => new ServerConnectionViewModel(connection, _QualityDatabaseFactory) { IsEnabled = _ConnectionFilter.LetsPass(connection) });

				foreach(ServerConnectionViewModel recentlyUsedConnection in RecentlyUsedConnections)
				{
					recentlyUsedConnection.IsRecentlyUsed = true;
				}
				foreach(ServerConnectionViewModel favoritConnection in FavoriteConnections)
				{
					favoritConnection.IsDefault = favoritConnection.Model == _DatabaseConnections.DefaultConnection;
				}
			}
		}

		/// <summary>
		/// In Hide mode, only connections the filter lets pass are listed. In any other mode, every
		/// connection is listed. Independently of this, IsEnabled records the filter result for
		/// each item.
		/// </summary>
		private bool IsConnectionVisible(DatabaseConnection connection)
		{
			// In Hide mode, only connections the filter lets pass are listed. In any other mode,
			// every connection is listed. Independently of this, IsEnabled records the filter
			// result for each item.
			return (_ConnectionFilterMode != ConnectionFilterMode.Hide) || _ConnectionFilter.LetsPass(connection);
		}

		/// <summary>
		/// Only the store changes here; the list empties on the next refresh tick.
		/// </summary>
		private async Task ExecuteClearRecentlyUsedConnections()
		{
			_DatabaseConnections.RecentlyUsed.Clear();
			await _DatabaseConnections.SaveRecentlyUsedAsync();
		}

		private async Task ExecuteRemoveFromRecentlyUsedConnections(ServerConnectionViewModel connection)
		{
			_DatabaseConnections.RecentlyUsed.Remove(connection.Model);
			await _DatabaseConnections.SaveRecentlyUsedAsync();
		}

		/// <summary>
		/// Predefined connections are left in place without any message.
		/// </summary>
		private async Task ExecuteRemoveFromFavoriteConnections(ServerConnectionViewModel connection)
		{
			if(connection.IsPredefined)
			{
				return;
			}

			_DatabaseConnections.Favorites.Remove(connection.Model);
			await _DatabaseConnections.SaveFavoritesAsync();

			connection.UpdateFavoriteState();
		}

		/// <summary>
		/// Lets the user pick one XML file and imports the first file chosen; a cancelled or empty
		/// selection does nothing.
		/// </summary>
		private void ExecuteImportFavoriteConnections()
		{
			var message = new OpenFileDialogMessage(async (result, files) =>
			{
				if(result != true || files == null || files.Length == 0)
				{
					return;
				}

				string file = files.FirstOrDefault();
				await ImportFavoriteConnections(file);
			})
			{
				DefaultFileName = "Connections.xml",
				Filters = new [] { FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Xml) },
				MultiSelect = false
			};
			MessengerInstance.Send(message);
		}

		/// <summary>
		/// If there are favorites already, a Yes/No box decides: Yes replaces them all, No merges,
		/// adding only connections that aren't contained yet. With favorites [A, B] and a file
		/// holding [B, C], No gives [A, B, C] and Yes gives [B, C]. The file is loaded before any
		/// favorite is cleared.
		/// </summary>
		private async Task ImportFavoriteConnections(string file)
		{
			var replaceAll = true;
			if(_DatabaseConnections.Favorites.Any())
			{
				replaceAll = Messenger.ShowDialog(ResourceHelper.Get(typeof(QdbResources), "DeleteConnectionsCaption"),
					ResourceHelper.Get(typeof(QdbResources), "DeleteConnectionsText"), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes;
			}

			var connections = DatabaseConnectionList.Load(file);
			CurrentView = ConnectionViewType.Favorites;
			if(replaceAll)
			{
				_DatabaseConnections.Favorites.Clear();
			}

			foreach(DatabaseConnection connection in connections)
			{
				if(!_DatabaseConnections.Favorites.Contains(connection))
				{
					_DatabaseConnections.Favorites.Add(connection);
				}
			}
			await _DatabaseConnections.SaveFavoritesAsync();
		}

		/// <summary>
		/// Writes the whole Favorites store, hidden entries included, to the chosen file. A failure
		/// becomes a notification naming the file.
		/// </summary>
		private void ExecuteExportFavoriteConnections()
		{
			var message = new SaveFileDialogMessage((result, file) =>
			{
				if(result != true)
				{
					return;
				}

				try
				{
					_DatabaseConnections.Favorites.Save(file);
				}
				catch(Exception e)
				{
					_Notifications.Error(ResourceHelper.Format(typeof(QdbResources), "ExportConnectionFailedText", file, e.GetBaseException().Message));
				}

			})
			{
				FileName = "Connections.xml",
				Filters = new[] {FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Xml)}
			};
			MessengerInstance.Send(message);
		}

		/// <summary>
		/// Stopping the timer ends the periodic Refresh calls.
		/// </summary>
		public void Dispose()
		{
			if(_RefreshAutoDiscoverConnectionsTimer != null)
			{
				_RefreshAutoDiscoverConnectionsTimer.Dispose();
			}
		}

		/// <summary>
		/// Drag-and-drop target for the favorites list: a move passes the old and new index to
		/// Favorites.Replace and saves. The count argument isn't used.
		/// </summary>
		private class DropHandlerImpl : DropHandlerBase
		{
			private readonly DatabaseConnections _Connections;

			public DropHandlerImpl(DatabaseConnections connections)
			{
				_Connections = connections;
			}

			protected override async void Move(int oldIndex, int newIndex, int count)
			{
				_Connections.Favorites.Replace(oldIndex, newIndex);
				await _Connections.SaveFavoritesAsync();
			}
		}

        /// <summary>
        /// Asks the view, through the messenger, to focus the element named "Filter".
        /// </summary>
        public void Search()
        {
            Messenger.Send(new RequestFocusMessage("Filter"));
        }
    }
}
