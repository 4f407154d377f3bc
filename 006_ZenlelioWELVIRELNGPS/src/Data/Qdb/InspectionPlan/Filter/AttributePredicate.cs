namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    /// Validation delegate for attribute filter chaining. This should have the same style as <see cref="Filter.AttributeFilterPredicate"/>
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetValue"></param>
    /// <returns>
    /// returns true iff the targetValue satisfies a certain condition compared with value
    /// </returns>
    public delegate bool AttributeFilterChainPredicate(AttributeValue value, AttributeValue targetValue);

    /// <summary>
    /// Defines the filter mode for the filter class.
    /// In <see cref="DontUseVisiblePaths"/>-mode only the filter-conditions, <see cref="MaximumCharacteristicsFilter"/>,
    /// <see cref="MinimumCharacteristicsFilter"/> and only those characteristics which have been recently measured
    /// (e.g. which are represented by a measurement) are shown.
    /// In <see cref="UseVisiblePaths"/>-mode and <see cref="UseVisiblePathsExclusively"/>-mode, only the paths which
    /// are represented by a measurement are shown. In both cases the expandness-state of the UI elements is not modified.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>
        /// The resulting model contains the paths that are visible in the case the <see cref="Filter.FilterMode.DontUseVisiblePaths"/>,
        /// and parents of these paths as they are needed to construct a valid model.
        /// </summary>
        UseVisiblePaths,

        /// <summary>
        /// The resulting model contains only the paths that are visible in the case the <see cref="Filter.FilterMode.DontUseVisiblePaths"/>.
        /// </summary>
        UseVisiblePathsExclusively,

        /// <summary>
        /// The resulting model contains only the paths that have been measured recently and pass the filter conditions.
        /// </summary>
        DontUseVisiblePaths
    }
}
