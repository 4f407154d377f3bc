/*
 * Collects measurement data items into a bundle, bucketed by the characteristic path of each
 * item's value, and enumerates them as one flattened sequence across all buckets. AddItem files an
 * item under its path and links the item back to this bundle; Description, the UUID indexer,
 * GetData and the value checks all walk that same flattened sequence. Equality and hashing use
 * only Key, so two bundles with equal keys count as the same in sets and dictionaries whatever
 * items they hold. PathAndValues hands the live bucket dictionary to an enumeration-only view.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData;

public class DataBundle : IEnumerable<MeasurementDataItem>
{
    /// <summary>
    /// One list per distinct characteristic path, created by AddItem the first time that path
    /// appears.
    /// </summary>
    private readonly Dictionary<PathInformation, IList<MeasurementDataItem>> _Items = new Dictionary<PathInformation, IList<MeasurementDataItem>>();

    public DataBundle(object key, object name, Category groupByCategory)
    {
        Key = key;
        Name = name;
        GroupByCategory = groupByCategory;
    }

    public object Key { get; }
    public Category GroupByCategory { get; }
    public object Name { get; }
    public int Index { get; set; }
    public DataGroupingType GroupingType { get; internal set; }
    public bool DataIsGrouped { get; internal set; }
    public GroupedMeasurement[] Measurements { get; set; }
    /// <summary>
    /// Times go into a SortedSet, so duplicate times collapse and the lines come out oldest first.
    /// Items without a time are skipped, and an empty bundle gives an empty string. Each line is
    /// the short date, a space and the long time, both in the current culture.
    /// </summary>
    public string Description
    {
        get
        {
            System.Text.StringBuilder description = new System.Text.StringBuilder();
            SortedSet<DateTime> times = new SortedSet<DateTime>();
            foreach (MeasurementDataItem item in this)
            {
                if (item.Measurement.Time.HasValue)
                {
                    times.Add(item.Measurement.Time.Value);
                }
            }

            foreach (DateTime time in times)
            {
                description.Append(time.ToShortDateString()).Append(" ").Append(time.ToLongTimeString()).AppendLine();
            }

            return description.ToString();
        }
    }


    public DataBundlePathValuesView PathAndValues
    {
        get { return new DataBundlePathValuesView(_Items); }
    }

    /// <summary>
    /// A path with no bucket yields an empty array instead of throwing, so callers can enumerate
    /// the result without a check.
    /// </summary>
    public IEnumerable<MeasurementDataItem> this[PathInformation path]
    {
        get
        {
            IList<MeasurementDataItem>? values;
            if (!_Items.TryGetValue(path, out values))
            {
                return new MeasurementDataItem[0];
            }

            return values;
        }
    }

    /// <summary>
    /// Lazy iterator that scans every item on each enumeration; it can yield several items for one
    /// UUID, one per measurement value.
    /// </summary>
    public IEnumerable<MeasurementDataItem> this[Guid uuid]
    {
        get
        {
            foreach (MeasurementDataItem item in this)
            {
                if (item.Measurement.UUID.Equals(uuid))
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// True as soon as any item has a direct value, or is an aggregated value whose aggregated
    /// count is above zero; the loop stops at the first hit.
    /// </summary>
    public bool HasMeasurementValue()
    {
        bool hasValue = false;
        foreach (MeasurementDataItem item in this)
        {
            if (item.Value.HasValue || (item.IsAggregatedValue && MeasurementAggregationHelper.GetAggregatedValueCount(item.MeasurementValue) > 0))
            {
                hasValue = true;
                break;
            }
        }

        return hasValue;
    }

    public bool HasMeasurementValueCategories()
    {
        return this.Any(i => i.MeasurementValueCategory != null);
    }

    /// <summary>
    /// Null items are ignored. Adding the same item twice stores it twice, and each add overwrites
    /// the item's Bundle with this bundle.
    /// </summary>
    public void AddItem(MeasurementDataItem item)
    {
        if (item != null)
        {
            IList<MeasurementDataItem> items;
            if (!_Items.TryGetValue(item.MeasurementValue.Characteristic.Path, out items))
            {
                _Items[item.MeasurementValue.Characteristic.Path] = items = new List<MeasurementDataItem>();
            }

            items.Add(item);
            item.Bundle = this;
        }
    }

    /// <summary>
    /// Gets the data.
    /// </summary>
    public List<KeyValuePair<string, string>> GetData(MultiCharacteristicConfiguration characteristics)
    {
        List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
        foreach (MeasurementDataItem item in this)
        {
            string displayName;
            // The label depends on grouping. Grouped data or Part grouping gives measurement name
            // plus short characteristic name, for example "M1 (Diameter)". Characteristic grouping
            // gives the measurement name only, and any other grouping gives the short
            // characteristic name. A missing value is written as "-".
            if (this.DataIsGrouped || this.GroupingType == DataGroupingType.Part)
            {
                displayName = item.Measurement.Name + " (" + characteristics.GetShortCharacteristicName(item.MeasurementValue.Characteristic) + ")";
            }
            else if (this.GroupingType == DataGroupingType.Characteristic)
            {
                displayName = item.Measurement.Name;
            }
            else
            {
                displayName = characteristics.GetShortCharacteristicName(item.MeasurementValue.Characteristic);
            }

            data.Add(new KeyValuePair<string, string>(displayName, item.Value.HasValue ? item.Value.ToString() : "-"));
        }

        return data;
    }

    /// <summary>
    /// Compares Key only, matching GetHashCode, so Name, Index and the items play no part.
    /// </summary>
    public override bool Equals(object? obj)
    {
        DataBundle? other = obj as DataBundle;
        return other != null && other.Key.Equals(this.Key);
    }

    public override int GetHashCode()
    {
        return Key.GetHashCode();
    }

    public override string ToString()
    {
        return Convert.ToString(Name);
    }

    /// <summary>
    /// Yields the buckets in the dictionary's order, with items in insertion order within each
    /// path.
    /// </summary>
    public IEnumerator<MeasurementDataItem> GetEnumerator()
    {
        return _Items.Values.SelectMany(v => v).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _Items.Values.SelectMany(v => v).GetEnumerator();
    }
}
