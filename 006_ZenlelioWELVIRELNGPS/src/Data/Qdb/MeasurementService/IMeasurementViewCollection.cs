namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of <see cref="IMeasurementView"/>.
    /// </summary>
    public interface IMeasurementViewCollection : IEnumerable<IMeasurementView>
    {
        /// <summary>
        /// Gets the measurement views.
        /// </summary>
        IMeasurementView this[int index] { get; }
        /// <summary>
        /// Gets all part uuids.
        /// </summary>
        Guid[] ParentPartUuids { get; }

        /// <summary>
        /// Measurements used as the reference for deviations.
        /// </summary>
        MeasurementValueContainer[] ReferenceMeasurements { get; }

        /// <summary>
        /// Count is the number of views; MeasurementCount counts measurements in all views.
        /// </summary>
        int Count { get; }

        int MeasurementCount { get; }

        /// <summary>
        /// True if any view holds aggregated measurements.
        /// </summary>
        bool HasAggregatedMeasurements { get; }

        /// <summary>
        /// Grouping shared by all views in the collection.
        /// </summary>
        GroupingType GroupingType { get; }

        /// <summary>
        /// All measurements across all views.
        /// </summary>
        IEnumerable<GroupedMeasurement> Measurements { get; }
    }
}
