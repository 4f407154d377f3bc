namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    /// <summary>
    /// Type of the connection view.
    /// </summary>
    public enum ConnectionViewType
    {
        /// <summary>
        /// Connections, which are really in use
        /// </summary>
        RecentlyUsed,

        /// <summary>
        /// Elements which user selected as favorites.
        /// </summary>
        Favorites,

        /// <summary>
        /// Connections, which the administrator has preconfigured.
        /// </summary>
        Predefined
    }
}
