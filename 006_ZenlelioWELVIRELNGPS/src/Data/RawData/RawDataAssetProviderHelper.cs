/*
 * Works out characteristic and measurement UUIDs from raw-data targets, and collects the page
 * elements that raw-data asset providers care about. Update passes its single provider to
 * GetAssetElementsForPage and then hands the result back to that provider's own Update. The scan
 * covers the page's elements and, when the page uses a master page, the master page's elements
 * too. An element is kept when any provider claims the element itself or any of its system
 * variables. Its variable array holds only the variables that some provider accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public static class RawDataAssetProviderHelper
{
    /// <summary>
    /// Part and Characteristic fill the first slot and Measurement fills the second, with
    /// Guid.Parse throwing on a malformed string. Value splits a stored pair into both UUIDs. A
    /// failed split or any other entity type gives (null, null).
    /// </summary>
    public static (Guid? CharacteristicUuid, Guid? MeasurementUuid) GetUuids(RawDataTargetEntity target)
    {
        return target.Entity switch
        {
            RawDataEntity.Part or RawDataEntity.Characteristic => (Guid.Parse(target.Uuid), null),
            RawDataEntity.Measurement => (null, Guid.Parse(target.Uuid)),
            RawDataEntity.Value => StringUuidTools.TrySplitStringUuidPair(target.Uuid, out ValueRawDataIdentifier result) ? (result.CharacteristicUuid, result.MeasurementUuid) : (null, null),
            _ => (null, null)
        };
    }

    internal static void Update(this IRawDataAssetProvider assetProvider, Page page, RequestDataMode requestDataMode)
    {
        IReadOnlyList<(Element.Element Element, Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar[] Variables)> assetElementsForPage = GetAssetElementsForPage(page, requestDataMode, new[] { assetProvider });
        assetProvider.Update(page, requestDataMode, assetElementsForPage);
    }

    internal static IReadOnlyList<(Element.Element Element, Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar[] Variables)> GetAssetElementsForPage(Page page, RequestDataMode requestDataMode, IRawDataAssetProvider[] assetProviders)
    {
        List<(Element.Element Element, Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar[] Variables)> result = new();
        IList<Element.Element> source = Globals.ElementFinder.FindAll(page, true);
        IEnumerable<Element.Element> second = (page.UseMasterPage ? Globals.ElementFinder.FindAll(page.Report.MasterPage, true) : Enumerable.Empty<Element.Element>());
        using IEnumerator<Element.Element> enumerator = source.Union(second).GetEnumerator();
        while (enumerator.MoveNext())
        {
            Element.Element element = enumerator.Current;
            Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar[] array = SystemVariables.SystemVarHelper.GetVariables(element).Where((Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVar variable) => assetProviders.Any((IRawDataAssetProvider p) => p.IsAssetVariable(variable, requestDataMode))).ToArray();
            // An element with no matching variables still qualifies if a provider claims it, and
            // then it carries an empty array.
            if (assetProviders.Any((IRawDataAssetProvider p) => p.IsAssetElement(element, requestDataMode)) || array.Length != 0)
            {
                result.Add((element, array));
            }
        }

        return result;
    }
}
