/*
 * Turns inspection attributes into tooltip content: lone value objects, one keyed line per
 * attribute, or a whole group. Inputs come either as definitions with a key-to-values lookup or as
 * ready key/value pairs. CreateAttributePairs first turns them into definition/value-array pairs,
 * ordered by key. It drops duplicates, attributes the configuration can't resolve or hides, and
 * attributes with no non-null value. Each pair then goes through the private overloads that take a
 * nullable key and a label, and these check validity again with IsValidAttribute. The group
 * builders wrap the lines and return null when none are left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public static class AttributeTooltipFactory
    {
        #region Constants

        /// <summary>
        /// Group identifier handed to every TooltipGroup built below.
        /// </summary>
        public const string AttributesGroup = "Attributes";

        /// <summary>
        /// Localized caption read once, when the type is first used, and passed as the label of
        /// every attribute group.
        /// </summary>
        public static readonly string AdditionalInfoLabel = ResourceHelper.Get(typeof(AttributeTooltipFactory), "AdditionalInfo");

        #endregion



        #region Creation

        /// <summary>
        /// Each looked-up value is wrapped in a one-element list so the shared pair builder can be
        /// reused. For example, if key 1001 returns "A", the result holds one value; if it returns
        /// null, the value is filtered out and the attribute is dropped.
        /// </summary>
        public static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, object> getAttributeValueFunc)
        {

            //Return as a multi dictionary containing the attribute and a array of its values
            var attributePairs = CreateAttributePairs(configuration, attributes, key => new List<object> { getAttributeValueFunc(key) });

            var lines = new List<AttributeTooltipValue>();
            foreach (var (attributeDefinition, attributeValues) in attributePairs)
            {
                // Expands the attribute's value array into one tooltip value per element, so the
                // result is flat and still ordered by attribute key.
                var attribute = CreateAttributeValues(configuration, attributeDefinition, attributeValues).FilterNull();
                lines.AddRange(attribute);
            }

            return lines;
        }

        /// <summary>
        /// Each AttributeValue carries its own value, so no lookup is needed; it becomes a
        /// one-element array. Two entries with the same key both stay and give separate results.
        /// </summary>
        public static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, IEnumerable<AttributeValue> attributes)
        {

            //Return as a multi dictionary containing the attribute and a array of its values
            var attributePairs = CreateAttributePairs(configuration, attributes);

            var lines = new List<AttributeTooltipValue>();
            foreach (var (attributeDefinition, attributeValues) in attributePairs)
            {
                var attribute = CreateAttributeValues(configuration, attributeDefinition, attributeValues).FilterNull();
                lines.AddRange(attribute);
            }

            return lines;
        }

        /// <summary>
        /// Adapts a single-value lookup to the multi-value overload below.
        /// </summary>
        public static IEnumerable<TooltipLine> CreateAttributeLines(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, object> getAttributeValueFunc)
        {
            return CreateAttributeLines(configuration, attributes, key => new List<object> { getAttributeValueFunc(key) });
        }

        /// <summary>
        /// Yields at most one line per distinct valid attribute, in ascending key order. Attributes
        /// whose line comes back null are skipped.
        /// </summary>
        public static IEnumerable<TooltipLine> CreateAttributeLines(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, IEnumerable<object>> getAttributeValuesFunc)
        {

            //Return as a multi dictionary containing the attribute and a array of its values
            var attributePairs = CreateAttributePairs(configuration, attributes, getAttributeValuesFunc);

            var lines = new List<TooltipLine>();
            foreach (var (attributeDefinition, attributeValues) in attributePairs)
            {
                var line = CreateAttributeLine(configuration, attributeDefinition, attributeValues);
                lines.AddIfNotNull(line);
            }

            return lines;
        }

        /// <summary>
        /// Same as the overload above, but values come paired with their keys instead of from a
        /// lookup.
        /// </summary>
        public static IEnumerable<TooltipLine> CreateAttributeLines(Configuration configuration, IEnumerable<AttributeValue> attributes)
        {

            //Return as a multi dictionary containing the attribute and a array of its values
            var attributePairs = CreateAttributePairs(configuration, attributes);

            var lines = new List<TooltipLine>();
            foreach (var (attributeDefinition, attributeValues) in attributePairs)
            {
                var line = CreateAttributeLine(configuration, attributeDefinition, attributeValues);
                lines.AddIfNotNull(line);
            }

            return lines;
        }

        /// <param name="attributes">Use single attributes! If you use multi attributes you won't receive all values.</param>
        private static MultiDictionary<AbstractAttributeDefinition, object[]> CreateAttributePairs(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, IEnumerable<object>> getAttributeValuesFunc)
        {
            // Returned empty, not null, when there is no configuration or nothing to process, so
            // callers can always iterate.
            var multiAttributePairs = new MultiDictionary<AbstractAttributeDefinition, object[]>();
            var attributeList = attributes?.ToList() ?? new List<AbstractAttributeDefinition>();
            if (configuration == null || attributeList.IsEmpty())
            {
                return multiAttributePairs;
            }

            // The definition is fetched again from the configuration by key, so pairs hold the
            // configuration's definition, not the one passed in. The lookup runs for every
            // distinct attribute before filtering. Filtering comes before OrderBy, so Definition
            // is never null when it is sorted. For example, keys 5, 2, 5 given as the same
            // definition instance give 2, then 5.
            foreach (var attribute in attributeList
                                      .FilterNull()
                                      .Distinct()
                                      .Select(attribute => new
                                                           {
                                                               Definition = configuration.GetDefinition(attribute.Key),
                                                               Values = getAttributeValuesFunc(attribute.Key).FilterNull().ToArray()
                                                           })
                                      .Where(attribute => IsValidAttribute(configuration, attribute.Definition?.Key, attribute.Values))
                                      .OrderBy(attribute => attribute.Definition.Key)
                                      .ToList())
            {
                multiAttributePairs.Add(attribute.Definition, attribute.Values);
            }

            return multiAttributePairs;
        }

        /// <param name="attributes">Use single attributes! If you use multi attributes you won't receive all values.</param>
        private static MultiDictionary<AbstractAttributeDefinition, object[]> CreateAttributePairs(Configuration configuration, IEnumerable<AttributeValue> attributes)
        {
            var multiAttributePairs = new MultiDictionary<AbstractAttributeDefinition, object[]>();
            var attributeList = attributes?.ToList() ?? new List<AttributeValue>();
            if (configuration == null || attributeList.IsEmpty())
            {
                return multiAttributePairs;
            }

            // There is no null filter here, unlike the definition-based overload. Distinct relies
            // on AttributeValue's own equality, so it removes only entries that compare equal, not
            // all entries sharing a key.
            foreach (var attribute in attributeList
                                      .Distinct()
                                      .Select(attribute => new
                                                           {
                                                               Definition = configuration.GetDefinition(attribute.Key),
                                                               Values = new object[] { attribute.Value }
                                                           })
                                      .Where(attribute => IsValidAttribute(configuration, attribute.Definition?.Key, attribute.Values))
                                      .OrderBy(attribute => attribute.Definition.Key)
                                      .ToList())
            {
                multiAttributePairs.Add(attribute.Definition, attribute.Values);
            }

            return multiAttributePairs;
        }

        /// <summary>
        /// The single-value lookup is wrapped, as with the line builders.
        /// </summary>
        public static TooltipGroup CreateAttributeGroup(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, object> getAttributeValueFunc)
        {
            return CreateAttributeGroup(configuration, attributes, key => new List<object> { getAttributeValueFunc(key) });
        }

        public static TooltipGroup CreateAttributeGroup(Configuration configuration, IEnumerable<AbstractAttributeDefinition> attributes, Func<ushort, IEnumerable<object>> getAttributeValuesFunc)
        {
            var linesList = CreateAttributeLines(configuration, attributes, getAttributeValuesFunc)?.ToList();
            // An empty result gives a null group rather than an empty group, so callers must check
            // for null before adding it.
            if (linesList.IsNullOrEmpty())
            {
                return null;
            }

            return new TooltipGroup(AttributesGroup, AdditionalInfoLabel, linesList);
        }

        public static TooltipGroup CreateAttributeGroup(Configuration configuration, IEnumerable<AttributeValue> attributes)
        {
            // Same null-for-empty rule as the lookup-based overload.
            var linesList = CreateAttributeLines(configuration, attributes)?.ToList();
            if (linesList.IsNullOrEmpty())
            {
                return null;
            }

            return new TooltipGroup(AttributesGroup, AdditionalInfoLabel, linesList);
        }

        /// <summary>
        /// Uses the definition's Description as the label. A null definition gives a null key, and
        /// the private overload then returns an empty sequence.
        /// </summary>
        public static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, AbstractAttributeDefinition attributeDefinition, IEnumerable<object> attributeValues)
        {
            return CreateAttributeValues(configuration, attributeDefinition?.Key, attributeDefinition?.Description, attributeValues);
        }

        public static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, AttributeValue attributeValue)
        {
            // Wraps the pair's single value so it follows the same path as multi-value input.
            return CreateAttributeValues(configuration, attributeValue.Key, new object[] { attributeValue.Value });
        }

        public static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, ushort attributeKey, IEnumerable<object> attributeValues)
        {
            // The label comes from the configuration's GetName for the key instead of a
            // definition's Description.
            return CreateAttributeValues(configuration, attributeKey, configuration?.GetName(attributeKey), attributeValues);
        }

        private static IEnumerable<AttributeTooltipValue> CreateAttributeValues(Configuration configuration, ushort? attributeKey, string attributeDescription, IEnumerable<object> attributeValues)
        {
            // Nulls are removed first, so a list holding only nulls counts as having no values.
            var attributeValueList = attributeValues?.FilterNull().ToList() ?? new List<object>();
            if (!IsValidAttribute(configuration, attributeKey, attributeValueList))
            {
                return Enumerable.Empty<AttributeTooltipValue>();
            }

            // The sequence is lazy, so a new AttributeTooltipValue is built for each value each
            // time it is enumerated. The last constructor argument is always null here.
            return attributeValueList.Select(attributeValue => new AttributeTooltipValue(configuration, attributeKey, attributeDescription, attributeValue, null));
        }

        public static TooltipLine CreateAttributeLine(Configuration configuration, AbstractAttributeDefinition attributeDefinition, IEnumerable<object> attributeValues)
        {
            // Same label rule as the matching CreateAttributeValues overload: it uses the
            // definition's Description.
            return CreateAttributeLine(configuration, attributeDefinition?.Key, attributeDefinition?.Description, attributeValues);
        }

        public static TooltipLine CreateAttributeLine(Configuration configuration, AttributeValue attributeValue)
        {
            // Wraps the single value the same way as the matching CreateAttributeValues overload.
            return CreateAttributeLine(configuration, attributeValue.Key, new object[] { attributeValue.Value });
        }


        public static TooltipLine CreateAttributeLine(Configuration configuration, ushort attributeKey, IEnumerable<object> attributeValues)
        {
            // The label is resolved by the configuration's GetName, as for the key-based values
            // overload.
            return CreateAttributeLine(configuration, attributeKey, configuration?.GetName(attributeKey), attributeValues);
        }

        private static TooltipLine CreateAttributeLine(Configuration configuration, ushort? attributeKey, string attributeDescription, IEnumerable<object> attributeValues)
        {
            // A null key, from a null definition, ends here, before any value is built.
            if (!attributeKey.HasValue)
            {
                return null;
            }

            // Materialized once so the empty check and the line share the same built value
            // objects.
            var valueList = CreateAttributeValues(configuration, attributeKey, attributeDescription, attributeValues).ToList();
            if (valueList.IsNullOrEmpty())
            {
                return null;
            }

            // For example, key 1001 gives line key "K1001", and its values are shown with ", "
            // between them.
            return new TooltipLine(CreateKey(attributeKey.Value), attributeDescription, valueList)
                   {
                       Separator = ", "
                   };
        }
        #endregion


        #region Helper Functions

        /// <summary>
        /// True only when the key is present, the configuration knows the key, the definition has a
        /// non-empty Description, VerifyConfiguration reports it visible, and at least one value is
        /// non-null. The Description checked is the definition's, not the label passed to the
        /// callers, so a GetName label is used only if the definition also has a Description.
        /// </summary>
        private static bool IsValidAttribute(Configuration configuration, ushort? attributeKey, IEnumerable<object> attributeValues)
        {
            if (!attributeKey.HasValue)
            {
                return false;
            }

            var definition = configuration?.GetDefinition(attributeKey.Value);
            var attributeValueList = attributeValues?.FilterNull().ToList() ?? new List<object>();
            return definition != null && !string.IsNullOrEmpty(definition.Description) && VerifyConfiguration.IsVisible(definition) && !attributeValueList.IsNullOrEmpty();
        }

        private static string CreateKey(ushort key)
        {
            // Prefixes the raw key number with "K", for example 7 gives "K7".
            return string.Format(@"K{0}", key);
        }
        #endregion
    }
}
