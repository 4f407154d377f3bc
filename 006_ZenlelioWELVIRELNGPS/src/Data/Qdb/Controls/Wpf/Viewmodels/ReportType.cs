namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Type of report which is started
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Recent report which is not assigned to a characteristics selector
        /// </summary>
        Recent,

        /// <summary>
        /// Generic report(can be used for all characteristics selectors
        /// </summary>
        Generic,

        /// <summary>
        /// Report which displays a sample per measuring system
        /// </summary>
        Sample
    }
}
