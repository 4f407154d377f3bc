/*
 * An enumerable store of measurements keyed by uuid that tracks uncommitted edits through
 * NewMeasurements and HasChanges, resolved by Commit or RevertChanges, and reports changes through
 * MeasurementStoreChanged. It also holds math interpreters for calculated characteristics, keyed
 * by uuid.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using PiWeb.Api.DataService.Calculation;
    using System;
    using System.Collections.Generic;

    public interface IMeasurementStore : IEnumerable<Measurement>
    {
        event EventHandler<MeasurementStoreChangedEventArgs> MeasurementStoreChanged;

        #region Properties

        bool UseHistory { get; }

        /// <summary>
        /// Indicates if any measurement has changed.
        /// </summary>
        /// <value><c>True</c> if any measurement changed; otherwise <c>False</c>.</value>
        bool HasChanges { get; }

        IDictionary<Guid, MathInterpreter> CalculatedCharacteristics { get; }

        IEnumerable<Measurement> NewMeasurements { get; }
        #endregion

        #region Methods

        Measurement this[Guid measurementUuid] { get; }

        /// <summary>
        /// Add takes measurements directly, while AddMeasurements takes value containers.
        /// </summary>
        void Add(params Measurement[] measurements);

        void AddMeasurements(IEnumerable<MeasurementValueContainer> measurements);

        void Remove(Guid measurementUuid);

        void Clear();

        void Commit();
        void RevertChanges();

        #endregion
    }
}
