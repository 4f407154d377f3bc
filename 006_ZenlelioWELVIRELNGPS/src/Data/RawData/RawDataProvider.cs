/*
 * Specializes the raw-data asset provider for RawDataItem. Each raw-data record becomes one item
 * stamped with its measurement's time, and cached items are rebuilt around the current raw-data
 * information. When an element asks for characteristic data matching favicon.png or favicon.ico,
 * the missing data is replaced by a virtual favicon.png built from the bound entity's icon.
 * Elements nested under a raw-data index filter element take their items from that parent,
 * optionally picked by index, instead of from the base lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataProvider : RawDataAssetProvider<RawDataItem>
{
    private readonly IDataBindingService _DataBindingService;

    public RawDataProvider(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataService rawDataService)
        : base(inspectionPlanLookupService, dataBindingService, measurementService, rawDataService, new RawDataAssetTable<RawDataItem>(), new RawDataAssetCache<RawDataItem>())
    {
        _DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
    }

    protected override IEnumerable<RawDataItem> UpdateCachedRawData(RawDataInformation information, GroupedMeasurement measurement, IEnumerable<RawDataItem> rawDatas)
    {
        // Each cached item's bytes are rewrapped with the new information and the measurement's
        // time, or with no time when the measurement is null.
        return rawDatas.Select((RawDataItem rawData) => new RawDataItem(new Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData(information, rawData.Data), measurement?.Time));
    }

    protected override IReadOnlyCollection<RawDataItem> CreateAssetsFromRawData(Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData data, GroupedMeasurement measurement)
    {
        return new RawDataItem[1]
        {
            new RawDataItem(data, measurement?.Time)
        };
    }

    /// <summary>
    /// Only favicon requests get a fallback; any other missing raw data stays unresolved.
    /// </summary>
    protected override PulledAsset? ProvideMissingRawData(Element.Element element, RawDataAssetConsumerOptions<RawDataItem> options)
    {
        if (IsFaviconData(options))
        {
            return ProvideMissingFavicon(element);
        }

        return null;
    }

    private PulledAsset? ProvideMissingFavicon(IDataBindingSource element)
    {
        // Only the first bound entity is used. If there is none, or it has no characteristic icon
        // at the 96pt size, there is no fallback.
        IInspectionPlanEntity entity = _DataBindingService.GetEntities(element, false).FirstOrDefault();
        CharacteristicImageDescription characteristicImageDescription = entity != null ? InspectionPlanEntityIconHelper.GetCharacteristicIcon(entity, IconSize.Size96pt) : null;
        if (characteristicImageDescription == null)
        {
            return null;
        }

        RawDataItem[] rawDatas = new RawDataItem[1]
        {
            RawDataItem.CreateVirtualItem("favicon.png", "", characteristicImageDescription.MD5, characteristicImageDescription.Data)
        };
        // The asset is tied to the entity's own raw-data target, so it is filed like real raw data
        // for that entity.
        return new PulledAsset(new RawDataInformation(entity.GetRawDataTargetEntity(), 0), rawDatas, 0);
    }

    protected override IReadOnlyList<RawDataItem> GetAssetListInternal(Element.Element element, IRawDataAssetConsumer<RawDataItem> consumer)
    {
        // The nearest parent that filters raw data by index takes over, so the base table is not
        // consulted for such elements.
        if (QdbDataProviderHelper.GetParentElementOfType<IRawDataIndexFilterElement>(element) is IRawDataIndexFilterElement { RawDataItems: var rawDataItems } rawDataIndexFilterElement)
        {
            List<RawDataItem> list = new List<RawDataItem>();
            // A filter parent with no items yields an empty list rather than falling back to the
            // base lookup.
            if (rawDataItems == null)
            {
                return list;
            }

            ICollection<int> rawDataIndexFilter = rawDataIndexFilterElement.GetRawDataIndexFilter(element);
            if (rawDataIndexFilter != null)
            {
                foreach (int item in rawDataIndexFilter)
                {
                    // Indices past the end are skipped. For example, with 3 items the filter {0,
                    // 5, 2} yields items 0 and 2, in filter order.
                    if (item < rawDataItems.Count)
                    {
                        list.Add(rawDataItems[item]);
                    }
                }
            }
            else
            {
                // A null filter means no selection, so every item of the parent is returned.
                list.AddRange(rawDataItems);
            }

            return list;
        }

        return base.GetAssetListInternal(element, consumer);
    }

    private static bool IsFaviconData(RawDataAssetConsumerOptions<RawDataItem> options)
    {
        // This needs a characteristic source and a non-empty condition. favicon.png is checked
        // before favicon.ico, and either match counts.
        if (options.Source.Has(RawDataSourceType.Characteristic) && options.RawDataCondition != null && !options.RawDataCondition.IsEmpty)
        {
            if (options.Matches("favicon.png", null))
            {
                return true;
            }

            return options.Matches("favicon.ico", null);
        }

        return false;
    }
}
