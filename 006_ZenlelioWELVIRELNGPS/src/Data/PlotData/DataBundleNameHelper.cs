/*
 * Builds the x-axis label for one data bundle. DataBundleNameInterpreter first settles the
 * effective appearance, then routes by grouping. Numbered gives the one-based index. Measurement,
 * value and grouped-search bundles go through the attribute definition of the group-by key:
 * date-time attributes are formatted as dates, and DayOfWeek keys become day names. Characteristic
 * and part bundles get their path shortened relative to the common parent path. Whenever a branch
 * cannot decide, the bundle's Name as a string is used, and any exception is swallowed so the
 * method returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using WellKnownKeys = Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownKeys;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData;

public static class DataBundleNameHelper
{
    public static string DataBundleNameInterpreter(IMeasurementService measurementService, Configuration? configuration, PlotData plotData, DataBundle bundle, XAxisTextAppearance appearance)
    {
        try
        {
            if (bundle == null)
            {
                return string.Empty;
            }

            // In grouped mode Numbered is replaced by ShortText, so grouped bundles never get
            // index labels.
            XAxisTextAppearance xAxisTextAppearance = plotData.SearchCriteria.Settings.GroupType ==
                                                      MeasurementCriteriaGroupType.Grouped &&
                                                      appearance == XAxisTextAppearance.Numbered
                                                          ? XAxisTextAppearance.ShortText
                                                          : appearance;

            if (xAxisTextAppearance == XAxisTextAppearance.Numbered)
            {
                // Index 0 gives "1".
                return (bundle.Index + 1).ToString();
            }

            string? defaultBundleName = Convert.ToString(bundle.Name);

            // A grouped search takes this branch whatever the bundle's own grouping type is, so
            // grouped characteristic bundles are named by measurement too.
            if (bundle.GroupingType == DataGroupingType.Measurement ||
                bundle.GroupingType == DataGroupingType.Value ||
                plotData.SearchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped)
            {
                return GetNameForBundleByMeasurement(measurementService, configuration, plotData, bundle, xAxisTextAppearance, defaultBundleName);
            }

            if (bundle.GroupingType == DataGroupingType.Characteristic ||
                bundle.GroupingType == DataGroupingType.Part)
            {
                return GetNameForBundleByCharacteristicOrPart(plotData, bundle, xAxisTextAppearance, defaultBundleName);
            }

            return defaultBundleName;
        }
        catch
        {
            // ignored
        }

        // Reached only when an exception was caught above.
        return "";
    }

    /// <summary>
    /// Falls back to the default name when the key is null, there is no configuration, or the
    /// group-by key does not resolve to an AttributeDefinition. For date-time attributes a null
    /// from the formatter means the key kind was not handled, so the DayOfWeek check still runs.
    /// </summary>
    private static string? GetNameForBundleByMeasurement(IMeasurementService measurementService, Configuration? configuration, PlotData plotData, DataBundle bundle, XAxisTextAppearance xAxisTextAppearance, string? defaultBundleName)
    {
        if (bundle.Key == null)
        {
            return defaultBundleName;
        }

        ushort groupByKey = GetGroupByKey(plotData);

        AttributeDefinition? definition = configuration?.GetDefinition(groupByKey) as AttributeDefinition;
        if (definition == null)
        {
            return defaultBundleName;
        }

        if (definition.Type == AttributeType.DateTime)
        {
            string? result = GetDateTimeDisplayString(measurementService, plotData, bundle, xAxisTextAppearance, defaultBundleName);

            if (result != null)
            {
                return result;
            }
        }

        if (bundle.Key is DayOfWeek)
        {
            DayOfWeek dow = (DayOfWeek)bundle.Key;
            return GetDayOfWeekName(dow, xAxisTextAppearance);
        }

        return defaultBundleName;
    }

    /// <summary>
    /// Starts from the measurement time key. Active aggregation keeps it; ByAttribute takes the
    /// attribute of the attribute condition; LastN takes the effective primary measurement key when
    /// one exists. In grouped mode an explicit GroupBy overrides all of these, aggregation
    /// included.
    /// </summary>
    private static ushort GetGroupByKey(PlotData plotData)
    {
        ushort groupByKey = WellKnownKeys.Measurement.Time;

        if (plotData.AggregationMeasurementsSettings.IsActive)
        {
            groupByKey = WellKnownKeys.Measurement.Time;
        }
        else if (plotData.SearchCriteria.SearchStrategy == MeasurementSearchCriteria.MeasurementSearchStrategy.ByAttribute)
        {
            groupByKey = plotData.SearchCriteria.SpecificSelection.SpecificAttributeConditionSearch.Definition.Key;
        }
        else if (plotData.SearchCriteria.SearchStrategy == MeasurementSearchCriteria.MeasurementSearchStrategy.LastN)
        {
            ushort? key = plotData.SearchCriteria.GetEffectivePrimaryMeasurementKey();
            if (key.HasValue)
            {
                groupByKey = key.Value;
            }
        }

        if (plotData.SearchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped)
        {
            if (plotData.SearchCriteria.Settings.GroupBy.HasValue)
            {
                groupByKey = plotData.SearchCriteria.Settings.GroupBy.Value;
            }
        }

        return groupByKey;
    }

    /// <summary>
    /// Returns null for key types it does not handle, and for int keys in grouped mode, so the
    /// caller can go on to its other checks.
    /// </summary>
    private static string? GetDateTimeDisplayString(IMeasurementService measurementService, PlotData plotData, DataBundle bundle, XAxisTextAppearance xAxisTextAppearance, string? defaultBundleName)
    {
        switch (bundle.Key)
        {
            case DateTime key:
                // The grouping time span is passed only in grouped mode; otherwise the date is
                // formatted without a range.
                return QdbDataProviderHelper.GetDateTimeDisplayString(plotData.SearchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped
                    ? plotData.SearchCriteria.Settings.GroupByTimeSpan
                    : null, key, xAxisTextAppearance);

            // A Guid key is treated as a measurement UUID. An unknown measurement, or one without
            // a time, falls back to the default name.
            case Guid key:
                Measurement? measurement = measurementService[key];

                if (measurement == null || !measurement.Time.HasValue)
                {
                    return defaultBundleName;
                }

                DateTimeRange? range = plotData.SearchCriteria.Settings.GroupType == MeasurementCriteriaGroupType.Grouped
                    ? plotData.SearchCriteria.Settings.GroupByTimeSpan
                    : null;

                // With aggregation active, a catalog entry stored on the measurement under key 100
                // supplies the aggregation interval, and that replaces any grouping range.
                if (plotData.AggregationMeasurementsSettings.IsActive)
                {
                    CatalogEntry? configuredInterval = measurement.GetValue(100) as CatalogEntry;
                    if (configuredInterval != null)
                    {
                        range = DateTimeRange.GetFromAggregationInterval((Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries.Measurement.AggregationInterval)(ushort)configuredInterval.Key);
                    }
                }

                return QdbDataProviderHelper.GetDateTimeDisplayString(range, measurement.Time.Value, xAxisTextAppearance);

            // For int keys outside grouped mode, the distinct times of the bundle's measurements
            // are collected and the earliest one is formatted. " *" marks that more than one
            // distinct time was present; for example, measurements at 10:00 and 11:00 give the
            // 10:00 label plus " *".
            case int:
                if (plotData.SearchCriteria.Settings.GroupType != MeasurementCriteriaGroupType.Grouped)
                {
                    HashSet<DateTime> measTimeList = new HashSet<DateTime>();

                    bundle.Measurements.Where(measurement => measurement.Time.HasValue).ForEach(measurement => measTimeList.Add(measurement.Time.Value));
                    if (measTimeList.IsEmpty())
                    {
                        return defaultBundleName;
                    }

                    string name = QdbDataProviderHelper.GetDateTimeDisplayString(null, measTimeList.OrderBy(x => x).First(), xAxisTextAppearance);

                    if (measTimeList.IsMultiple())
                    {
                        return name + " *";
                    }

                    return name;
                }

                // Grouped int keys fall through to null.
                break;
        }

        return null;
    }

    /// <summary>
    /// ShortText gives the abbreviated day name, LongText the full name, and any other appearance
    /// the shortest name, all in the current UI culture.
    /// </summary>
    private static string GetDayOfWeekName(DayOfWeek dow, XAxisTextAppearance xAxisTextAppearance)
    {
        switch (xAxisTextAppearance)
        {
            case XAxisTextAppearance.ShortText:
                return CultureInfo.CurrentUICulture.DateTimeFormat.GetAbbreviatedDayName(dow);
            case XAxisTextAppearance.LongText:
                return CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(dow);
            default:
                return CultureInfo.CurrentUICulture.DateTimeFormat.GetShortestDayName(dow);
        }
    }

    /// <summary>
    /// Only PathInformation keys are shortened. LongText returns the full path, and appearances
    /// other than ShortText return the default name.
    /// </summary>
    private static string? GetNameForBundleByCharacteristicOrPart(PlotData plotData, DataBundle bundle, XAxisTextAppearance xAxisTextAppearance, string? defaultBundleName)
    {
        PathInformation? charPath = bundle.Key as PathInformation;

        if (charPath == null)
        {
            return defaultBundleName;
        }

        if (xAxisTextAppearance == XAxisTextAppearance.LongText)
        {
            return charPath.ToString();
        }

        if (xAxisTextAppearance != XAxisTextAppearance.ShortText)
        {
            return defaultBundleName;
        }

        PathInformation? commonPath = plotData.Characteristics.CommonParentPath;
        if (commonPath == null)
        {
            return defaultBundleName;
        }

        // For part bundles, a common path that ends at a characteristic is raised to its parent
        // part, so the relative path is taken from a part.
        if (bundle.GroupingType == DataGroupingType.Part && commonPath.Type == InspectionPlanEntity.Characteristic)
        {
            commonPath = commonPath.ParentPartPath;
        }

        // When the bundle's path is the common path itself, only its last name is shown.
        if (commonPath == charPath)
        {
            return charPath.Name;
        }

        PathInformation relativeCharPath = charPath.RelativeTo(commonPath);

        return GetCharBundleName(relativeCharPath);
    }

    /// <summary>
    /// Shows the relative path without its root. When it has exactly two segments and the second
    /// starts with the first, only the second is shown; for example, "Hole1" / "Hole1.X" becomes
    /// "Hole1.X".
    /// </summary>
    private static string GetCharBundleName(PathInformation relativeCharPath)
    {
        string relativeCharPathNew = relativeCharPath.ToStringWithoutRoot();
        if (relativeCharPath.Count == 2 && relativeCharPath[1].Value.StartsWith(relativeCharPath[0].Value))
        {
            relativeCharPathNew = relativeCharPath[1].ToString();
        }

        return relativeCharPathNew;
    }
}
