/*
 * Translates between a search filter string and a flat list of attribute and field condition
 * descriptions. Parse builds a generic condition tree with SearchConditionParser and walks it,
 * flattening nested AND nodes. ConditionsToString wraps a description list in a single AND node
 * and prints it. Values are rewritten in each direction: the string side uses ',' with single
 * quotes and the description side ';' with double quotes. NOT nodes raise NotSupportedException,
 * which TryParse turns into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    public static class ConditionDescriptionParser
    {
        /// <summary>
        /// Descriptions are always joined by AND, keeping their list order in the generated
        /// condition.
        /// </summary>
        public static string ConditionsToString(IEnumerable<ConditionDescription> condition)
        {
            return SearchConditionParser.GenericConditionToString(condition.ToSearchCondition());
        }

        private static string ConvertValueStringToClientFormat(string valueString)
        {
            // Null input is treated as empty. If splitting yields no strings, the result is null
            // rather than an empty string.
            return StringListTools.SplitExt(valueString ?? string.Empty, ',', '\'') is var splitResult && splitResult.Strings?.Length > 0
                  ? StringListTools.Join(splitResult.Strings, ';', '"')
                  : null;
        }

        private static string ConvertValueStringToServerFormat(string valueString)
        {
            // Inverse of ConvertValueStringToClientFormat: ';' and double quotes become ',' and
            // single quotes, and an empty split gives null.
            return StringListTools.SplitExt(valueString, ';', '\"') is var splitResult && splitResult.Strings?.Length > 0
                       ? StringListTools.Join(splitResult.Strings, ',', '\'')
                       : null;
        }

        public static IEnumerable<ConditionDescription> Parse(string searchFilter, IEnumerable<AbstractAttributeDefinition> definitions, IEnumerable<FieldDefinition> fields)
        {
            // If the parser returns no tree, the result is an empty sequence.
            var tree = SearchConditionParser.Parse(searchFilter);
            // definitions is turned into an array once, so each attribute lookup during the
            // recursion scans that array rather than re-enumerating the source.
            if (tree != null)
                return tree.ToConditionDescriptions(definitions.ToArray(), fields);
            return Enumerable.Empty<ConditionDescription>();
        }

        public static bool TryParse(string searchFilter, IEnumerable<AbstractAttributeDefinition> definitions, IEnumerable<FieldDefinition> fields, out IEnumerable<ConditionDescription> conditionDescriptions)
        {
            // Parse builds its lists and arrays eagerly, so every failure surfaces inside this
            // try. Any exception, including the NotSupportedException for NOT, is reported as
            // false with a null result.
            try
            {
                conditionDescriptions = Parse(searchFilter, definitions, fields);
                return true;
            }
            catch
            {
                conditionDescriptions = null;
                return false;
            }
        }

        /// <summary>
        /// Maps one tree node recursively. An AND node yields the concatenation of its children's
        /// results, each leaf yields a one-element array, and any other node type yields null.
        /// </summary>
        private static IEnumerable<ConditionDescription> ToConditionDescriptions(this GenericSearchCondition condition, AbstractAttributeDefinition[] definitions, IEnumerable<FieldDefinition> fields)
        {
            switch (condition)
            {
                case GenericSearchNot _:
                    throw new NotSupportedException();

                case GenericSearchAnd and:
                    var list = new List<ConditionDescription>();
                    // An AND node whose Conditions is null contributes an empty list.
                    if (and.Conditions != null)
                    {
                        foreach (var cond in and.Conditions)
                            list.AddRange(cond.ToConditionDescriptions(definitions, fields));
                    }
                    return list;
                case GenericSearchAttributeCondition attributeCondition:
                    // The attribute is matched by its numeric key. An unknown key leaves
                    // Definition null instead of failing.
                    var definition = definitions?.FirstOrDefault(def => def.Key == attributeCondition.Attribute);
                    return new[]
                               {
                                   new AttributeConditionDescription
                                       {
                                           Definition = definition,
                                           Operation = attributeCondition.Operation,
                                           Value = ConvertValueStringToClientFormat(attributeCondition.Value)
                                       }
                               };

                case GenericSearchFieldCondition fieldCondition:
                    // Field names must match exactly, including case, because the comparison is
                    // ordinal. If no field matches, Definition is left null.
                    var field = fields?.FirstOrDefault(fieldDefinition => string.Equals(fieldDefinition.FieldName, fieldCondition.FieldName, StringComparison.Ordinal));
                    return new[]
                               {
                                   new FieldConditionDescription
                                       {
                                           Definition = field,
                                           Operation = fieldCondition.Operation,
                                           Value = ConvertValueStringToClientFormat(fieldCondition.Value)
                                       }
                               };
            }
            return null;
        }

        /// <summary>
        /// Builds one AND node with a slot per description, in input order. A description of
        /// neither kind leaves its slot null. Each Definition must be set, because its Key or
        /// FieldName is read.
        /// </summary>
        private static GenericSearchCondition ToSearchCondition(this IEnumerable<ConditionDescription> conditions)
        {
            var conditionsArray = conditions.ToArray();
            var andCondition = new GenericSearchAnd { Conditions = new GenericSearchCondition[conditionsArray.Length] };

            for (int i = 0; i < conditionsArray.Length; ++i)
            {
                if (conditionsArray[i] is AttributeConditionDescription desc)
                {
                    andCondition.Conditions[i] = new GenericSearchAttributeCondition
                    {
                        Attribute = desc.Definition.Key,
                        Operation = desc.Operation,
                        Value = ConvertValueStringToServerFormat(desc.Value)
                    };
                }
                else if (conditionsArray[i] is FieldConditionDescription fieldDesc)
                {
                    andCondition.Conditions[i] = new GenericSearchFieldCondition
                    {
                        FieldName = fieldDesc.Definition.FieldName,
                        Operation = fieldDesc.Operation,
                        Value = ConvertValueStringToServerFormat(fieldDesc.Value)
                    };
                }
            }

            return andCondition;
        }
    }
}
