using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
    /// <summary>
    /// Carries the radii and the segment-to-point map that the fillet tooltip creator takes in its
    /// constructor.
    /// </summary>
    internal struct FilletPlotTooltipData
    {
        /// <summary>
        /// Gets or sets the Nominal Radius Value
        /// </summary>
        public double NominalRadiusValue
        {
            get;set;
        }

        /// <summary>
        /// Gets or sets the Actual Radius Value
        /// </summary>
        public double ActualRadiusValue
        {
            get;set;
        }

        /// <summary>
        /// Gets or sets the SegmentFilletPointDict
        /// </summary>
        public Dictionary<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> SegmentFilletPointDict
        {
            get; set;
        }
    }
}
