/*
 * Two raw-data infos are equal when their targets match under the target comparer and their keys
 * are equal. The hash XORs the same two parts, which keeps it consistent with Equals.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataInformationComparer : IEqualityComparer<RawDataInformation>
{
    public static RawDataInformationComparer Default { get; } = new();

    public bool Equals(RawDataInformation x, RawDataInformation y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x is null || y is null)
        {
            return false;
        }

        return RawDataTargetEntityComparer.Default.Equals(x.Target, y.Target) && x.Key == y.Key;
    }

    public int GetHashCode(RawDataInformation obj)
    {
        return obj.Key.GetHashCode() ^ RawDataTargetEntityComparer.Default.GetHashCode(obj.Target);
    }
}
