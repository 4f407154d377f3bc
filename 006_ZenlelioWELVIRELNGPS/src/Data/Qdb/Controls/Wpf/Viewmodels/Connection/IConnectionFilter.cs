namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    using Zenlelio.WELVIREL.PiWeb.Connection.Models;

    /// <summary>
    /// Interface for a connection filter
    /// </summary>
    public interface IConnectionFilter
    {
        #region Functions

        /// <summary>
        /// Predicate function which checks if the filter lets the connection pass.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns><c>true</c> if the connection should be listed; otherwise, <c>false</c>.</returns>
        bool LetsPass(DatabaseConnection connection);

        #endregion
    }
}
