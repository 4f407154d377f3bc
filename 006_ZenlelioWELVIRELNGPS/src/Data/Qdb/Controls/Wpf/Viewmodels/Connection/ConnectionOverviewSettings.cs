namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// What the connection overview offers: which commands it shows and which it enables, which
	/// connections it lists and what a connection that it may not use shows. By default
	/// everything is shown and enabled and all connections are listed.
	/// </summary>
	public class ConnectionOverviewSettings
	{
		public bool ShowOpenFile { get; set; } = true;

		public bool EnableOpenFile { get; set; } = true;

		public bool ShowCreateDatabaseFile { get; set; } = true;

		public bool EnableCreateDatabaseFile { get; set; } = true;

		public bool ShowCreateDatabaseFileFromQdbFile { get; set; } = true;

		public bool EnableCreateDatabaseFileFromQdbFile { get; set; } = true;

		public bool ShowCreateFavoriteConnection { get; set; } = true;

		public bool EnableCreateFavoriteConnection { get; set; } = true;

		public bool ShowImportFavoriteConnections { get; set; } = true;

		public bool EnableImportFavoriteConnections { get; set; } = true;

		public bool ShowExportFavoriteConnections { get; set; } = true;

		public bool EnableExportFavoriteConnections { get; set; } = true;

		public bool EnableFavoriteReordering { get; set; } = true;

		/// <summary>
		/// Decides which connections may be used; null lets all pass.
		/// </summary>
		public IConnectionFilter ConnectionFilter { get; set; }

		/// <summary>
		/// What happens to a connection that does not pass <see cref="ConnectionFilter"/>.
		/// </summary>
		public ConnectionFilterMode ConnectionFilterMode { get; set; } = ConnectionFilterMode.Disable;

		/// <summary>
		/// Tooltip of a connection that may not be used; blank takes the default text.
		/// </summary>
		public string ConnectionDisabledTooltip { get; set; }

		/// <summary>
		/// Tag shown on a connection that may not be used; blank takes the default text.
		/// </summary>
		public string ConnectionDisabledTag { get; set; }
	}
}
