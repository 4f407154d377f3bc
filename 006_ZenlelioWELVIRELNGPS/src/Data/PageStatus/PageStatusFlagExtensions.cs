using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
    /// <summary>
    /// The traffic light colour of a status.
    /// </summary>
    public static class PageStatusFlagExtensions {

        /// <summary>
        /// Red for Error, yellow for Warning, green for Ok, gray for a value without status.
        /// </summary>
        public static Color GetColor ( this PageStatusFlag status )
        {
            switch ( status )
            {
                case PageStatusFlag.Error:
                    return CommonColors.IconsRedColor;
                case PageStatusFlag.Warning:
                    return CommonColors.IconsYellowColor;
                case PageStatusFlag.Ok:
                    return CommonColors.IconsGreenColor;
                default:
                    return Colors.Gray;
            }
        }
    }
}
