using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using System;
using System.Threading.Tasks;


namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    /// <summary>
    /// The settings used to initialize the <seealso cref="ConnectionOverviewViewModel" /> on program startup.
    /// </summary>
    public class ConnectionOverviewSettingsViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionOverviewSettingsViewModel" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="connectAsync">The connect method.</param>
        /// <param name="dynamicDatabaseCreator">The dynamic database creator.</param>
        /// <exception cref="System.ArgumentNullException">settings</exception>
        public ConnectionOverviewSettingsViewModel(ConnectionOverviewSettings settings, Func<DatabaseConnection, Task> connectAsync,
                                                   DynamicDatabaseCreator dynamicDatabaseCreator)
        {
            // Every option below is read from settings, so a null value is rejected at once
            // instead of failing partway through. A null connectAsync or dynamicDatabaseCreator is
            // allowed and only disables the commands that need it.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Show and Enable are kept separate, so a command can be visible but greyed out when
            // its dependencies are missing.
            ShowOpenFile = settings.ShowOpenFile;
            // The Open File command is enabled only when a connect callback was supplied, because
            // opening a file has no way to connect without it. A null connectAsync therefore
            // leaves the command visible but disabled if ShowOpenFile is set.
            EnableOpenFile = settings.EnableOpenFile && connectAsync != null;

            ShowCreateDatabaseFile = settings.ShowCreateDatabaseFile;
            // Like Open File, creating a database file needs the connect callback, so a null
            // connectAsync disables it whatever the settings say.
            EnableCreateDatabaseFile = settings.EnableCreateDatabaseFile && connectAsync != null;

            ShowCreateDatabaseFileFromQdbFile = settings.ShowCreateDatabaseFileFromQdbFile;
            // Creating a database file from a .qdb file needs both a connect callback and a
            // dynamic database creator; without either, the command stays disabled even when the
            // settings allow it, so the command never runs without what it depends on.
            EnableCreateDatabaseFileFromQdbFile = settings.EnableCreateDatabaseFileFromQdbFile && connectAsync != null && dynamicDatabaseCreator != null;

            ShowCreateFavoriteConnection = settings.ShowCreateFavoriteConnection;
            // Favourite-connection commands take their enabled state straight from the settings
            // and do not depend on connectAsync or the database creator, so they stay usable when
            // both are null.
            EnableCreateFavoriteConnection = settings.EnableCreateFavoriteConnection;

            ShowImportFavoriteConnections = settings.ShowImportFavoriteConnections;
            EnableImportFavoriteConnections = settings.EnableImportFavoriteConnections;

            ShowExportFavoriteConnections = settings.ShowExportFavoriteConnections;
            EnableExportFavoriteConnections = settings.EnableExportFavoriteConnections;

            EnableFavoriteReordering = settings.EnableFavoriteReordering;

            // Both values are copied first and then replaced by localized defaults below, so a
            // caller can override the text only with a value that is not null or whitespace.
            ConnectionDisabledTooltip = settings.ConnectionDisabledTooltip;
            ConnectionDisabledTag = settings.ConnectionDisabledTag;

            // Null, empty and whitespace-only tooltips all fall back to the localized default, so
            // the view always gets a non-blank tooltip unless the resource itself is blank.
            if (string.IsNullOrWhiteSpace(ConnectionDisabledTooltip))
            {
                ConnectionDisabledTooltip = ResourceHelper.Get<ConnectionOverviewSettingsViewModel>("ConnectionDisabledTooltip");
            }

            if (string.IsNullOrWhiteSpace(ConnectionDisabledTag))
            {
                // The same fallback applies to the tag. Since the property has a public setter, a
                // later assignment can still make it empty again after construction.
                ConnectionDisabledTag = ResourceHelper.Get<ConnectionOverviewSettingsViewModel>("ConnectionDisabledTag");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the Open .qdb File command is shown.
        /// </summary>
        /// <value><c>true</c> if show open file; otherwise, <c>false</c>.</value>
        public bool ShowOpenFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Open .qdb File command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable open file; otherwise, <c>false</c>.</value>
        public bool EnableOpenFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Database File command is shown.
        /// </summary>
        /// <value><c>true</c> if show new file; otherwise, <c>false</c>.</value>
        public bool ShowCreateDatabaseFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Database File command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable new file; otherwise, <c>false</c>.</value>
        public bool EnableCreateDatabaseFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Database File from Qdb File command is shown.
        /// </summary>
        /// <value><c>true</c> if show new file from qdb file; otherwise, <c>false</c>.</value>
        public bool ShowCreateDatabaseFileFromQdbFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Database File from Qdb File command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable new file from qdb file; otherwise, <c>false</c>.</value>
        public bool EnableCreateDatabaseFileFromQdbFile { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Favorite Connection command is shown.
        /// </summary>
        /// <value><c>true</c> if show create favorite connection; otherwise, <c>false</c>.</value>
        public bool ShowCreateFavoriteConnection { get; }

        /// <summary>
        /// Gets a value indicating whether the Create Favorite Connection command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable create favorite connection; otherwise, <c>false</c>.</value>
        public bool EnableCreateFavoriteConnection { get; }

        /// <summary>
        /// Gets a value indicating whether the Import Favorite Connections command is shown.
        /// </summary>
        /// <value><c>true</c> if show import favorite connection; otherwise, <c>false</c>.</value>
        public bool ShowImportFavoriteConnections { get; }

        /// <summary>
        /// Gets a value indicating whether the Import Favorite Connections command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable import favorite connection; otherwise, <c>false</c>.</value>
        public bool EnableImportFavoriteConnections { get; }

        /// <summary>
        /// Gets a value indicating whether the Export Favorite Connections command is shown.
        /// </summary>
        /// <value><c>true</c> if show export favorite connection; otherwise, <c>false</c>.</value>
        public bool ShowExportFavoriteConnections { get; }

        /// <summary>
        /// Gets a value indicating whether the Export Favorite Connections command is enabled.
        /// </summary>
        /// <value><c>true</c> if enable export favorite connection; otherwise, <c>false</c>.</value>
        public bool EnableExportFavoriteConnections { get; }

        /// <summary>
        /// Gets the tooltip for disabled connection elements Lines.
        /// </summary>
        public string ConnectionDisabledTooltip { get; }

        /// <summary>
        /// Gets the optional tag of connection elements Lines disabled in the TreeView.
        /// </summary>
        public string ConnectionDisabledTag { get; set; }

        /// <summary>
        /// Gets a value indicating whether favorite reordering is enabled.
        /// </summary>
        public bool EnableFavoriteReordering { get; }
        #endregion
    }
}
