using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Consumer options for <see cref="VolumeItem"/>.
    /// </summary>
    public class VolumeConsumerOptions : RawDataAssetConsumerOptions<VolumeItem>
    {
        /// <summary>
        /// Built once and shared by all instances; it accepts either the .volx file name or the
        /// volume MIME type.
        /// </summary>
        private static readonly IRawDataCondition PlotCondition = new RawDataOrCondition(new RawDataNameCondition(RegExTools.WildcardToRegex("*.volx", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-volume"));
        
        /// <inheritdoc />
        public VolumeConsumerOptions()
        {
            RawDataCondition = PlotCondition;
            // Defaults to preview data; callers can change Source after construction.
            Source = RawDataSourceType.Measurement;
        }
        
        /// <summary>
        /// Gets or sets whether to create a preview image.
        /// </summary>
        public bool CreatePreview { get; set; }

        /// <summary>
        /// Gets or sets which slices to load.
        /// </summary>
        public IReadOnlyCollection<VolumeSliceRangeDefinition> RequiredSlices { get; set; }
    }
}
