/*
 * Holds seven fixed sample coverage intervals, each pairing a lower and an upper limit view model
 * around a band of -1.0 to 1.0, so that each way two limit values can compare has known numbers:
 * absent, set on one side only, equal, shifted, narrower or wider. Every sample uses 0 for the key
 * and the decimals.
 */
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    /// <summary>
    /// Helper class that contains some constants for the <see cref="ControlChartCoverageIntervalViewModel"/>. 
    /// </summary>
    public static class ControlChartCoverageIntervalExamples
    {
        /// <summary>
        /// In the editor item view model, the second limit argument is read with
        /// GetControlChartInterval(..., true) and the third with false; here both are null on each
        /// side.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel None = new ControlChartCoverageIntervalViewModel(
            "None",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, null, null, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, null, null, 0, 0));

        /// <summary>
        /// The second argument is null and the third is ±1.0, so only the value read with false
        /// exists.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel NoNew = new ControlChartCoverageIntervalViewModel(
            "NoNew",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, null, -1.0, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, null, 1.0, 0, 0));

        /// <summary>
        /// The mirror of NoNew: the second argument is ±1.0 and the third is null.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel New = new ControlChartCoverageIntervalViewModel(
            "New",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, -1.0, null, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, 1.0, null, 0, 0));

        public static ControlChartCoverageIntervalViewModel Equal = new ControlChartCoverageIntervalViewModel(
            "Equal",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, -1.0, -1.0, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, 1.0, 1.0, 0, 0));

        /// <summary>
        /// Both sides move up by 0.1 (-0.9 vs -1.0, 1.1 vs 1.0), so the width stays 2.0 and only
        /// the position changes.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel Moved = new ControlChartCoverageIntervalViewModel(
            "Moved",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, -0.9, -1.0, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, 1.1, 1.0, 0, 0));

        /// <summary>
        /// The second-argument band from -0.9 to 0.8 has width 1.7 and lies inside the
        /// third-argument band of width 2.0.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel Improved = new ControlChartCoverageIntervalViewModel(
            "Improved",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, -0.9, -1.0, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, 0.8, 1.0, 0, 0));

        /// <summary>
        /// The second-argument band from -1.2 to 0.9 has width 2.1, wider than 2.0, and reaches
        /// below -1.0.
        /// </summary>
        public static ControlChartCoverageIntervalViewModel Worsened = new ControlChartCoverageIntervalViewModel(
            "Worsened",
            new ControlChartLimitViewModel(IntervalLimitType.Lower, -1.2, -1.0, 0, 0),
            new ControlChartLimitViewModel(IntervalLimitType.Upper, 0.9, 1.0, 0, 0));
    }
}
