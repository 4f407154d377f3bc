/*
 * Preset consumer options that accept formplot raw data from every source option the raw-data
 * layer offers.
 */
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public class FormplotConsumerOptions : RawDataAssetConsumerOptions<FormplotItem>
    {
        public FormplotConsumerOptions()
        {
            // Each new instance gets the shared, static OR condition.
            RawDataCondition = PlotCondition;
            Source = RawDataSourceType.None |
                     RawDataOptions.AllSourceTypeOptions;
        }

        /// <summary>
        /// An item matches if any one test passes: an exact formplotdata.xml or formplotdata.zip
        /// name, a *.pltx or *.prpx wildcard name, or one of the formplot or properties MIME types.
        /// </summary>
        private static readonly IRawDataCondition PlotCondition =
            new RawDataOrCondition(new IRawDataCondition[]
            {
                new RawDataNameCondition("formplotdata.xml"),
                new RawDataNameCondition("formplotdata.zip"),
                new RawDataNameCondition(RegExTools.WildcardToRegex("*.pltx", true)),
                new RawDataNameCondition(RegExTools.WildcardToRegex("*.prpx", true)),
                new RawDataMimeTypeCondition("application/x-zenlelio-piweb-formplot"),
                new RawDataMimeTypeCondition("application/x-zenlelio-piweb-properties"),
                new RawDataMimeTypeCondition("application/x-zenlelio-piweb-formplot"),
            });
    }
}
