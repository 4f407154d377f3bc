/*
 * Exposes a bundle's path-to-items dictionary for enumeration only. It holds the bundle's own
 * dictionary rather than a copy, so items added to the bundle later show up here.
 */
using System.Collections.Generic;
using System.Collections;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData;

public class DataBundlePathValuesView : IEnumerable<KeyValuePair<PathInformation, IList<MeasurementDataItem>>>
{
    private readonly Dictionary<PathInformation, IList<MeasurementDataItem>> _BundleItems;

    internal DataBundlePathValuesView(Dictionary<PathInformation, IList<MeasurementDataItem>> sourceBundleItems)
    {
        this._BundleItems = sourceBundleItems;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<KeyValuePair<PathInformation, IList<MeasurementDataItem>>> GetEnumerator()
    {
        return _BundleItems.GetEnumerator();
    }
}
