namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using System;
    using PiWeb;
    using PiWeb.Connection.Models;
    using PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;

    /// <summary>
    /// An interface for the service that provides the inspection plan.
    /// </summary>
    public interface IInspectionPlanService : IInspectionPlanLookupService
    {
        #region Properties

        /// <summary>
        /// Gets the combined inspection plan model this service works on.
        /// </summary>
        CombinedInspectionPlanModel InspectionPlanModel { get; }

        /// <summary>
        /// Gets the current connection
        /// </summary>
        DatabaseConnection Connection { get; }

        /// <summary>
        /// Gets a value indicating whether there is a connection.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the history.
        /// </summary>
        bool UseHistory { get; set; }

        /// <summary>
        /// Gets or sets the comparer.
        /// </summary>
        InspectionPlanEntityComparer Comparer { get; set; }

        /// <summary>
        /// Gets or sets the comparer for the inspection plan.
        /// </summary>
        InspectionPlanEntityComparer DefaultInspectionPlanComparer { get; set; }

        /// <summary>
        /// Gets or sets the filter applied to the inspection plan; see FilterMode for how filtered
        /// paths are kept.
        /// </summary>
        Filter InspectionPlanFilter { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Occurs if items changed.
        /// </summary>
        event EventHandler<EventArgs> ItemsChanged;

        /// <summary>
        /// Occurs when the comparer or the time changes.
        /// </summary>
        event EventHandler<EventArgs> Changed;

        /// <summary>
        /// Occurs when the connection state is changed.
        /// </summary>
        event EventHandler<EventArgs> ConnectionStateChanged;

        #endregion
    }
}
