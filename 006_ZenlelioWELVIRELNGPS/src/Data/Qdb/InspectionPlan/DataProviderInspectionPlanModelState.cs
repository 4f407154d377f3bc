namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{
    /// <summary>
    /// State of model returned by <see cref="Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanService"/>.
    /// </summary>
    public enum DataProviderInspectionPlanModelState
    {
        /// <summary>
        /// There is a valid connection to a database.
        /// </summary>
        Online,

        /// <summary>
        /// There is no connection to a database. The model may be out of date and not well initialized.
        /// </summary>
        Offline
    }
}
