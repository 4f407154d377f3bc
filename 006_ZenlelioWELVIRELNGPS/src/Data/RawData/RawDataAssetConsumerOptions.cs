using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataAssetConsumerOptions<TItem> where TItem : class
{
    /// <summary>
    /// Flags value; Matches(RawDataEntity) tests single bits of it, so the default of no flags
    /// matches no entity.
    /// </summary>
    public RawDataSourceType Source { get; set; }

    /// <summary>
    /// gets or sets the request mode for measurement and value raw data endpoints (automatic, update, complete or none)
    /// </summary>
    public RequestDataMode RequestMode { get; set; } = RequestDataMode.Update;

    /// <summary>
    /// limits the maximum amount of raw data to be processed (null, 0 or negative values use remote API default which is currently 5)
    /// </summary>
    public int? Limit { get; set; }

    /// <summary>
    /// narrows raw data down to a specific file
    /// </summary>
    public IRawDataCondition RawDataCondition { get; set; }

    /// <summary>
    /// filter to limit values available on data source (applies after value query mode)
    /// </summary>
    public Predicate<TItem> Filter { get; set; }

    /// <summary>
    /// sorting to sort values available on data source (applies after filter expression)
    /// </summary>
    public Func<TItem, IComparable> Sorting { get; set; }

    /// <summary>
    /// sorting direction to sort values available on data source (applies after sorting expression)
    /// </summary>
    public ListSortDirection SortDirection { get; set; }

    /// <summary>
    /// type of measurement data to use (e.g evaluated or actual)
    /// </summary>
    public DataSourceType MeasurementDataSourceType { get; set; }

    public bool Matches(string name, string mimetype)
    {
        // Without a condition every name and mimetype matches.
        return RawDataCondition?.Matches(name, mimetype) ?? true;
    }

    public bool Matches(RawDataEntity entity)
    {
        // True when the Source flag for the entity kind is set, e.g. Source = Part | Value matches
        // Part and Value only.
        return entity switch
        {
            RawDataEntity.Part => (Source & RawDataSourceType.Part) != 0,
            RawDataEntity.Characteristic => (Source & RawDataSourceType.Characteristic) != 0,
            RawDataEntity.Measurement => (Source & RawDataSourceType.Measurement) != 0,
            RawDataEntity.Value => (Source & RawDataSourceType.Value) != 0,
            _ => throw new ArgumentOutOfRangeException(nameof(entity), entity, null)
        };
    }
}
