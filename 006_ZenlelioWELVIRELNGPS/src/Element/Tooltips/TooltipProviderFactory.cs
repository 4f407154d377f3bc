using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
    /// <summary>
    ///     The tooltip provider factory class.
    /// </summary>
    public class TooltipProviderFactory : ITooltipProviderFactory
    {
        private readonly IInstanceResolver _InstanceResolver;
        private readonly Dictionary<Type, Type> _TooltipProviderTypes;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TooltipProviderFactory" /> class.
        /// </summary>
        /// <param name="instanceResolver">The instance resolver.</param>
        public TooltipProviderFactory(IInstanceResolver instanceResolver)
        {
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
            // The lookup is built once per factory by scanning element types for
            // TooltipHandlerAttribute.
            _TooltipProviderTypes = BuildTooltipLookupTable();
        }

        private static Dictionary<Type, Type> BuildTooltipLookupTable()
        {
            // ToDictionary throws if the scan yields the same element type twice.
            return new ElementScanner(true).Scan().Where(HasTooltipProviderAttribute)
                .Select(elementType => new { ElementType = elementType, TooltipHandlerType = TooltipHandlerAttribute.Get(elementType).TooltipHandlerType })
                .ToDictionary(k => k.ElementType, v => v.TooltipHandlerType);
        }

        private static bool HasTooltipProviderAttribute(Type type)
        {
            return TooltipHandlerAttribute.Get(type) != null;
        }

        /// <summary>
        ///     Lookups the tooltip provider.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Returns the tooltip provider or null.</returns>
        private ITooltipProvider LookupProvider(Element element)
        {
            var lookupType = LookupProviderType(element);
            if (lookupType == null)
            {
                return null;
            }
            // The provider is resolved fresh for each lookup, and providers for generic elements
            // are then bound to this element.
            var tooltipProvider = (ITooltipProvider)_InstanceResolver.Resolve(lookupType);

            if (tooltipProvider is IGenericElementTooltipProviderInitialization genericTooltipProvider)
            {
                genericTooltipProvider.Initialize(element);
            }
            return tooltipProvider;
        }

        /// <summary>
        /// Walks up the base types, so the most derived registered type wins and subclasses inherit
        /// their base's provider.
        /// </summary>
        private Type LookupProviderType(Element element)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                if (_TooltipProviderTypes.TryGetValue(type, out var providerType))
                {
                    return providerType;
                }
            }

            return null;
        }



        /// <summary>
        ///     Gets the tooltip provider for the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        ///     The tooltip provider or null.
        /// </returns>
        public ITooltipProvider GetTooltipProvider(Element element)
        {
            // Hidden elements give no provider at all, not even one the element implements itself.
            if (!element.Visible.GetValue(element, null))
            {
                return null;
            }

            // A registered provider takes precedence over the element acting as its own provider.
            return LookupProvider(element) ?? element as ITooltipProvider;
        }

        /// <summary>
        ///     Gets the tooltip providers.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>An array of tooltip providers.</returns>
        public IReadOnlyList<ITooltipProvider> GetTooltipProviders(Page page)
        {
            IEnumerable<Element> elements = page.FindAll<Element>(true);

            // Master page elements are added only when UseMasterPage is true; null and false both
            // skip them.
            if (page.UseMasterPage == true)
            {
                elements = elements.Concat(page.Report.MasterPage.FindAll<Element>(true));
            }

            // Drops elements without a provider and providers whose type is not licensed.
            return elements.Select(GetTooltipProvider).Where(tooltip => tooltip != null && PiWebFeatureSwitch.IsLicensed(tooltip.GetType())).ToArray();
        }
    }

    public static class TooltipProviderFactoryExtensions
    {
        /// <summary>
        ///     Gets a dictionary where the tooltip provider is mapped to the corresponding tooltip shapes.
        /// </summary>
        /// <param name="tooltipProviderFactory">The tooltip provider factory.</param>
        /// <param name="page">The page.</param>
        /// <param name="filterType">
        ///     Defines the tooltipshape filter. <see cref="ToolTipShapesFilterType" /> defines the possible
        ///     types.
        /// </param>
        /// <returns>
        ///     Dictionary containing for every tooltip a list of shapes (outline and location) and meta data. Probably don't
        ///     throw exceptions.
        /// </returns>
        public static IDictionary<ITooltipProvider, IReadOnlyCollection<TooltipShape>> GetTooltipProviderList(this ITooltipProviderFactory tooltipProviderFactory, Page page, ToolTipShapesFilterType filterType = ToolTipShapesFilterType.All)
        {
            var tooltipProviders = tooltipProviderFactory.GetTooltipProviders(page);
            var shapes = new Dictionary<ITooltipProvider, IReadOnlyCollection<TooltipShape>>();
            // Any other filter value returns an empty dictionary.
            switch (filterType)
            {
                case ToolTipShapesFilterType.All:
                    {
                        foreach (var tooltipProvider in tooltipProviders)
                        {
                            // Failing providers are skipped, so one bad element does not stop the
                            // tooltips of the others.
                            try
                            {
                                var providerOutlines = tooltipProvider.GetTooltipShapes(filterType);
                                if (providerOutlines != null)
                                {
                                    // Only shapes with ShowTooltip set are kept. A provider that
                                    // returns null gets no entry, while an empty result maps to an
                                    // empty array.
                                    shapes[tooltipProvider] = providerOutlines.Where(t => t.ShowTooltip).ToArray();
                                }
                            }
                            catch
                            {
                                // Don't displace the tooltip if not every element provides outlines
                            }
                        }

                        break;
                    }
                case ToolTipShapesFilterType.OnlyMeasurementID:
                    {
                        foreach (var tooltipProvider in tooltipProviders)
                        {
                            try
                            {
                                var providerOutlines = tooltipProvider.GetTooltipShapes(filterType);
                                if (providerOutlines != null)
                                {
                                    // Only shapes linked to a measurement are kept; Guid.Empty
                                    // means none.
                                    shapes[tooltipProvider] = providerOutlines.Where(t => t.MeasurementID != Guid.Empty).ToArray();
                                }
                            }
                            catch
                            {
                                // Don't displace the tooltip if not every element provides outlines
                            }
                        }

                        break;
                    }
            }

            return shapes;
        }

        /// <summary>
        /// Gets the shapes of all tooltip providers that belong to one of the given measurements.
        /// </summary>
        /// <param name="tooltipProviderFactory">The tooltip provider factory.</param>
        /// <param name="page">The page.</param>
        /// <param name="measurementUuids">The measurements to highlight.</param>
        /// <returns>The matching shapes.</returns>
        public static TooltipShape[] GetShapesForMeasurementHighlights(this ITooltipProviderFactory tooltipProviderFactory, Page page, IEnumerable<Guid> measurementUuids)
        {
            // A null id list returns an empty array, and so does an empty one.
            if (measurementUuids == null)
            {
                return new TooltipShape[0];
            }

            // A set keeps the membership test cheap per shape and ignores duplicate ids.
            var measurements = new HashSet<Guid>(measurementUuids);
            var list = new List<TooltipShape>();
            foreach (var kvp in tooltipProviderFactory.GetTooltipProviderList(page, ToolTipShapesFilterType.OnlyMeasurementID))
            {
                var value = kvp.Value;

                list.AddRange(value.Where(s => measurements.Contains(s.MeasurementID)));
            }

            return list.ToArray();
        }
    }
}
