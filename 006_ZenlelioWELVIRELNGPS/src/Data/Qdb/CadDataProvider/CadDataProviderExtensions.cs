/*
 * Calls the CAD provider only for elements whose SupportsCadLocations is true; every other element
 * gets a shared empty array, so callers never need a null check.
 */
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;

public static class CadDataProviderExtensions
{
    /// <summary>
    /// A single zero-length array returned to every caller, so nothing is allocated per call.
    /// </summary>
    private static readonly CadLocation[] EmptyCadLocationList = [];

    public static CadLocation[] GetElementCadLocations(this ICadDataProvider dataProvider, Element.Element element)
    {
        if (element.SupportsCadLocations)
        {
            return dataProvider.GetCadLocations(element);
        }

        return EmptyCadLocationList;
    }

    public static CadLocation[] GetElementCadDrawingTargets(this ICadDataProvider dataProvider, Element.Element element)
    {
        if (element.SupportsCadLocations)
        {
            return dataProvider.GetCadDrawingTargets(element);
        }

        return EmptyCadLocationList;
    }
}
