/*
 * Converts the attribute property grid entry hierarchy to and from JSON with Json.NET, recording
 * the concrete subtype in an "entryType" property. WriteJson emits entryType and then the fields
 * of an Item, Group or Category. ReadJson collects each known property in any order and picks the
 * subtype to build from entryType only at the end. Nested items and entries go back to the
 * serializer, so when this converter is registered the whole tree is written and read recursively
 * through these two methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public class AttributePropertyGridEntryConverter : JsonConverter
    {
        /// <summary>
        /// Accepts the base type as well as the three subtypes, so values declared as the base type
        /// are routed here too.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return (typeof(AttributePropertyGridEntry) == objectType ||
                    typeof(AttributePropertyGridItem) == objectType ||
                    typeof(AttributePropertyGridGroup) == objectType ||
                    typeof(AttributePropertyGridCategory) == objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A property that never appears keeps its initial value in the built entry: null for
            // the text and lists, zero for key and index.
            string title = null;
            string description = null;
            IEnumerable<AttributePropertyGridItem> items = null;
            IEnumerable<AttributePropertyGridEntry> entries = null;
            string entryType = null;
            ushort key = 0;
            int index = 0;

            // Reading ends at the first token that is not a property name, normally the EndObject
            // of this entry. Each case consumes its own value, so the next Read lands on the
            // following property name.
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                    break;

                switch (reader.Value.ToString())
                {
                    case "key":
                        {
                            // ReadAsString also returns the text of a numeric token, so "key":
                            // 1001 gives "1001", which parses to 1001. A value outside 0–65535
                            // makes Parse throw OverflowException.
                            key = ushort.Parse(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "items":
                        {
                            // Moves onto the StartArray token, which Deserialize expects as its
                            // current token.
                            reader.Read();
                            items = serializer.Deserialize<AttributePropertyGridItem[]>(reader);
                            break;
                        }

                    case "entries":
                        {
                            reader.Read();
                            entries = serializer.Deserialize<AttributePropertyGridEntry[]>(reader);
                            break;
                        }

                    case "title":
                        {
                            title = reader.ReadAsString();
                            break;
                        }

                    case "description":
                        {
                            description = reader.ReadAsString();
                            break;
                        }

                    case "index":
                        {
                            // WriteJson writes index as a JSON number, and ReadAsString turns it
                            // back into text for Parse, as with key.
                            index = int.Parse(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "entryType":
                        {
                            entryType = reader.ReadAsString();
                            break;
                        }
                }
            }

            // The subtype is chosen only after the whole object has been read. An Item keeps only
            // its key, so a title, description or list given with it is dropped.
            if (entryType == "Item")
            {
                return new AttributePropertyGridItem
                {
                    Key = key
                };
            }

            if (entryType == "Group")
            {
                // A missing items array becomes an empty list rather than null, and the same holds
                // for entries in a Category.
                return new AttributePropertyGridGroup
                {
                    Description = description,
                    Title = title,
                    Items = new List<AttributePropertyGridItem>(items ?? Enumerable.Empty<AttributePropertyGridItem>())
                };
            }

            if (entryType == "Category")
            {
                return new AttributePropertyGridCategory()
                {
                    Title = title,
                    Index = index,
                    Entries = new List<AttributePropertyGridEntry>(entries ?? Enumerable.Empty<AttributePropertyGridEntry>())
                };
            }

            // A missing or unrecognised entryType yields null rather than an exception.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var propertyEntry = value as AttributePropertyGridEntry;

            if (propertyEntry == null)
                return;

            writer.WriteStartObject();

            if (propertyEntry is AttributePropertyGridItem propertyEntryItem)
            {
                // The type tag is written first for readability; ReadJson does not depend on
                // property order.
                writer.WritePropertyName("entryType");
                writer.WriteValue("Item");

                writer.WritePropertyName("key");
                // The key is written as a number, and ReadJson reads it back as text through
                // ReadAsString.
                serializer.Serialize(writer, (object)propertyEntryItem.Key);
            }

            if (propertyEntry is AttributePropertyGridGroup propertyEntryGroup)
            {
                writer.WritePropertyName("entryType");
                writer.WriteValue("Group");

                writer.WritePropertyName("title");
                writer.WriteValue(propertyEntryGroup.Title);

                writer.WritePropertyName("description");
                writer.WriteValue(propertyEntryGroup.Description);

                writer.WritePropertyName("items");
                // The serializer writes the list and, when this converter is registered, calls
                // back into it for each element. A Group carries a description but no index, and a
                // Category the reverse, matching what ReadJson uses for each subtype.
                serializer.Serialize(writer, (object)propertyEntryGroup.Items);
            }

            if (propertyEntry is AttributePropertyGridCategory propertyEntryCategory)
            {
                writer.WritePropertyName("entryType");
                writer.WriteValue("Category");

                writer.WritePropertyName("title");
                writer.WriteValue(propertyEntryCategory.Title);

                writer.WritePropertyName("index");
                writer.WriteValue(propertyEntryCategory.Index);

                writer.WritePropertyName("entries");
                serializer.Serialize(writer, (object)propertyEntryCategory.Entries);
            }

            writer.WriteEndObject();
        }
    }

}
