using System;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS
{
    /// <summary>
    ///     This exception is thrown when trying to load a report that is one version too old.
    /// </summary>
    public class ReportTooOldException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ReportTooOldException" /> class.
        /// </summary>
        public ReportTooOldException(Version reportVersion, Version minimumVersion)
            : base(ResourceHelper.Format<ReportTooOldException>("VersionError_Text", reportVersion, minimumVersion))
        {
            // Both versions are passed to the localized message, so the resource text can name the
            // report version and the minimum supported one.
            ReportVersion = reportVersion;
            MinimumVersion = minimumVersion;
        }

        /// <summary>
        ///     Gets the version of the report that could not be loaded by pi | reports.
        /// </summary>
        public Version ReportVersion { get; }

        /// <summary>
        ///     Gets the minimum report version that pi | reports can load.
        /// </summary>
        public Version MinimumVersion { get; }
    }
}
