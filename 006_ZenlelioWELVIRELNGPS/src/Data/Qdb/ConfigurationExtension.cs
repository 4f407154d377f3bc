/*
 * Extension methods on Configuration that list visible attribute definitions per entity and
 * overlay one configuration on another. GetAvailableDefinitions wraps a single entity in a set and
 * delegates to GetVisibleAttributeDefinitionsForEntityTypes. That method maps each visible
 * definition not filtered out to the entity it was found for. Merge builds a new Configuration in
 * which right-hand attributes take precedence by key.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Common;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{

    public static class ConfigurationExtension
    {
        /// <summary>
        /// Each definition becomes a dictionary key. If the same definition is returned for two
        /// entities, the final ToDictionary throws ArgumentException.
        /// </summary>
        internal static Dictionary<AbstractAttributeDefinition, Entity> GetVisibleAttributeDefinitionsForEntityTypes(
            this Configuration configuration, ISet<Entity> entities, ushort[] filteredDefinitions = null)
        {
            var allDefinitions = Enumerable.Empty<KeyValuePair<AbstractAttributeDefinition, Entity>>();
            foreach (var entity in entities)
            {
                var availableDefinitions = configuration.GetDefinitions(entity)
                    .Where(def => VerifyConfiguration.IsVisible(def));
                if (filteredDefinitions != null)
                {
                    // filteredDefinitions holds keys to exclude. Null, or an empty array, excludes
                    // nothing.
                    availableDefinitions = availableDefinitions.Where(def => !filteredDefinitions.Contains(def.Key));
                }
                // The inner ToDictionary runs at once, so each entity's definitions are read
                // during its own iteration; only the concatenation is deferred.
                allDefinitions = allDefinitions.Concat(availableDefinitions.ToDictionary(def => def, def => entity));
            }
            return allDefinitions.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public static Dictionary<AbstractAttributeDefinition, Entity> GetAvailableDefinitions(
            this Configuration configuration, Entity entity, ushort[] filteredDefinitions = null)
        {
            var entities = new HashSet<Entity> { entity };
            return GetVisibleAttributeDefinitionsForEntityTypes(configuration, entities, filteredDefinitions);
        }

        public static Configuration Merge(this Configuration leftConfiguration, Configuration rightConfiguration)
        {
            // Keys are gathered from all right-hand attribute lists, so a left attribute is
            // dropped even when the right side defines that key in another list. For example, a
            // left part attribute 1001 disappears when the right side has a characteristic
            // attribute 1001. In each merged array, the right-hand attributes come first.
            var rightKeys = new HashSet<ushort>(rightConfiguration.AllAttributes.Select(a => a.Key));

            return new Configuration
                       {
                           CatalogAttributes = rightConfiguration.CatalogAttributes
                               .Concat(leftConfiguration.CatalogAttributes.Where(a => !rightKeys.Contains(a.Key)))
                               .ToArray(),
                           CharacteristicAttributes = rightConfiguration.CharacteristicAttributes
                               .Concat(leftConfiguration.CharacteristicAttributes.Where(a => !rightKeys.Contains(a.Key)))
                               .ToArray(),
                           MeasurementAttributes = rightConfiguration.MeasurementAttributes
                               .Concat(leftConfiguration.MeasurementAttributes.Where(a => !rightKeys.Contains(a.Key)))
                               .ToArray(),
                           PartAttributes = rightConfiguration.PartAttributes
                               .Concat(leftConfiguration.PartAttributes.Where(a => !rightKeys.Contains(a.Key)))
                               .ToArray(),
                           ValueAttributes = rightConfiguration.ValueAttributes
                               .Concat(leftConfiguration.ValueAttributes.Where(a => !rightKeys.Contains(a.Key)))
                               .ToArray()
                       };
        }
    }
}
