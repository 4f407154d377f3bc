/*
 * Holds static helpers shared by the audit tooltip providers and creators to build warning shapes,
 * labelled numeric and integer lines, and control entries. Every line and entry these helpers
 * create is marked non-collapsible. Labels for value lines come from AuditResources under the
 * given identifier, with line breaks turned into spaces so the label fits one row.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

[ReviewTargetVersion("7.2.0.0")]
public static class AuditTooltipFactory
{
	public static TooltipShape CreateWarningShape(Rect warningRect, string warning, Transform parentElementGlobalRenderTransform)
	{
		// The geometry carries the parent's global render transform, so warningRect is given in
		// the element's own coordinates.
		var geometry = new RectangleGeometry(warningRect)
		{
			Transform = parentElementGlobalRenderTransform
		};
		// CreateWarning is passed as the factory, so the warning text becomes a tooltip only when
		// the shape is hit.
		return new TooltipGeometryShape<string>(geometry, warning, CreateWarning);
	}

	public static ElementTooltip CreateWarning(string warning)
	{
		return new ElementTooltip(
			new TooltipLine("Warning", new ITooltipValue[]
			{
				new LiteralTooltipValue(warning)
			})
			{ IsCollapsible = false });
	}

	public static TooltipLine CreateNumericValueLine<T>(string identifier, double? value, int? decimals, string unit = "", ITooltipValueFormatter<NumericTooltipValue>? valueFormatter = null)
	{
		// Without a formatter, AuditNumericTooltipValueFormatter is used; the identifier serves
		// both as line key and as resource key for the label.
		var tooltipLine = TooltipFactory.CreateLine<T>(new NumericTooltipValue(value, decimals, unit, valueFormatter ?? new AuditNumericTooltipValueFormatter()), identifier, ResourceHelper.Get<AuditResources>(identifier).Replace("\n", " "));
		tooltipLine.IsCollapsible = false;

		return tooltipLine;
	}

	public static TooltipLine CreateIntegerValueLine<T>(string identifier, int? value, string unit = "", ITooltipValueFormatter<IntegerTooltipValue>? valueFormatter = null)
	{
		// Works like CreateNumericValueLine, but falls back to AuditIntegerTooltipValueFormatter.
		var tooltipLine = TooltipFactory.CreateLine<T>(new IntegerTooltipValue(value, unit, valueFormatter ?? new AuditIntegerTooltipValueFormatter()), identifier, ResourceHelper.Get<AuditResources>(identifier).Replace("\n", " "));
		tooltipLine.IsCollapsible = false;

		return tooltipLine;
	}

	public static IEnumerable<ITooltipEntry> CreateControlEntries(string key, string title, Control view)
	{
		var entries = new List<ITooltipEntry>();

		// The emphasized title and the control share the same key, so they appear as a pair.
		var titleLine = TooltipFactory.CreateLine(new LiteralTooltipValue(title) { Emphasize = true }, key);
		titleLine.IsCollapsible = false;
		entries.Add(titleLine);
		entries.Add(new TooltipControl(key, view) { IsCollapsible = false });

		return entries;
	}
}
