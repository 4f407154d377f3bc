/*
 * Builds a sorted, de-duplicated list of name/value entries from the properties of every data item
 * in a form plot, for display with tooltips. CreateProperties pairs each property with a companion
 * whose name adds "lbl", using the companion's value as the display name. The nested
 * PropertyViewModel turns one property into display strings and tooltips naming the underlying
 * keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;


namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
    public class PlotPropertiesViewModel : ViewModelBase<FormplotBase>
    {
        public PlotPropertiesViewModel(FormplotBase model, IMessenger messenger = null) : base(model, messenger)
        {
            // Without data, Properties stays null and HasProperties reports false through
            // IsNullOrEmpty.
            if (Model.Data == null)
            {
                return;
            }
            // Empty values are dropped and entries with the same concatenated name and value
            // collapse to one, so the same pair found in two data items is shown once.
            Properties = Model.Data.Data
               .SelectMany(data => CreateProperties(data.Formplot.Data.Properties.ToArray()))
               .Where(property => !string.IsNullOrEmpty(property.Value))
               .Distinct(property => property.Name + property.Value)
               .OrderBy(p => p.Name)
               .ToList();
        }

        public IReadOnlyList<PropertyViewModel> Properties { get; }

        public bool HasProperties => !Properties.IsNullOrEmpty();

        /// <summary>
        /// Name lookups ignore case, and only the first property of each name is kept. Properties
        /// ending in "lbl" are never shown as values themselves.
        /// </summary>
        private IEnumerable<PropertyViewModel> CreateProperties(Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property[] properties)
        {
            var nameProperties = properties
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, v => v.First(), StringComparer.OrdinalIgnoreCase);

            var hasPropertiesWithDescription = false;
            var viewModels = new List<PropertyViewModel>();
            // For {Part, Partlbl, Tool}, Part is paired and Tool is dropped; for {Part, Tool},
            // both are shown unchanged.
            foreach (var property in properties.Where(p => !p.Name.EndsWith("lbl", StringComparison.OrdinalIgnoreCase)))
            {
                if (nameProperties.TryGetValue(property.Name + "lbl", out var descriptionProperty))
                {
                    // Builds a new property with the original name and value and uses the label's
                    // value as its description, which PropertyViewModel then shows as the name.
                    var valueWithOriginalCulture =
                        Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property.Create(property.Name,
                                                                             property.GetStringValue(),
                                                                             descriptionProperty.GetStringValue());
                    viewModels.Add(new PropertyViewModel(valueWithOriginalCulture, descriptionProperty.Name, property.Name));

                    // Paired entries are removed, but leftovers only matter in the branch below.
                    nameProperties.Remove(descriptionProperty.Name);
                    nameProperties.Remove(property.Name);
                    hasPropertiesWithDescription = true;
                }
            }

            // Unpaired properties are added only when no pair was found at all; in that case any
            // "lbl" entries are listed as plain properties too.
            if (!hasPropertiesWithDescription)
            {
                viewModels.AddRange(nameProperties.Values.Select(p => new PropertyViewModel(p)));
            }

            return viewModels.ToArray();
        }

        public class PropertyViewModel : ViewModelBase<Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property>
        {
            public PropertyViewModel(Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property model) : this(model, model.Name, model.Name)
            {
            }

            /// <summary>
            /// Name falls back to the property name when there is no description; a tooltip reads
            /// like Part number ("Partlbl").
            /// </summary>
            public PropertyViewModel(Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property model, string nameKey, string valueKey) : base(model)
            {
                Name = Model.Description ?? Model.Name;
                Value = Model.GetStringValue();
                NameTooltip = Name + @" (""" + nameKey + @""")";
                ValueTooltip = Value + @" (""" + valueKey + @""")";
            }

            public string Name { get; }

            public string NameTooltip { get; }

            public string Value { get; }

            public string ValueTooltip { get; }
        }
    }
}
