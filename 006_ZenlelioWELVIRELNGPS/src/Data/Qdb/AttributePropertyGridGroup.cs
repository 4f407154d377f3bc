/*
 * Holds a titled, described group of attribute property grid items that serializes to JSON. Check
 * prunes the items against a dictionary of attribute definitions supplied by the caller, then
 * removes the surviving keys from that dictionary. Calling Check on several groups with the same
 * dictionary therefore lets the first group that keeps a key claim it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public class AttributePropertyGridGroup : AttributePropertyGridEntry
    {
        [JsonProperty("items")]
        public List<AttributePropertyGridItem> Items { get; set; } = new List<AttributePropertyGridItem>();

        public AttributePropertyGridGroup(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public AttributePropertyGridGroup()
        {
            
        }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        public void Check(System.Collections.Generic.Dictionary<ushort, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AbstractAttributeDefinition> availableAttributes)
        {
            // Drops items whose key has no definition or whose type is Date, Catalog or
            // AlphaNumeric; ToList snapshots the matches, since removing from Items while
            // enumerating it would throw.
            Items.Where(item => !availableAttributes.ContainsKey(item.Key)
                                || availableAttributes[item.Key].GetDefinitionType() ==
                                AttributeDefinitionType.Date ||
                                availableAttributes[item.Key].GetDefinitionType() ==
                                AttributeDefinitionType.Catalog
                                || availableAttributes[item.Key].GetDefinitionType() ==
                                AttributeDefinitionType.AlphaNumeric).ToList()
                .ForEach(r => Items.Remove(r));
            // Every remaining key exists in the dictionary, so indexing is safe; a group mixing
            // two types (e.g. one Integer and one Float item) is emptied entirely.
            if (Items.Select(i => availableAttributes[i.Key].GetDefinitionType()).Distinct().Count() > 1)
            {
                Items.Clear();
            }

            // Mutates the caller's dictionary, so a later Check on another group with the same
            // dictionary drops items for these keys.
            Items.ForEach(i => availableAttributes.Remove(i.Key));
        }
    }
}
