namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
    using PiWeb.InspectionPlan;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of measurements.
    /// </summary>
    public interface IMeasurementView : IEnumerable<GroupedMeasurement>
    {
        #region Indexer

        /// <summary>
        /// Gets the <see cref="IEnumerable{MeasurementValue}"/> with the specified characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <value>
        /// The measurement.
        /// </value>
        IEnumerable<MeasurementValue> this[Guid characteristic] { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying measurement store
        /// </summary>
        IMeasurementStore MeasurementStore { get; }

        /// <summary>
        /// Gets the category, due to which this data was grouped.
        /// </summary>
        Category GroupByCategory { get; }

        /// <summary>
        /// Gets the value, by which this data was grouped.
        /// </summary>
        object GroupByValue { get; }

        /// <summary>
        /// Tells how the data was grouped; MeasurementNameKey is only set for Attribute.
        /// </summary>
        GroupingType GroupingType { get; }

        /// <summary>
        /// Gets the measurement name key, if the grouping type of this measurement view is attribute.
        /// </summary>
        ushort? MeasurementNameKey { get; }

        /// <summary>
        /// Gets all measurements contained in this measurement view.
        /// </summary>
        IEnumerable<GroupedMeasurement> Measurements { get; }

        /// <summary>
        /// Gets the name of this measurement view.
        /// </summary>
        string Name { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Checks whether the measurement is part of this view.
        /// </summary>
        bool ContainsMeasurement(Guid measUuid);

        /// <summary>
        /// Gets the entry for one measurement and characteristic.
        /// </summary>
        GroupedMeasurement GetMeasurement(Guid measUuid, Guid charUuid);

        /// <summary>
        /// Reads a measurement attribute for the given part.
        /// </summary>
        object GetMeasurementAttribute(ushort key, Guid part);

        /// <summary>
        /// Reads a value attribute for the given characteristic.
        /// </summary>
        object GetValueAttribute(ushort key, Guid characteristic);

        /// <summary>
        /// Sets the value of a part or characteristic attribute.
        /// </summary>
        /// <param name="key">The key of the attribute.</param>
        /// <param name="value">The attribut value.</param>
        /// <param name="characteristic">The characteristic.</param>
        void SetValue(ushort key, IInspectionPlanEntity characteristic, object value);

        /// <summary>
        /// Sets the value of a part or measurement attribute.
        /// </summary>
        /// <param name="key">The key of the attribute.</param>
        /// <param name="value">The attribut value.</param>
        /// <param name="part">If set to <c>true</c> all parts will be affected.</param>
        void SetValue(ushort key, Guid part, object value);
        #endregion
    }
}
