/*
 * Turns a single patch-work property, a collection of them or a property list into display text
 * for a property grid, preferring each item's description over its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
    public class AdditionalAuditPatchWorkPropertyConverter : TypeConverter {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            // Only string is offered as a target; the base class is not consulted for other types.
            return destinationType == typeof(string);
        }

        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType) {
            if (destinationType != typeof(string)) {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            if (value is AdditionalAuditPatchWorkProperty) {
                return GetName((AdditionalAuditPatchWorkProperty)value);
            }

            culture = culture ?? CultureInfo.CurrentCulture;
            // Items of other types in the ICollection are dropped by OfType. The rest are joined
            // with the culture's list separator plus a space, so with a comma separator two items
            // read "A, B".
            if (value is ICollection) {
                AdditionalAuditPatchWorkProperty[] properties = ((ICollection)value).OfType<AdditionalAuditPatchWorkProperty>().ToArray();
                return String.Join(culture.TextInfo.ListSeparator + " ", properties.Select(GetName));
            }

            // The list type implements only IEnumerable<T>, not ICollection, so it needs its own
            // branch.
            if (value is AdditionalAuditPatchWorkPropertyList) {
                AdditionalAuditPatchWorkProperty[] properties = ((AdditionalAuditPatchWorkPropertyList)value).ToArray();
                return String.Join(culture.TextInfo.ListSeparator + " ", properties.Select(GetName));
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static String GetName(AdditionalAuditPatchWorkProperty prop) {
            if (!String.IsNullOrEmpty(prop.Description)) {
                return prop.Description;
            }

            return prop.Name;
        }
    }
}
