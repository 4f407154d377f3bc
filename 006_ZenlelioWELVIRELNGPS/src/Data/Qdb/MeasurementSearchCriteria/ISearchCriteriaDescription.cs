namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using System;
    using System.ComponentModel;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Description which measurements are to be used.
    /// </summary>
    public interface ISearchCriteriaDescription : Zenlelio.WELVIREL.Globals.IRaiseChangedExplicitly, ICloneable
    {
        /// <summary>
        /// Gets or sets the assembly analysis settings used for this search.
        /// </summary>
        AssemblyAnalysisConfig AssemblyAnalysis { get; set; }

        /// <summary>
        /// Gets the date search criteria or sets it
        /// </summary>
        DateSearchCriteriaDescription DateSearchCriteria { get; set; }

        /// <summary>
        /// Gets the refresh settings
        /// </summary>
        IRequestLastMeasurementSearchCriteria RequestLastMeasurementSearchCriteria { get; }

        /// <summary>
        /// Gets the filter conditions.
        /// </summary>
        List<AttributeConditionDescription> FilterConditions { get; set; }

        /// <summary>
        /// Gets/Sets the last measurements search criteria.
        /// </summary>
        LastNMeasurements LastMeasurements { get; set; }

        /// <summary>
        /// Parent - or setup if it is a main page
        /// </summary>
        PrimaryMeasurementKeySettings PrimaryMeasurementKeySettings { get; set; }

        /// <summary>
        /// Search strategy which should be taken when retrieving the measurements
        /// </summary>
        MeasurementSearchStrategy SearchStrategy { get; set; }

        /// <summary>
        /// Gets or sets further search settings for this description.
        /// </summary>
        SearchCriteriaSettings Settings { get; set; }

        /// <summary>
        /// Gets or sets how deviations are shown; a per-selector value is read through the data
        /// binding dependencies.
        /// </summary>
        ShowDeviationsConfig ShowDeviationsSettings { get; set; }

        /// <summary>
        /// Measurements of all parts, not only the parent part.
        /// </summary>
        bool ShowMeasurementsOfAllParts { get; set; }

        /// <summary>
        /// Gets or sets the special value text.
        /// </summary>
        /// <value>The special value text.</value>
        [XmlIgnore]
        string SpecialValueText { get; set; }

        /// <summary>
        /// Gets or sets the measurement used when SearchStrategy is Specific.
        /// </summary>
        SpecificSelectionCriteria SpecificSelection { get; set; }

        /// <summary>
        /// The settings for evaluation of measurements with multi-sensor
        /// substructure measurement.
        /// </summary>
        AggregationMeasurementsSettings AggregationMeasurementsSettings { get; set; }

        /// <summary>
        /// Returns the primary measurement key in effect, or null when none applies.
        /// </summary>
        ushort? GetEffectivePrimaryMeasurementKey();

        /// <summary>
        /// Turns this description into API search filters for the model; lastMeasurementTime may be
        /// null.
        /// </summary>
        MeasurementFilterAttributes ToMeasurementSearchCriteria(AbstractInspectionPlanModel model, DateTime? lastMeasurementTime);
    }

    /// <summary>
    /// Reference for deviations: the nominal value, or a chosen reference measurement, which needs
    /// HasReferenceMeasurementSelected.
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum ShowDeviationsMode
    {
        DeviationFromNominalValue,

        DeviationFromReferenceMeasurement
    }
}
