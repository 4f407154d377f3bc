/*
 * Builds a tooltip value keyed by an optional attribute key. It turns the attribute's value into
 * display text once, in the constructor, and keeps that text. A catalog entry is shown by its
 * catalog description; any other value is shown as its plain string. Output goes through a
 * pluggable formatter. The default formatter prints the text only while a key is present.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public class AttributeTooltipValue : TooltipValue<ushort?>
    {
        /// <summary>
        /// Same as the labelled constructor, with a null label.
        /// </summary>
        public AttributeTooltipValue(Configuration configuration, ushort? key, string description, object value, ITooltipValueFormatter<AttributeTooltipValue> valueFormatter = null)
            : this(null, configuration, key, description, value, valueFormatter)
        {
        }

        public AttributeTooltipValue(string label, Configuration configuration, ushort? key, string description, object value, ITooltipValueFormatter<AttributeTooltipValue> valueFormatter = null)
            : base(label, key)
        {
            this.Description = description;
            // The text is resolved here, once, so later changes to the configuration do not alter
            // it.
            this.AttributeString = GetAttributeString(configuration, value);
            this.ValueFormatter = valueFormatter ?? new AttributeTooltipValueFormatter();
        }

        public ITooltipValueFormatter<AttributeTooltipValue> ValueFormatter { get; }

        /// <summary>
        /// The key is the base value, so a null key makes the value empty.
        /// </summary>
        public ushort? Key => this.Value;

        public string Description { get; }

        public string AttributeString { get; }

        public override string Content => ValueFormatter.FormatValue(this);

        public override bool IsEmpty => !this.Value.HasValue;

        public override bool Emphasize { get; set; }

        private string GetAttributeString(Configuration configuration, object attribute)
        {
            // A boxed AttributeValue is unwrapped to its inner value; any other object is kept as
            // passed.
            var attributeValue = attribute as AttributeValue?;
            var attributeOrValue = attributeValue != null ? attributeValue.Value.Value : attribute;

            var catalogEntry = attributeOrValue as CatalogEntry;

            // Without a configuration the catalog cannot be looked up. Convert.ToString turns a
            // null object into an empty string.
            if (catalogEntry == null || configuration == null)
            {
                return Convert.ToString(attribute);
            }

            return catalogEntry.GetDescription(configuration.CatalogAttributes);
        }
    }
}
