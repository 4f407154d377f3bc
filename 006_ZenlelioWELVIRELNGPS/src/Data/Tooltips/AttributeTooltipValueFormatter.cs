using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public class AttributeTooltipValueFormatter : ITooltipValueFormatter<AttributeTooltipValue>
    {
        /// <summary>
        ///  Formats the given tooltip to a string.
        /// </summary>
        /// <param name="value"> The tooltip to be formatted. </param>
        /// <returns> The formatted tooltip. </returns>
        public string FormatValue(AttributeTooltipValue value)
        {
            // Empty values render as an empty string so a keyless attribute shows no text, even
            // when AttributeString is set.
            return value.IsEmpty == false ? value.AttributeString : "";
        }
    }
}
