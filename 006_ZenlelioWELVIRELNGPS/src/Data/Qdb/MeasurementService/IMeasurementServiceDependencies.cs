namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An interface that gets dependencies from objects not accessible by the core.
    /// </summary>
    public interface IMeasurementServiceDependencies
    {
        #region Methods

        /// <summary>
        /// Gets the measurements which are used by the data binding.
        /// </summary>
        /// <param name="dataBindingSource">The data binding source.</param>
        IEnumerable<Guid> GetDataBindingParts(IDataBindingSource dataBindingSource);

        /// <summary>
        /// Gets the measurement to all available characteristics.
        /// </summary>
        /// <returns>A collection containing all characteristic measurement uuid's.</returns>
        IEnumerable<Guid> GetCurrentMeasurementUuids();

        /// <summary>
        /// Gets the measurements which are used by the data binding.
        /// </summary>
        /// <param name="dataBindingSource">The data binding source.</param>
        IEnumerable<Guid> GetDataBindingCharacteristics(IDataBindingSource dataBindingSource);

        #endregion
    }
}
