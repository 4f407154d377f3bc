/*
 * Finds the KPI weight of an inspection plan entity from attribute 964. When 964 is defined as a
 * plain attribute, its value is parsed according to the declared type. When 964 is a catalog
 * attribute, the chosen catalog entry supplies the weight: from the entry's attribute 963 if the
 * catalog carries 963, otherwise from the entry key, which is accepted only from 1 to 3.
 * TryParseWeight turns a raw value into an int only when its runtime type matches the declared
 * attribute type.
 */
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi
{
    public static class KpiInspectionPlanHelper
    {
        /// <summary>
        /// Returns 0 when the entity has no value for 964. A weight parsed from the plain attribute
        /// or from catalog attribute 963 is returned unchecked. Every other path, including a
        /// failed parse, gives -1 unless an entry key from 1 to 3 is used.
        /// </summary>
        public static int GetKpiWeight(IInspectionPlanEntity entity, Configuration configuration, CatalogCollection catalogs)
        {
            int? kpiWeight = null;

            // The definition is always looked up under Entity.Characteristic, whatever kind of
            // entity is passed, and configuration must not be null.
            AbstractAttributeDefinition kpiWeightDefinition = configuration.GetDefinition(Entity.Characteristic, 964);
            AttributeDefinition attributeDefinition = kpiWeightDefinition as AttributeDefinition;
            // When the definition is missing or is neither of these two types, both casts give
            // null and the method ends with -1.
            CatalogAttributeDefinition catalogAttributeDefinition = kpiWeightDefinition as CatalogAttributeDefinition;

            object rawValue = entity[964];
            if (rawValue == null)
            {
                return 0;
            }

            // A failed parse here leaves kpiWeight null, so the method falls through to -1.
            if (attributeDefinition != null)
            {
                if (TryParseWeight(attributeDefinition.Type, rawValue, out int parsedWeight))
                {
                    return parsedWeight;
                }
            }
            else if (catalogAttributeDefinition != null)
            {
                // A raw value that is not a CatalogEntry leaves kpiWeight null and gives -1.
                if (rawValue is CatalogEntry journeyStep)
                {
                    Catalog journeyStepCatalog = catalogs[catalogAttributeDefinition.Catalog];
                    // If the catalog is missing or lacks attribute 963, the entry key itself is
                    // used as the weight.
                    if (journeyStepCatalog != null && journeyStepCatalog.ValidAttributes.Contains((ushort)963))
                    {
                        AttributeDefinition weightAttributeDefinition = configuration.GetDefinition(Entity.Catalog, 963) as AttributeDefinition;
                        Attribute weightAttribute = journeyStep?.Attributes.FirstOrDefault(attr => attr.Key == 963);

                        if (weightAttribute != null)
                        {
                            object rawWeightValue = weightAttribute.RawValue;
                            // The typed RawValue is preferred. Value is parsed as text only when
                            // RawValue is null; a non-null RawValue that fails to parse gives -1
                            // without trying Value.
                            if (weightAttributeDefinition != null && rawWeightValue != null)
                            {
                                if (TryParseWeight(weightAttributeDefinition.Type, rawWeightValue, out int weight))
                                {
                                    // KpiWeight is attribute with weight => use the weight
                                    return weight;
                                }
                            }
                            else if (weightAttributeDefinition != null && weightAttribute.Value != null)
                            {
                                if (TryParseWeight(AttributeType.AlphaNumeric, weightAttribute.Value, out int weight))
                                {
                                    // KpiWeight is in string form instead of native form in RawValue
                                    return weight;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The entry key must then pass the 1-to-3 check below. For example, key 2
                        // gives 2, and key 0 or 4 gives -1.
                        kpiWeight = journeyStep?.Key;
                    }
                }
            }

            if ((kpiWeight == null) || (kpiWeight <= 0) || (kpiWeight > 3))
            {
                return -1;
            }

            return kpiWeight.Value;
        }

        /// <summary>
        /// Succeeds only when the runtime type matches the declared type: Integer needs a boxed
        /// int, Float needs a double, which is truncated towards zero (2.9 gives 2, -1.5 gives -1),
        /// and AlphaNumeric needs a string holding an invariant integer ("3" parses, "3.0" does
        /// not). Any other type gives false with result 0.
        /// </summary>
        private static bool TryParseWeight(AttributeType type, object rawValue, out int result)
        {
            if (type == AttributeType.Integer)
            {
                if (rawValue is int intValue)
                {
                    result = intValue;
                    return true;
                }
            }
            else if (type == AttributeType.Float)
            {
                if (rawValue is double doubleValue)
                {
                    result = (int)doubleValue;
                    return true;
                }
            }
            else if (type == AttributeType.AlphaNumeric)
            {
                if (rawValue is string stringValue && int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int weight))
                {
                    result = weight;
                    return true;
                }
            }

            result = 0;
            return false;
        }
    }
}
