namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    /// <summary>
    /// Mode in case a connection does not pass a filter
    /// </summary>
    public enum ConnectionFilterMode
    {
        /// <summary>
        /// Connections which do not pass a filter, should be disabled.
        /// </summary>
        Disable,

        /// <summary>
        /// Connections which do not pass a filter, should be hidden.
        /// </summary>
        Hide
    }
}
