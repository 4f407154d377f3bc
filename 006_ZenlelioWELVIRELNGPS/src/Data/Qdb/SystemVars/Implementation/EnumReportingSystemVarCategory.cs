namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    /// <summary>
    /// Category of report system variable
    /// </summary>
    public enum EnumReportingSystemVarCategory
    {
        /// <summary>
        /// Main group of a report system variable.
        /// </summary>
        DataProvider,
        Statistics,
        Localization
    }

    /// <summary>
    /// Subcategory of report sysem variable
    /// </summary>
    public enum EnumReportingSystemVarSubCategory
    {
        // data provider
        MeasurementValue,
        /// <summary>
        /// Subcategories that belong to the data provider category.
        /// </summary>
        Part,
        Characteristic,
        Measurement,

        // statistics
        Statistic,

        // localization
        AdditionalData,

        // search criteria
        SearchCriteria,

        /// <summary>
        /// Subcategories below have no note on their main category.
        /// </summary>
        ReferenceMeasurement,

        /// <summary>
        /// Key figures, such as the KpiType values.
        /// </summary>
        Kpi,

        /// <summary>
        /// Control chart variables.
        /// </summary>
        ControlChart,

        /// <summary>
        /// All system vars which does not belong to one of the other categories.
        /// </summary>
        Misc
    }
}
