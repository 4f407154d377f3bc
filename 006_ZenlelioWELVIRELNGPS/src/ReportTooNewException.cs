using System;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS
{
    /// <summary>
    ///     This exception is thrown when trying to load a report that is one version too new.
    /// </summary>
    public class ReportTooNewException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportTooNewException" /> class.
        /// </summary>
        public ReportTooNewException(Version reportVersion, Version systemVersion)
            : base(ResourceHelper.Format<ReportTooNewException>("VersionError_Text", reportVersion))
        {
            // Only the report version goes into the message; the system version is kept for
            // callers that want to compare or show both.
            ReportVersion = reportVersion;
            SystemVersion = systemVersion;
        }

        /// <summary>
        ///     Gets the version of the report that could not be loaded by pi | reports.
        /// </summary>
        public Version ReportVersion { get; }

        /// <summary>
        ///     Gets the version that pi | reports has.
        /// </summary>
        public Version SystemVersion { get; }
    }
}
