/*
 * Wraps tooltip values in hyperlink values whose action closes the tooltip and asks the element's
 * report to show a runtime modifier. Tables, groups and lines are rebuilt with their display
 * settings kept, and each value goes through a caller-supplied factory; a null result from that
 * factory leaves the value plain. CreateTooltipHyperLinkData builds the link target, which
 * CreateHyperlinkDataForRuntimeModifier turns into the action. Targets exist only for elements
 * whose type carries RuntimeModifierAttribute and that have a characteristic or at least one
 * measurement UUID.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Attribute = System.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public static class HyperlinkTooltipProvider
	{
		/// <summary>
		/// An empty table comes back as the same instance. Otherwise a new table gets the same key,
		/// collapsibility, row limit and columns. Each cell is passed with its column to the
		/// factory and wrapped by TryCreateHyperlinkTooltipValue.
		/// </summary>
		public static TooltipTable ApplyHyperlinkToContent(this TooltipTable table, Func<TooltipTableColumn, ITooltipValue, HyperlinkData> createHyperlinkData)
		{
			if (table.IsEmpty)
				return table;
			
			var resultTable = new TooltipTable(table.Key)
			{
				IsCollapsible = table.IsCollapsible,
				MaxDisplayRows = table.MaxDisplayRows,
			};
			foreach (var column in table.Columns)
				resultTable.AddColumn(column);
			
			// ToDictionary throws on duplicate column keys, and the lookup below throws if a row
			// holds a key that is not a column key.
			var columns = table.Columns.ToDictionary(column => column.Key, column => column);
			foreach (var row in table.Rows)
			{
				// Row key and header are kept; only the cell values are replaced.
				var resultRow = new TooltipTableRow(row.Key, row.Header);
				foreach (KeyValuePair<string, ITooltipValue> colItem in row)
					resultRow[colItem.Key] = colItem.Value.TryCreateHyperlinkTooltipValue(createHyperlinkData(columns[colItem.Key], colItem.Value));
				resultTable.AddRow(resultRow);
			}

			return resultTable;
		}

		public static TooltipGroup ApplyHyperlinkToContent(this TooltipGroup group, Func<ITooltipValue, HyperlinkData> createHyperlinkData)
		{
			if (group.IsEmpty)
				return group;

			// Each child line goes through the line overload with the same factory, so every value
			// in the group is offered a link.
			return new TooltipGroup(group.Key, group.Label, group.Children.Select(line => line.ApplyHyperlinkToContent(createHyperlinkData)))
			{
				IsCollapsible = group.IsCollapsible,
				MaxDisplayEntries = group.MaxDisplayEntries,
			};
		}

		public static TooltipLine ApplyHyperlinkToContent(this TooltipLine line, Func<ITooltipValue, HyperlinkData> createHyperlinkData)
		{
			if (line.IsEmpty)
				return line;

			// The factory is called once per content value, and the line's separator and entry
			// limit are copied.
			return new TooltipLine(line.Key, line.Label, line.Content.Select(tooltipValue => tooltipValue.TryCreateHyperlinkTooltipValue(createHyperlinkData(tooltipValue))))
			{
				IsCollapsible = line.IsCollapsible,
				Separator = line.Separator,
				MaxDisplayEntries = line.MaxDisplayEntries,
			};
		}
		
		public static ITooltipValue TryCreateHyperlinkTooltipValue(this ITooltipValue tooltipValue, HyperlinkData hyperlinkData)
		{
			// A null value or null link data returns the input unchanged.
			if (tooltipValue == null || hyperlinkData == null)
				return tooltipValue;

			return new HyperlinkTooltipValue(tooltipValue, hyperlinkData.Action, hyperlinkData.Tooltip);
		}

		public static object CreateHyperlinkTooltipForRuntimeModifier(string characteristicName)
		{
			return ResourceHelper.Format(typeof(HyperlinkTooltipProvider), "RuntimeModifierHyperlinkTooltipText", characteristicName);
		}
		
		public static object CreateHyperlinkTooltipForRuntimeModifier(string attributeDescription, string attributeValue)
		{
			return ResourceHelper.Format(typeof(HyperlinkTooltipProvider), "RuntimeModifierHyperlinkTooltipText_Attribute", attributeDescription, attributeValue);
		}

		/// <summary>
		/// A null target gives null link data, so the value stays plain. The action captures the
		/// target and runs only when the link is used.
		/// </summary>
		public static HyperlinkData CreateHyperlinkDataForRuntimeModifier(TooltipHyperLinkData hyperlinkData, object tooltip = null)
		{
			if (hyperlinkData == null)
				return null;
			return new HyperlinkData(() => DisplayRuntimeModifier(hyperlinkData), tooltip);
		}

		private static void DisplayRuntimeModifier(TooltipHyperLinkData hyperlinkData)
		{
			// The tooltip is closed before the runtime modifier is requested. If the page or
			// report is null, neither message is sent.
			hyperlinkData?.Element.Page?.Report?.HyperRefActionHandler.HyperRefExecutionMessenger.Send(new CloseTooltipMessage());
			hyperlinkData?.Element.Page?.Report?.HyperRefActionHandler.HyperRefExecutionMessenger.Send(new DisplayRuntimeModifierMessage(hyperlinkData.Element, hyperlinkData));
		}

		public static bool CanCreateTooltipHyperLinkDataForPlotData(this PlotData.PlotData plotData)
		{
			// Links are possible when data is grouped by characteristic or when the grouping
			// reports hyperlink support.
			return plotData.GroupingType == DataGroupingType.Characteristic || plotData.GroupByHyperlinkSupport;
		}

		public static TooltipHyperLinkData CreateTooltipHyperLinkDataForDataBundle(Element.Element element, DataBundle bundle)
		{
			// Only the first bundle item is used. For a null or empty bundle, the characteristic
			// is null and the single null UUID is filtered out, so the result is null.
			var dataBundleItem = bundle?.FirstOrDefault();
			return CreateTooltipHyperLinkData(element, dataBundleItem?.MeasurementValue.Characteristic?.Path, dataBundleItem?.Measurement.UUID);
		}

		public static TooltipHyperLinkData CreateTooltipHyperLinkData(ITooltipValue tooltipValue, Element.Element element, PathInformation characteristic, params Guid?[] measurementUuids)
		{
			// Attribute values pass their Key as the attribute key, so the link points at that
			// attribute; other values get no attribute key.
			if (tooltipValue is AttributeTooltipValue attributeTooltipValue)
				return CreateTooltipHyperLinkData(element, characteristic, measurementUuids, attributeTooltipValue.Key);

			return CreateTooltipHyperLinkData(element, characteristic, measurementUuids);
		}

		public static TooltipHyperLinkData CreateTooltipHyperLinkData(Element.Element element, PathInformation characteristic, params Guid?[] measurementUuids)
		{
			return CreateTooltipHyperLinkData(element, characteristic, measurementUuids, null);
		}

		public static TooltipHyperLinkData CreateTooltipHyperLinkData(Element.Element element, PathInformation characteristic, IEnumerable<Guid?> measurementUuids, ushort? attributeKey)
		{
			// Null UUIDs are dropped: {null, g} becomes [g]. The result is null for a null
			// element, for no characteristic and no UUID, or when the element type, including
			// inherited attributes, lacks RuntimeModifierAttribute.
			var uuidsArray = (measurementUuids ?? new Guid?[0]).Where(x => x != null).Select(x => x.Value).ToArray();
			if (element == null || (characteristic == null && uuidsArray.IsNullOrEmpty()) || !Attribute.IsDefined(element.GetType(), typeof(RuntimeModifierAttribute), inherit: true))
				return null;

			return new TooltipHyperLinkData(element, characteristic, uuidsArray, attributeKey);
		}
	}
}
