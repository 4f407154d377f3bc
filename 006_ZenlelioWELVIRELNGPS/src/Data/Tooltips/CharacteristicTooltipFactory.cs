using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public static class CharacteristicTooltipFactory
    {
        public const string CharacteristicGroup = "CharacteristicGroup";
        public const string CharacteristicNameLine = "CharacteristicName";
        public const string CharacteristicCallback = "CharacteristicCallback";

        /// <summary>
        /// Returns null when there is no characteristic or no name. The name line comes first, the
        /// callback line second, then the attribute lines.
        /// </summary>
        public static TooltipGroup CreateCharacteristicGroup(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity characteristic, TooltipHyperLinkData linkData, string characteristicName, string linkText = null)
        {
            if (characteristic == null || string.IsNullOrEmpty(characteristicName))
            {
                return null;
            }

            var lines = new List<TooltipLine>();

            // AddIfNotNull can leave the list empty. In that case Insert(1, ...) below throws,
            // because index 1 is past the end.
            lines.AddIfNotNull(CreateCharacteristicNameLine(linkText, characteristicName, linkData));

            lines.AddRange(CreateCharacteristicAttributeLines(characteristic, inspectionPlanLookupService.Configuration));

            // Inserted after the attribute lines are added, at index 1, so the callback sits
            // directly below the name line. It is added even when it has no values.
            lines.Insert(1, CreateCallbackUriLine(inspectionPlanLookupService, characteristic));

            return new TooltipGroup(CharacteristicGroup, lines);
        }

        /// <summary>
        ///  Creates a line with callback information for the given characteristic.
        /// </summary>
        /// <param name="inspectionPlanLookupService"> The inspection plan lookup service. </param>
        /// <param name="characteristic"> The selected characteristic. </param>
        /// <returns> A <see cref="TooltipLine"/> that represents the callback URI. </returns>
        private static TooltipLine CreateCallbackUriLine(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity characteristic)
        {
            var values = CreateCallbackUriValues(inspectionPlanLookupService, characteristic);

            return new TooltipLine(CharacteristicCallback, ResourceHelper.Get(typeof(CharacteristicTooltipFactory), "Callback"), values);
        }

        /// <summary>
        ///  Creates the callback URI values for the selected characteristic.
        /// </summary>
        /// <param name="inspectionPlanLookupService"> The inspection plan lookup service. </param>
        /// <param name="characteristic"> The selected characteristic. </param>
        /// <returns> A <see cref="IEnumerable{T}"/> of <see cref="ITooltipValue"/> for the tooltip line. </returns>
        private static IEnumerable<ITooltipValue> CreateCallbackUriValues(IInspectionPlanLookupService inspectionPlanLookupService, IInspectionPlanEntity characteristic)
        {
            var values = new List<ITooltipValue>();

            // Attribute 2098 holds the callback URI, and 2097 holds optional link text.
            var callback = characteristic.GetString(2098);

            if (!string.IsNullOrEmpty(callback))
            {
                var linkContent = characteristic.GetString(2097);

                if (string.IsNullOrEmpty(linkContent))
                {
                    try
                    {
                        // With no link text, the URI host becomes the label. An unparsable URI
                        // leaves the label null or empty.
                        linkContent = new Uri(callback).Host;
                    }
                    catch
                    {
                        // Ignore if the value cannot be converted to a URI.
                    }
                }

                var literalValue = new LiteralTooltipValue(linkContent);
                // The action captures the raw callback string; it is validated only when the link
                // is clicked.
                var hyperlinkData = new HyperlinkData(() => ExecuteCallback(callback), ResourceHelper.Format(typeof(CharacteristicTooltipFactory), "CallbackUriTooltipText", literalValue.Content, callback));
                var value = HyperlinkTooltipProvider.TryCreateHyperlinkTooltipValue(literalValue, hyperlinkData);
                values.Add(value);
            }
            else if (characteristic.Path.ParentPath.Type == InspectionPlanEntity.Characteristic)
            {
                var parent = inspectionPlanLookupService.GetEntity(characteristic.Path.ParentPath);

                if (parent != null)
                {
                    values.AddRange(CreateCallbackUriValues(inspectionPlanLookupService, parent));
                }
            }

            return values;
        }

        /// <summary>
        ///  Tries to execute the specified callback URI link.
        /// </summary>
        /// <param name="callback"> The callback URI link. </param>
        private static void ExecuteCallback(string callback)
        {
            if (string.IsNullOrEmpty(callback))
            {
                return;
            }

            // Only absolute http and https URIs are opened; any other scheme or malformed input
            // does nothing.
            if (!Uri.TryCreate(callback, UriKind.Absolute, out var callbackUri) ||
                (callbackUri.Scheme != Uri.UriSchemeHttp && callbackUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            try
            {
                // Process needs to use shellexecute to open URI in browser instead of local editor
                Process.Start(new ProcessStartInfo(callbackUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch
            {
                //ignore error in this case
            }
        }

        /// <summary>
        ///  Creates the characteristic attribute lines for the given characteristic.
        ///  Only the <see cref="AttributeValue">attribute</see> with the <see cref="AttributeValue.Key">key</see> 2805 is used.
        /// </summary>
        /// <param name="characteristic"> The selected characteristic. </param>
        /// <param name="configuration"> The current <see cref="Configuration"/>. </param>
        /// <returns> A <see cref="IEnumerable{TooltipLine}"/> that represents all characteristic attribute lines. </returns>
        private static IEnumerable<TooltipLine> CreateCharacteristicAttributeLines(IInspectionPlanEntity characteristic, Configuration configuration)
        {
            // AllowNull lets a characteristic without attributes yield no lines, and FilterNull
            // drops attributes the factory could not turn into a line.
            return characteristic.GetAllAttributes()
                .AllowNull()
                .Where(att => att.Key == 2805)
                .Select(attribute => AttributeTooltipFactory.CreateAttributeLine(configuration, attribute))
                .FilterNull()
                .ToArray();
        }

        private static TooltipLine CreateCharacteristicNameLine(string linkText, string characteristicName, TooltipHyperLinkData linkData)
        {
            // Custom link text replaces the localized "Characteristic" label. The name itself
            // always appears as a selectable value.
            if (!string.IsNullOrEmpty(linkText))
            {
                return CreateCharacteristicNameLineInternal(linkText, characteristicName, linkData);
            }

            return CreateCharacteristicNameLineInternal(characteristicName, linkData);
        }

        private static TooltipLine CreateCharacteristicNameLineInternal(string characteristicName, TooltipHyperLinkData linkData)
        {
            return CreateCharacteristicNameLineInternal(ResourceHelper.Get(typeof(CharacteristicTooltipFactory), "Characteristic"), characteristicName, linkData);
        }

        private static TooltipLine CreateCharacteristicNameLineInternal(string linkText, string characteristicName, TooltipHyperLinkData linkData)
        {
            var values = new List<ITooltipValue>();

            // The hyperlink sits on the label. The plain name is added separately so it stays
            // selectable.
            var tooltip = HyperlinkTooltipProvider.CreateHyperlinkTooltipForRuntimeModifier(characteristicName);
            var hyperlinkData = HyperlinkTooltipProvider.CreateHyperlinkDataForRuntimeModifier(linkData, tooltip);
            var linkTextValue = new LiteralTooltipValue(linkText);
            var characteristicNameValue = HyperlinkTooltipProvider.TryCreateHyperlinkTooltipValue(linkTextValue, hyperlinkData);

            values.Add(CreateCharacteristicNameValue(characteristicName));

            return new TooltipLine(CharacteristicNameLine, characteristicNameValue, values);
        }

        public static TooltipLine CreateCharacteristicNameFallbackLine(string characteristicName)
        {
            // Fixed line id, separate from CharacteristicNameLine, used when no full group can be
            // built.
            return new TooltipLine("FALLBACKLINE", CreateCharacteristicNameValue(characteristicName));
        }

        private static ITooltipValue CreateCharacteristicNameValue(string characteristicName)
        {
            return new SelectableTooltipValue(new LiteralTooltipValue(characteristicName));
        }

        public static TooltipGroup CreateAttributeGroup(Configuration configuration, IInspectionPlanEntity entity)
        {
            // A null entity or null attribute set becomes an empty list, so both lead to a null
            // group below.
            var inspectionPlanAttributes = entity?.GetAllAttributes()?.ToList() ?? new List<AttributeValue>();

            if (configuration == null || inspectionPlanAttributes.IsEmpty())
            {
                return null;
            }

            // Only keys the configuration marks as characteristic keys are listed.
            var characteristicAttributes = inspectionPlanAttributes.Where(x => configuration.IsCharacteristicKey(x.Key));

            return AttributeTooltipFactory.CreateAttributeGroup(configuration, characteristicAttributes);
        }
    }
}
