/*
 * Context menu for a quality-database data provider that lets the user refresh the provider, enter
 * new login credentials, edit the current connection in a WPF dialog, or switch to a predefined
 * connection. The constructor hides the connection items when PiWebFeatureSwitch.IsValidCmm() is
 * true; otherwise it subscribes to the auto-discovered connection list. Both that subscription and
 * DataProviderChanged rebuild the predefined-connection submenu through AddDatabaseConnections,
 * which runs on the dispatcher captured at construction. Every action ends in the abstract
 * RefreshConnection or RefreshDataProvider that subclasses supply. Most handlers show exceptions
 * in a message box, and Dispose removes the subscription.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using System.Windows.Threading;

    using Zenlelio.WELVIREL.Controls;
    using Zenlelio.WELVIREL.Globals.Features;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views.Connection;
    using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
    using Zenlelio.WELVIREL.PiWeb.Connection.Models;
    using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
    using Zenlelio.WELVIREL.PiWeb.Connection.ViewModels.Login;
    using Zenlelio.WELVIREL.PiWeb.Connection.Views.Login;
    using Zenlelio.WELVIREL.PiWeb.UI.Util;
    using CredentialCache = Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching.CredentialCache;

    /// <summary>
    /// Part of report or qdb data provider control which opens the context menu
    /// </summary>
    public abstract partial class QdbDataProviderPopupMenu : DataProviderPopupMenu
    {
        /// <summary> The database file handling to save / load database connection files </summary>
        private readonly IDatabaseFileHandling _DatabaseFileHandling;

        /// <summary> Creates quality databases instances. </summary>
        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;

        /// <summary>
        /// Holds the dispatcher of the thread that builds the menu, so AddDatabaseConnections can
        /// move calls from other threads back onto the thread that owns the menu items.
        /// </summary>
        private readonly Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Creates a new instance of class <see cref="QdbDataProviderPopupMenu" />.
        /// </summary>
        /// <param name="databaseFileHandling">The database file handling.</param>
        /// <param name="qualityDatabaseFactory">The quality databases factory.</param>
        protected QdbDataProviderPopupMenu(IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory)
        {
            // Both services are checked here because ConnectionEditorBarItem handling passes them
            // on to the connection editor view model.
            _DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));

            // Must run before the visibility settings below, because it creates the menu items
            // they change.
            InitializeComponent();

            _UsePredefinedConnectionParentBarItem.Visible = true;
            _UsePredefinedConnectionParentBarItem.Enabled = true;

            // When this returns true, the connection items stay hidden and no autodiscovery
            // handler is added, so the predefined submenu is never rebuilt.
            if (PiWebFeatureSwitch.IsValidCmm())
            {
                _ConnectionBarItem.Visible = false;
                _UsePredefinedConnectionParentBarItem.Visible = false;
                _ChangeLoginCredentialsToolStripMenuItem.Visible = false;
                _EditDatabaseConnectionsMenuItem.Visible = false;
            }
            else
            {
                // Dispose removes this handler again through the same
                // DatabaseConnections.CreateDefault().AutoDiscover expression.
                DatabaseConnections.CreateDefault().AutoDiscover.CollectionChanged += this.AutodiscoverOnCollectionChanged;
            }

            // Runs after all visibility changes so it works on the final set of visible items.
            ToolStripTools.PolishSeparators(Menu);
        }

        /// <summary>
        /// Raised with this menu as sender and EventArgs.Empty by the edit-connections item and by
        /// ShowConnectionsMenuItem_Click.
        /// </summary>
        public event EventHandler ConnectionOverviewRequested;

        /// <summary>
        /// Refreshes the connection.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        protected abstract void RefreshConnection(DatabaseConnection connection);

        /// <summary>
        /// Refreshes the data provider.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        protected abstract void RefreshDataProvider(DatabaseConnection connection);

        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        protected void RaiseConnectionOverviewRequested()
        {
            this.ConnectionOverviewRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the menu items for the changed data provider
        /// </summary>
        protected override void DataProviderChanged()
        {
            base.DataProviderChanged();

            // Returns early without rebuilding the submenu, so the login item keeps whatever
            // visibility it had before.
            if (PiWebFeatureSwitch.IsValidCmm() || this.DataProvider == null)
            {
                return;
            }

            // The login item is shown only when the connected service reports that security is
            // enabled.
            _ChangeLoginCredentialsToolStripMenuItem.Visible = this.DataProvider.InspectionPlanService.InspectionPlanModel.ServiceInformation.SecurityEnabled;

            // ToArray passes a snapshot, so the rebuild does not enumerate the live autodiscovery
            // list while it changes.
            this.AddDatabaseConnections(DatabaseConnections.CreateDefault().AutoDiscover.ToArray());
        }

        private void AutodiscoverOnCollectionChanged(object sender, EventArgs eventArgs)
        {
            // The handler treats the event sender as the discovered connection list itself and
            // rebuilds the submenu from its contents.
            this.AddDatabaseConnections((DatabaseConnectionList)sender);
        }

        private void AddDatabaseConnections(IEnumerable<DatabaseConnection> connections)
        {
            // The synchronous Invoke re-enters this method on the owning thread, so the caller
            // returns only after the submenu has been rebuilt.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => this.AddDatabaseConnections(connections));
                return;
            }

            // Checked after marshalling, so a provider removed in the meantime is seen.
            if (this.DataProvider == null)
            {
                return;
            }

            _UsePredefinedConnectionParentBarItem.Visible = true;
            var items = _UsePredefinedConnectionParentBarItem.DropDownItems;
            // The submenu is fully rebuilt on each call, and the edit-connections item is always
            // added back as the first entry.
            items.Clear();
            items.Add(_EditDatabaseConnectionsMenuItem);

            // The default connection is listed only when at least one favorite exists. With two
            // favorites and one discovered connection, the result is: Edit, separator, Default,
            // separator, Favorite A, Favorite B, separator, Discovered, which is 8 items.
            if (DatabaseConnections.CreateDefault().Favorites.Count > 0)
            {
                items.Add(new ToolStripSeparator());
                {
                    var defaultConnection = new DefaultDatabaseConnection();
                    var connectionMenuItem =
                        new UIAutomationToolStripMenuItem(
                            defaultConnection.Name,
                            null,
                            this.UsePredefinedConnectionBarItem_Clicked)
                        {
                            Name = defaultConnection.Name,
                            Tag = defaultConnection,
                            Image = (defaultConnection.ConnectionType
                                     == DatabaseConnectionType.File)
                                        ? Icons16.save
                                        : Icons16.server,
                            Checked = defaultConnection.Equals(this.DataProvider.InspectionPlanService.Connection)
                        };
                    items.Add(connectionMenuItem);
                    items.Add(new ToolStripSeparator());
                }

                // Sorts a copy so the shared favorites collection keeps its own order.
                var favorites = new List<DatabaseConnection>(DatabaseConnections.CreateDefault().Favorites.ToArray());
                favorites.Sort(new ConnectionComboBox.ConnectionComparer(null, true));
                foreach (var connection in favorites)
                {
                    var connectionMenuItem =
                        new UIAutomationToolStripMenuItem(
                            connection.Name,
                            null,
                            this.UsePredefinedConnectionBarItem_Clicked)
                        {
                            Name = connection.Name,
                            Tag = connection,
                            Image = (connection.ConnectionType
                                     == DatabaseConnectionType.File)
                                        ? Icons16.save
                                        : Icons16.server,
                            Checked = connection.Equals(this.DataProvider.InspectionPlanService.Connection)
                        };
                    items.Add(connectionMenuItem);
                }
            }

            // Discovered connections are sorted with the same comparer as the favorites so that
            // both groups have the same ordering rule.
            var sortedConnections = new List<DatabaseConnection>(connections);
            sortedConnections.Sort(new ConnectionComboBox.ConnectionComparer(null, true));

            // A separator is added only when there are discovered connections, and an exception
            // while adding it is ignored so that the items are still added.
            if (sortedConnections.Count > 0)
            {
                try
                {
                    items.Add(new ToolStripSeparator());
                }
                catch (Exception)
                {
                    // ignore errors
                }
            }

            foreach (DatabaseConnection connection in sortedConnections)
            {
                var connectionMenuItem = new UIAutomationToolStripMenuItem(connection.Name, null, this.UsePredefinedConnectionBarItem_Clicked)
                {
                    Name = connection.Name,
                    Tag = connection,
                    Image = (connection.ConnectionType == DatabaseConnectionType.File) ? Icons16.save : Icons16.server,
                    Checked = connection.Equals(this.DataProvider.InspectionPlanService.Connection)
                };
                // The italic font sets auto-discovered connections apart from favorites and the
                // default connection.
                connectionMenuItem.Font = new System.Drawing.Font(connectionMenuItem.Font, System.Drawing.FontStyle.Italic);
                items.Add(connectionMenuItem);
            }
        }

        /// <summary> Refreshes the data provider </summary>
        private void RefreshDataProviderButton_Click(object sender, EventArgs e)
        {
            // Reloads the provider with its current connection unchanged.
            this.RefreshDataProvider(this.DataProvider.InspectionPlanService.Connection);
        }

        /// <summary> Changes the security/login credentials </summary>
        private void ChangeLoginCredentialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DatabaseConnection currentConnection = this.DataProvider.InspectionPlanService.Connection;
                if (currentConnection != null)
                {
                    NetworkCredential credential = null;
                    // The callback writes the entered credential into the local variable, which is
                    // read only after the dialog is confirmed.
                    var loginModel = new LoginViewModel(new Uri(currentConnection.DatabaseUrl), c => credential = c, null);

                    var loginWindow = new LoginWindow { DataContext = loginModel };
                    // Only a true result stores the credential in the default cache under the
                    // database URL. The provider is then refreshed so that the new login takes
                    // effect.
                    if (loginWindow.ShowDialogInterop(this) == true)
                    {
                        CredentialCache.Default.AddCredential(new Uri(currentConnection.DatabaseUrl), UsernamePasswordCredential.CreateFromNetworkCredential(credential));
                        this.RefreshDataProvider(currentConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                // GetBaseException shows the innermost exception's message rather than a
                // wrapper's.
                MessageBox.Show(this, ex.GetBaseException().Message);
            }
        }

        /// <summary> Changes the connection to a predefined </summary>
        private void UsePredefinedConnectionBarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The Tag holds the DatabaseConnection that AddDatabaseConnections attached to
                // each generated item.
                this.RefreshConnection((DatabaseConnection)(((ToolStripMenuItem)sender).Tag));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.GetBaseException().Message);
            }
        }

        /// <summary> Requests the overview of the database connections </summary>
        private void EditDatabaseConnectionsMenuItem_Click(object sender, EventArgs e)
        {
            this.RaiseConnectionOverviewRequested();
        }

        /// <summary> Opens a the connection editor for database connections </summary>
        private void ConnectionBarItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.DataProvider != null)
                {
                    // The editor gets a new DatabaseConnection built from the current one. Its
                    // Model reaches RefreshConnection only when the dialog is confirmed with OK.
                    var connectionEditorViewModel = new ConnectionEditorViewModel(new DatabaseConnection(this.DataProvider.InspectionPlanService.Connection), this._DatabaseFileHandling, this._QualityDatabaseFactory, null);
                    var dialog = new ConnectionEditorWindow { DataContext = connectionEditorViewModel };

                    // Sets the WinForms control handle as the owner of the WPF window, so the
                    // modal dialog stays attached to this control.
                    var windowInterop = new WindowInteropHelper(dialog);
                    windowInterop.Owner = this.Handle;

                    if (dialog.ShowDialog() == true)
                    {
                        this.RefreshConnection(connectionEditorViewModel.Model);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.GetBaseException().Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor, so the autodiscovery list no
                // longer calls into a disposed menu.
                DatabaseConnections.CreateDefault().AutoDiscover.CollectionChanged -= this.AutodiscoverOnCollectionChanged;

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void ShowConnectionsMenuItem_Click(object sender, EventArgs e)
        {
            // Closes the menu with the ItemClicked reason before raising the request, so the menu
            // is gone before subscribers act.
            this.Menu.Close(ToolStripDropDownCloseReason.ItemClicked);
            this.RaiseConnectionOverviewRequested();
        }
    }
}
