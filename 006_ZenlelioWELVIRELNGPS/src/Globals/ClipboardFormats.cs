using System.Windows;

using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Names of the clipboard data formats.
    /// </summary>
    public sealed class ClipboardFormats
    {
        /// <summary>
        /// The report page data format
        /// </summary>
        public const string ReportPageDataFormat = "ReportPage";

        /// <summary>
        /// The report element data format
        /// </summary>
        public const string ReportElementDataFormat = "ReportElement";

        /// <summary>
        /// The report element data format used in process
        /// </summary>
        public const string ReportElementInProcDataFormat = "ReportElementInProcDataFormat";

        /// <summary>
        /// The report page data format used in process
        /// </summary>
        public const string ReportPageInProcDataFormat = "ReportPageInProcDataFormat";

        /// <summary>
        /// The report page search criteria format
        /// </summary>
        public const string ReportPageSearchCriteria = "ReportPageSearchCriteria";

        /// <summary>
        /// The ams id format
        /// </summary>
        public const string AmsIDFormat = "AmsDescriptionID";

        /// <summary>
        /// The jpeg selritra data format
        /// </summary>
        public const string JpegSelritraDataFormat = "JPEG";
        /// <summary>
        /// The png selritra data format
        /// </summary>
        public const string PngSelritraDataFormat = "PNG";
    }
}
