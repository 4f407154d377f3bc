/*
 * Identifies inherited data by a multi-characteristic type, an optional referenced page and a list
 * of data names, with equality that treats the names as a set. GetHashCode and Equals agree by
 * ignoring name order, so values work as dictionary or set keys. Equals checks type and page
 * first, then the name lists.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    public struct InheritedDataName
    {
        public InheritedDataName(MultiCharacteristicType multiType, IReadOnlyList<DataName> dataNames, PageID? referencedPage)
        {
            this.MultiType = multiType;
            this.DataNames = dataNames;
            this.ReferencedPage = referencedPage;
        }

        public MultiCharacteristicType MultiType { get; }

        public IReadOnlyList<DataName> DataNames { get; }

        public PageID? ReferencedPage { get; }

        public override int GetHashCode()
        {
            // A null ReferencedPage leaves the hash unchanged, so only MultiType and the names
            // contribute.
            int hashCode = (int)this.MultiType;

            if (this.ReferencedPage != null)
            {
                hashCode ^= this.ReferencedPage.Value.GetHashCode();
            }

            // we take the distinct names for calculating the hash code, matching the set comparison,
            // but we have to make a full comparison in the Equals-Method
            // because different DataNames could have the same HashCode
            foreach (DataName dataName in this.DataNames.Distinct())
            {
                // XOR does not depend on order, so names a,b and b,a give the same hash.
                hashCode ^= dataName.GetHashCode();
            }

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InheritedDataName))
                return false;

            return this.Equals((InheritedDataName)obj);
        }

        public bool Equals(InheritedDataName other)
        {
            if (other.MultiType != this.MultiType ||
                other.ReferencedPage != this.ReferencedPage)
            {
                return false;
            }

            // The same list instance needs no element comparison.
            if (ReferenceEquals(this.DataNames, other.DataNames)) return true;

            // Differing counts return false even when the sets match, so [a,a] and [a] are
            // unequal.
            if (this.DataNames.Count != other.DataNames.Count)
            {
                return false;
            }

            if (this.DataNames.Count == 1)
            {
                return this.DataNames[0].Equals(other.DataNames[0]);
            }
            else if (this.DataNames.Count <= 10)
            {
                // Short lists are first compared by position, which avoids building a HashSet when
                // the order matches. The first mismatch falls back to a set comparison, so [a,b]
                // still equals [b,a].
                for (int i = 0; i < this.DataNames.Count; i++)
                {
                    if (this.DataNames[i] != other.DataNames[i])
                    {
                        return new HashSet<DataName>(this.DataNames).SetEquals(other.DataNames);
                    }
                }

                return true;
            }
            else
            {
                // compare both DataName lists as sets
                return new HashSet<DataName>(this.DataNames).SetEquals(other.DataNames);
            }
        }

        public static bool operator ==(InheritedDataName item1, InheritedDataName item2)
        {
            // A struct cannot be null, so the operator calls the typed Equals directly.
            return item1.Equals(item2);
        }

        public static bool operator !=(InheritedDataName item1, InheritedDataName item2)
        {
            return !(item1 == item2);
        }
    }
}
