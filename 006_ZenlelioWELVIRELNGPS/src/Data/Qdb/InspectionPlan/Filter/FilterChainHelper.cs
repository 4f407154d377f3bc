/*
 * Turns an attribute condition into a list of filter chains that can be evaluated against
 * attribute collections. BuildAttributeConditionFilterChain is the only entry point. It routes
 * catalog attributes through catalog-key matching, and other attributes through
 * CreateAttributeFilter, which branches on the attribute type. Numeric and date values are parsed
 * into doubles (dates as ticks) and wrapped in entries whose predicates call Evaluate. Negating
 * operations (Unequal, NotContains) are expressed either by wrapping an OR chain in a
 * NotFilterChain or inside Evaluate itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    public static class FilterChainHelper
    {
        public static IList<FilterChain<T>> BuildAttributeConditionFilterChain<T>(AttributeConditionDescription cond)
            where T : IAttributeCollection
        {
            IList<FilterChain<T>> resultList = new List<FilterChain<T>>();
            // A null condition or definition yields an empty list rather than an exception. Any
            // exception while building is swallowed, and the list as built so far is returned.
            if (cond != null && cond.Definition != null)
            {
                try
                {
                    switch (cond.Definition)
                    {
                        case CatalogAttributeDefinition _:
                        {
                            // Each parsed catalog key becomes one entry, and the entries are ORed,
                            // so a row matches if its catalog key equals any listed key. If no
                            // value parses, the OR chain has no entries.
                            FilterChain<T> filterChain = new OrFilterChain<T>(GetCatalogAttributeFilterChainEntries<T>(cond));
                            // Negation is applied to the whole OR chain, so Unequal with keys 1
                            // and 2 keeps rows whose key is neither 1 nor 2.
                            if (cond.Operation == Operation.Unequal || cond.Operation == Operation.NotContains)
                            {
                                filterChain = new NotFilterChain<T>(filterChain);
                            }

                            resultList.Add(filterChain);
                            break;
                        }
                        // The catalog case is checked before this one, so only non-catalog
                        // attribute definitions reach CreateAttributeFilter.
                        case AttributeDefinition _:
                            // Replaces the list instead of appending, since the catalog case and
                            // this case are exclusive.
                            resultList = CreateAttributeFilter<T>(cond);
                            break;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return resultList;
        }

        private static IList<FilterChain<T>> CreateAttributeFilter<T>(AttributeConditionDescription condition) where T : IAttributeCollection
        {
            List<FilterChain<T>> result = new List<FilterChain<T>>();
            // The cast relies on the caller having matched AttributeDefinition. Attribute types
            // not listed below leave the result empty.
            switch (((AttributeDefinition)condition.Definition).Type)
            {
                case AttributeType.DateTime:
                    // With a special operation, the raw condition value goes to a string entry and
                    // no date parsing is attempted.
                    if (condition.SpecialOperation != DataService.Rest.SpecialOperation.None)
                    {
                        result.Add(new AttributeStringFilterChainEntity<T>(condition.Value, condition.Operation, condition.Definition.Key));
                        break;
                    }

                    // Each value is parsed with DateTime.TryParse using the current culture and
                    // stored as ticks. Evaluate converts DateTime attribute values to ticks too,
                    // so both sides compare on the same scale.
                    if (TryParseDateTimeConditionValues(condition, out var conditionValues))
                    {
                        // GetNumberAttributeFilterChainEntries returns null when there are no
                        // values, and AddIfNotNull then leaves the result empty.
                        result.AddIfNotNull(GetNumberAttributeFilterChainEntries<T>(condition.Operation, condition.Definition.Key, conditionValues));
                        break;
                    }

                    // A value that fails to parse produces a NoMatchFilterChain rather than an
                    // empty list.
                    result.Add(new NoMatchFilterChain<T>());
                    
                    break;
                case AttributeType.AlphaNumeric:
                {
                    switch (condition.Operation)
                    {
                        case Operation.Contains:
                        {
                            // Each condition value becomes a Like entry, and the entries are ORed,
                            // so a string matching any one value passes.
                            var catalogEntryFilterChainEntries = condition.GetConditionValues()
                                .Select(str => (FilterChain<T>)new AttributeStringFilterChainEntity<T>(str, Operation.Like, condition.Definition.Key));
                            result.Add(new OrFilterChain<T>(catalogEntryFilterChainEntries));
                            break;
                        }
                        case Operation.NotContains:
                        {
                            var catalogEntryFilterChainEntriesList = new List<FilterChain<T>>();
                            foreach (var str in condition.GetConditionValues())
                            {
                                catalogEntryFilterChainEntriesList.Add(new AttributeStringFilterChainEntity<T>(str,
                                    Operation.Like, condition.Definition.Key));
                            }

                            // Same Like entries as Contains, ORed and then negated, so a string
                            // passes only if it matches none of the values.
                            result.Add(new NotFilterChain<T>(
                                new OrFilterChain<T>(catalogEntryFilterChainEntriesList)));

                            break;
                        }
                        default:
                            // Other operations pass the single raw Value and the operation through
                            // unchanged to the string entry.
                            result.Add(new AttributeStringFilterChainEntity<T>(condition.Value, condition.Operation, condition.Definition.Key));
                            break;
                    }
                    break;
                }
                case AttributeType.Integer:
                case AttributeType.Float:
                    if (condition.SpecialOperation != DataService.Rest.SpecialOperation.None)
                    {
                        result.Add(new AttributeStringFilterChainEntity<T>(condition.Value, condition.Operation, condition.Definition.Key));
                        break;
                    }
                    // Parsing uses the invariant culture, so "1.5" parses and "1,5" fails. One bad
                    // value rejects the whole list.
                    if (TryParseDoubleConditionValues(condition, out var conditionValues2))
                    {
                        result.AddIfNotNull(GetNumberAttributeFilterChainEntries<T>(condition.Operation, condition.Definition.Key, conditionValues2));
                        break;
                    }

                    result.Add(new NoMatchFilterChain<T>());
                    break;
            }
            return result;
        }

        /// <summary>
        /// All or nothing: the first value that fails to parse makes the result empty and the
        /// return false, discarding values parsed so far.
        /// </summary>
        private static bool TryParseDoubleConditionValues(ConditionDescription condition, out IReadOnlyList<double> result)
        {
            var doubleValues = new List<double>();
            foreach (string conditionValue in condition.GetConditionValues())
            {
                if (!double.TryParse(conditionValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    result = Array.Empty<double>();
                    return false;
                }

                doubleValues.Add(value);
            }

            result = doubleValues;
            return true;
        }
        
        private static bool TryParseDateTimeConditionValues(ConditionDescription condition, out IReadOnlyList<double> result)
        {
            var doubleValues = new List<double>();
            foreach (string conditionValue in condition.GetConditionValues())
            {
                if (!DateTime.TryParse(conditionValue, out var conditionDateTime))
                {
                    result = Array.Empty<double>();
                    return false;
                }

                doubleValues.Add(conditionDateTime.Ticks);
            }

            result = doubleValues;
            return true;
        }

        /// <summary>
        /// Builds a numeric predicate from the parsed values, choosing the shape by how many values
        /// there are.
        /// </summary>
        private static FilterChain<T> GetNumberAttributeFilterChainEntries<T>(Operation operation, ushort key, IReadOnlyList<double> values)
            where T : IAttributeCollection
        {
            switch (values.Count)
            {
                // With several values, each becomes an equality test and the tests are ORed. The
                // negating operations wrap the OR in NotFilterChain, and any other operation
                // matches by equality.
                case > 1:
                {
                    OrFilterChain<T> orFilterChain = new OrFilterChain<T>();
                    foreach (var value in values)
                    {
                        orFilterChain.Entries.Add(new AttributeFilterChainEntity<T>((value1, targetValue) =>
                        {
                            return Evaluate(Operation.Equal, value1.Value, targetValue.Value);
                        }, new AttributeValue(key, value)));
                    }

                    if (operation == Operation.NotContains || operation == Operation.Unequal)
                    {
                        return new NotFilterChain<T>(orFilterChain);
                    }

                    return orFilterChain;
                }
                case 1:
                    // A single value keeps the requested operation. For example, Greater with 5
                    // passes an attribute value of 7, because Evaluate(Greater, 7, 5) is true.
                    return new AttributeFilterChainEntity<T>((value, targetValue) =>
                    {
                        return Evaluate(operation, value.Value, targetValue.Value);
                    }, new AttributeValue(key, values[0]));
                // Zero values yield null, which callers drop through AddIfNotNull.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Compares v1 (the attribute's value) against v2 (the stored condition value) as doubles,
        /// with the tolerance 1E-12 passed to DoubleCompareExtensions.
        /// </summary>
        private static bool Evaluate(Operation operation, object v1, object v2)
        {
            bool result = false;
            if (TryConvertToDouble(v1, out var a) && TryConvertToDouble(v2, out var b))
            {
                switch (operation)
                {
                    case Operation.Greater:
                        result = DoubleCompareExtensions.IsGreaterThan(a, b, 1E-12);
                        break;
                    case Operation.GreaterOrEqual:
                        result = DoubleCompareExtensions.IsGreaterThanOrEqualTo(a, b, 1E-12);
                        break;
                    case Operation.Less:
                        result = DoubleCompareExtensions.IsLessThan(a, b, 1E-12);
                        break;
                    case Operation.LessOrEqual:
                        result = DoubleCompareExtensions.IsLessThanOrEqualTo(a, b, 1E-12);
                        break;
                    case Operation.Unequal:
                    case Operation.NotContains:
                        result = !DoubleCompareExtensions.IsEqualTo(a, b, 1E-12);
                        break;
                    // Equal and any operation not listed fall back to the equality test.
                    default:
                        result = DoubleCompareExtensions.IsEqualTo(a, b, 1E-12);
                        break;
                }
            }
            else if (operation == Operation.NotContains || operation == Operation.Unequal)
            {
                // If either side cannot be converted, only a negating operation can succeed, and
                // then only when at least one side is non-null. Null against null gives false.
                result = v1 != null || v2 != null;
            }

            return result;
        }

        private static bool TryConvertToDouble(object value, out double result)
        {
            if (value == null)
            {
                result = 0.0;
                return false;
            }

            if (value is DateTime dateTimeValue)
            {
                result = dateTimeValue.Ticks;
                return true;
            }

            if (value is CatalogEntry catalogEntry)
            {
                result = catalogEntry.Key;
                return true;
            }
            
            try
            {
                result = Convert.ToDouble(value);
            }
            catch
            {
                result = 0.0;
                return false;
            }

            return true;
        }

        private static IEnumerable<FilterChain<T>> GetCatalogAttributeFilterChainEntries<T>(AttributeConditionDescription cond)
            where T : IAttributeCollection
        {
            List<FilterChain<T>> list = new List<FilterChain<T>>();
            // Both emptiness special operations produce one entry whose target value is null. The
            // predicate then inspects only the row's own value.
            switch (cond.SpecialOperation)
            {
                case DataService.Rest.SpecialOperation.EmptyOrNull:
                case DataService.Rest.SpecialOperation.NotEmptyOrNotNull:
                {
                    list.Add(new AttributeFilterChainEntity<T>(HandleSpecialOperationsCatalogAttributeFilter,
                        new AttributeValue(cond.Definition.Key, null)));
                    break;
                }
                default:
                    foreach (var conditionValue in cond.GetConditionValues())
                    {
                        // Values that do not parse as short are skipped silently instead of
                        // failing the condition.
                        if (short.TryParse(conditionValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var entryKey))
                        {
                            var attributeValueEntry = new CatalogEntry {Key = entryKey};
                            list.Add(new AttributeFilterChainEntity<T>(
                                HandleCatalogAttributeFilter,
                                new AttributeValue(cond.Definition.Key, attributeValueEntry)));
                        }
                    }

                    break;
            }
            return list;
        }

        /// <summary>
        /// Passes when the row has no value or when its value converts to catalog key 0. Any other
        /// key, or a value that cannot be converted, fails.
        /// </summary>
        private static bool HandleSpecialOperationsCatalogAttributeFilter(AttributeValue value, AttributeValue targetValue)
        {
            if (value.Value == null)
            {
                return true;
            }


            var convertToCatalogEntryKey = ConvertToCatalogEntryKey(value);
            if (convertToCatalogEntryKey.HasValue)
            {
                return convertToCatalogEntryKey == 0 && convertToCatalogEntryKey.Value == 0;
            }

            return false;
        }

        private static bool HandleCatalogAttributeFilter(AttributeValue value, AttributeValue targetValue)
        {
            var convertToCatalogEntryKey = ConvertToCatalogEntryKey(value);
            if (!convertToCatalogEntryKey.HasValue)
            {
                return false;
            }

            // If the target is not a CatalogEntry, the right side is null and the comparison is
            // false.
            return convertToCatalogEntryKey == ((targetValue.Value as CatalogEntry)?.Key ?? ((int?)null));
        }

        /// <summary>
        /// Accepts a CatalogEntry, an int, an integer string parsed with the invariant culture, or
        /// a whole-number double. For example, 4.0 gives 4, while 4.5 and "x" give null.
        /// </summary>
        private static int? ConvertToCatalogEntryKey(AttributeValue value)
        {
            switch (value.Value)
            {
                case CatalogEntry catalogEntry:
                    return catalogEntry.Key;
                case int intValue:
                    return intValue;
                case string strValue:
                    if (int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture,
                            out int attribValue))
                    {
                        return attribValue;
                    }
                    break;
                case double doubleValue when doubleValue % 1 == 0:
                    return (int)doubleValue;
            }

            return null;
        }
    }
}
