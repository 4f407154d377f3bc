/*
 * Gives MeasurementFilterAttributes value equality so that equal filters find the same entry in a
 * dictionary, as the measurement cache's keys do. Equals compares the scalar fields, the attribute
 * selector, the recursive search-condition tree and the uuid, order and merge arrays. Deep,
 * Statistics, the modification dates and AggregationMeasurements are not compared. GetHashCode
 * uses only LimitResult and PartUuids, which Equals also checks, so equal filters always get equal
 * hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public class MeasurementSearchCriteriaComparer : IEqualityComparer<MeasurementFilterAttributes>
    {
        public static readonly MeasurementSearchCriteriaComparer Default = new MeasurementSearchCriteriaComparer();

        /// <summary>
        /// Both conditions must have the same runtime type, which makes the casts below succeed.
        /// Two distinct instances of any other subtype fall through to false.
        /// </summary>
        private static bool Equals(GenericSearchCondition x, GenericSearchCondition y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null || x.GetType() != y.GetType())
            {
                return false;
            }

            switch (x)
            {
                case GenericSearchAnd xSearchAnd:
                    return Equals(xSearchAnd, (GenericSearchAnd)y);
                case GenericSearchNot xSearchNot:
                    return Equals(xSearchNot, (GenericSearchNot)y);
                case GenericSearchAttributeCondition xSearchAttributeCondition:
                    return Equals(xSearchAttributeCondition, (GenericSearchAttributeCondition)y);
                case GenericSearchFieldCondition xSearchFieldCondition:
                    return Equals(xSearchFieldCondition, (GenericSearchFieldCondition)y);
            }

            return false;
        }

        /// <summary>
        /// Conditions are compared in order, pairwise, so the same conditions listed in a different
        /// order count as unequal. Two null arrays count as equal, but a null array and an empty
        /// array do not.
        /// </summary>
        private static bool Equals(GenericSearchAnd x, GenericSearchAnd y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            if (x.Conditions is null && y.Conditions is null)
            {
                return true;
            }

            if (x.Conditions is null || y.Conditions is null || x.Conditions.Length != y.Conditions.Length)
            {
                return false;
            }

            var result = true;
            // The loop ends at the first mismatch because result is part of its condition.
            for (var i = 0; (i < x.Conditions.Length) && result; ++i)
            {
                result &= Equals(x.Conditions[i], y.Conditions[i]);
            }

            return result;
        }

        private static bool Equals(GenericSearchNot x, GenericSearchNot y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The inner condition goes back through the general overload, so nested trees of any
            // depth are compared recursively.
            return Equals(x.Condition, y.Condition);
        }

        private static bool Equals(GenericSearchAttributeCondition x, GenericSearchAttributeCondition y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Value == y.Value && x.Attribute == y.Attribute && x.Operation == y.Operation;
        }

        private static bool Equals(GenericSearchFieldCondition x, GenericSearchFieldCondition y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Value == y.Value && x.FieldName == y.FieldName && x.Operation == y.Operation;
        }

        /// <summary>
        /// When AllAttributesSpecified is set, only AllAttributes is compared. Otherwise the lists
        /// are compared as sets, ignoring order and duplicates: [1, 2, 2] equals [2, 1].
        /// </summary>
        private static bool Equals(AttributeSelector x, AttributeSelector y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            if (x.AllAttributesSpecified != y.AllAttributesSpecified)
            {
                return false;
            }

            return x.AllAttributesSpecified
                ? x.AllAttributes == y.AllAttributes
                : new HashSet<ushort>(x.Attributes).SetEquals(y.Attributes);
        }

        /// <summary>
        /// Both sequences null counts as equal and only one null as unequal. Otherwise
        /// SequenceEqual checks length and order, so null and an empty array differ.
        /// </summary>
        private static bool AreSequencesEqualOrNull<T>(IEnumerable<T> sequence1, IEnumerable<T> sequence2)
        {
            if (sequence1 is null || sequence2 is null)
            {
                return sequence1 is null && sequence2 is null;
            }

            return sequence1.SequenceEqual(sequence2);
        }

        /// <summary>
        /// Same null rules, with element equality delegated to the given comparer; it is used for
        /// OrderBy.
        /// </summary>
        private static bool AreSequencesEqualOrNull<T>(IEnumerable<T> sequence1, IEnumerable<T> sequence2, IEqualityComparer<T> comparer)
        {
            if (sequence1 is null || sequence2 is null)
            {
                return sequence1 is null && sequence2 is null;
            }

            return sequence1.SequenceEqual(sequence2, comparer);
        }

        #region IEqualityComparer<SearchCriteria> implementation
        public bool Equals(MeasurementFilterAttributes x, MeasurementFilterAttributes y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The scalar fields come first, so the && chain stops before the costlier tree and
            // sequence comparisons when a scalar differs.
            return x.LimitResult == y.LimitResult &&
                      x.MergeCondition == y.MergeCondition &&
                      x.MergeMasterPart == y.MergeMasterPart &&
                      Equals(x.RequestedMeasurementAttributes, y.RequestedMeasurementAttributes) &&
                      Equals(x.SearchCondition, y.SearchCondition) &&
                      AreSequencesEqualOrNull(x.PartUuids, y.PartUuids) &&
                      AreSequencesEqualOrNull(x.MeasurementUuids, y.MeasurementUuids) &&
                      AreSequencesEqualOrNull(x.OrderBy, y.OrderBy, Common.OrderComparer.Default) &&
                      AreSequencesEqualOrNull(x.MergeAttributes, y.MergeAttributes);
        }

        /// <summary>
        /// criteria must not be null. Because XOR ignores order, a uuid listed twice cancels out:
        /// [a, a] hashes like an empty list. Such keys share a bucket, and Equals still tells them
        /// apart.
        /// </summary>
        public int GetHashCode(MeasurementFilterAttributes criteria)
        {
            var result = criteria.LimitResult.GetHashCode();
            if (criteria.PartUuids != null)
            {
                for (var i = 0; i < criteria.PartUuids.Length; ++i)
                {
                    result ^= criteria.PartUuids[i].GetHashCode();
                }
            }

            return result;
        }
        #endregion
    }
}
