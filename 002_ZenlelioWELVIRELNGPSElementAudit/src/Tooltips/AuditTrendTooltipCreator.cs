/*
 * Builds tooltip content for one trend column: the bundle name, a bundle data group, and a table
 * of audit values. The group holds the average, target, measurement count and, when known, the
 * previous bundle's share of the average. With FunctionGroup grouping, the table lists per-group
 * averages and marks those taken from the previous bundle with an asterisk plus an explanation
 * line. Otherwise it lists each measurement with date, attribute values and its weighted average
 * audit value. All settings are fixed at construction and only read afterwards.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips;

using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

[ReviewTargetVersion("7.2.0.0")]
internal class AuditTrendTooltipCreator : ITooltipCreator
{
	private readonly AuditFunctionGroupingType _AuditFunctionGroupingType;
	private readonly bool _UsePreviousBundleAverage;
	private readonly AuditTrendElement.TrendColumnData _ColumnData;
	private readonly int? _Decimals;

	internal AuditTrendTooltipCreator(AuditFunctionGroupingType auditFunctionGroupingType, bool usePreviousBundleAverage, AuditTrendElement.TrendColumnData columnData, int? decimals)
	{
		this._AuditFunctionGroupingType = auditFunctionGroupingType;
		this._UsePreviousBundleAverage = usePreviousBundleAverage;
		this._ColumnData = columnData;
		this._Decimals = decimals;
	}

	private static TooltipGroup CreateBundleDataGroup(AuditTrendElement.TrendColumnData columnData, int? decimals)
	{
		// The average goes through CreateActualValueLine and is then made non-collapsible like the
		// other lines.
		var avgLine = TooltipFactory.CreateActualValueLine(new NumericTooltipValue(columnData.Average, decimals, new AuditNumericTooltipValueFormatter()));
		avgLine.IsCollapsible = false;
		var bundleDataTable = new List<TooltipLine>
		{
			avgLine,
			AuditTooltipFactory.CreateNumericValueLine<AuditTrendElement>("TargetValue", columnData.DesiredGrade, decimals),
			AuditTooltipFactory.CreateIntegerValueLine<AuditTrendElement>("AuditsPerBundle", columnData.BundleData.NumberOfMeasurements, "", new FormatIntegerTooltipValueFormatter("#"))
		};

		// The previous bundle's share is shown only when an average without it exists.
		if (columnData.AverageWithoutPrevBundle.HasValue)
		{
			// Shown value is Average minus AverageWithoutPrevBundle, with a missing Average taken
			// as 0. For example, 2.5 minus 2.1 shows 0.4.
			var virtualBundleLine = TooltipFactory.CreateLine<AuditTrendElement>(new NumericTooltipValue(columnData.Average.GetValueOrDefault() - columnData.AverageWithoutPrevBundle.Value, decimals, new AuditNumericTooltipValueFormatter()), "VirtualPartPrevBundle.Line", ResourceHelper.Get<AuditTrendTooltipCreator>("VirtualPartPrevBundle.Line"));
			virtualBundleLine.IsCollapsible = false;
			bundleDataTable.Add(virtualBundleLine);
		}

		var bundleDataGroup = TooltipFactory.CreateGroup<AuditTrendElement>(bundleDataTable, "BundleData");
		bundleDataGroup.IsCollapsible = false;

		return bundleDataGroup;
	}

	private static NumericTooltipValue CreateAuditValue(double auditValue, int? decimals, ITooltipValueFormatter<NumericTooltipValue>? valueFormatter = null)
	{
		// An exact zero is turned into null, so it shows as no value. For example, 0.0 shows as
		// null while 1.3 stays 1.3.
		double? valueWithNan = auditValue.IsEqualTo(0.0) ? (double?)null : auditValue;
		return new NumericTooltipValue(valueWithNan, decimals, valueFormatter ?? new AuditNumericTooltipValueFormatter());
	}

	public TooltipCollection CreateTooltipCollection()
	{
		var tooltipEntries = new List<ITooltipEntry>();

		// Without column data the collection is empty.
		if (this._ColumnData == null)
		{
			return new TooltipCollection(tooltipEntries);
		}

		var bundleLine = TooltipFactory.CreateLine<AuditTrendElement>(new LiteralTooltipValue(this._ColumnData.Bundle.Name), "Bundle", ResourceHelper.Get<AuditResources>("Bundle"));
		bundleLine.IsCollapsible = false;
		tooltipEntries.Add(bundleLine);
		tooltipEntries.Add(CreateBundleDataGroup(this._ColumnData, this._Decimals));


		if (this._AuditFunctionGroupingType == AuditFunctionGroupingType.FunctionGroup)
		{
			var functionGroupTable = new TooltipTable(TooltipFactory.CreateKey(typeof(AuditTrendElement), "AuditValuesTable"))
			{
				IsCollapsible = false
			};
			functionGroupTable.AddColumn(new TooltipTableColumn("FunctionGroup", ResourceHelper.Get<AuditResources>("FunctionGroup")));
			functionGroupTable.AddColumn(new TooltipTableColumn("AuditValue", ResourceHelper.Get<AuditResources>("AuditValue")));
			// An empty "Space" row precedes the data rows.
			functionGroupTable.AddRow(new TooltipTableRow("Space", ""));

			bool showAsteriskExplanation = false;
			// The averages depend on whether previous bundle averages may be used, and on
			// PrevBundleData.
			foreach (AuditValue auditValue in this._ColumnData.BundleData.GetFunctionGroupAverages(this._UsePreviousBundleAverage, this._ColumnData.PrevBundleData).Values)
			{
				var rightCell = new List<ITooltipValue> { CreateAuditValue(auditValue.Value, this._Decimals) };
				// Only averages taken from the previous bundle get the asterisk and trigger the
				// explanation line.
				if (auditValue is AverageAuditValue { IsPrevBundleAverage: true })
				{
					rightCell.Add(new LiteralTooltipValue("*"));
					showAsteriskExplanation = true;
				}

				// The row is keyed by the function group name. The cell joins each value's Content
				// into one text, for example "1.5" and "*" give "1.5*".
				functionGroupTable.AddRow(new TooltipTableRow(auditValue.AuditFunction, "")
				{
					{ "FunctionGroup", new LiteralTooltipValue(auditValue.AuditFunction) },
					{ "AuditValue", new LiteralTooltipValue(string.Join("", rightCell.Select(x => x.Content))) }
				});
			}

			tooltipEntries.Add(functionGroupTable);
			if (showAsteriskExplanation)
			{
				// The explanation line uses the table's key, tying it to that table.
				var asteriskExplanation = TooltipFactory.CreateLine<AuditTrendElement>(new LiteralTooltipValue("(*) " + ResourceHelper.Get<AuditTrendTooltipCreator>("VirtualPartPrevBundle.Explanation")), functionGroupTable.Key);
				asteriskExplanation.IsCollapsible = false;
				tooltipEntries.Add(asteriskExplanation);
			}
		}
		else
		{
			var dataTable = new TooltipTable(TooltipFactory.CreateKey(typeof(AuditTrendElement), "AuditValuesTable"))
			{
				IsCollapsible = false
			};
			dataTable.AddColumn(new TooltipTableColumn("Date", ResourceHelper.Get<AuditResources>("Date")));
			dataTable.AddColumn(new TooltipTableColumn("Model", ResourceHelper.Get<AuditResources>("Model")));
			dataTable.AddColumn(new TooltipTableColumn("VehicleNumber", ResourceHelper.Get<AuditResources>("VehicleNumber")));
			dataTable.AddColumn(new TooltipTableColumn("ContractNumber", ResourceHelper.Get<AuditResources>("ContractNumber")));
			dataTable.AddColumn(new TooltipTableColumn("AuditValue", ResourceHelper.Get<AuditResources>("AuditValue")));
			dataTable.AddRow(new TooltipTableRow("Space", ""));

			// Weighted functions are taken ungrouped in Custom order, the same for every
			// measurement row.
			var weightedAuditFunctions = this._ColumnData.BuildPhase.GetWeightedAuditFunctions(AuditFunctionSortType.Custom, useGroup: false);

			foreach (AuditValueCollection auditValueCollection in this._ColumnData.BundleData.Values)
			{
				// A missing average becomes 0.0, which CreateAuditValue then shows as no value.
				double value = auditValueCollection.GetAverageAuditValue(weightedAuditFunctions)?.Value ?? 0.0;
				// Attribute keys 6, 16 and 53 fill the Model, VehicleNumber and ContractNumber
				// columns; the contract number also keys the row.
				string contractNr = auditValueCollection.GetAttribute(53);

				dataTable.AddRow(
						new TooltipTableRow(contractNr, "")
						{
							{ "Date", new DateTimeTooltipValue(auditValueCollection.Time, new AuditDateTimeTooltipValueFormatter()) },
							{ "Model", new LiteralTooltipValue(auditValueCollection.GetAttribute(6)) },
							{ "VehicleNumber", new LiteralTooltipValue(auditValueCollection.GetAttribute(16)) },
							{ "ContractNumber", new LiteralTooltipValue(contractNr) },
							{ "AuditValue", CreateAuditValue(value, this._Decimals) }
						});
			}

			tooltipEntries.Add(dataTable);
		}

		return new TooltipCollection(tooltipEntries);
	}

	public ITooltipExtensionViewModel CreateExtension()
	{
		// Trend tooltips have no extension.
		return null;
	}

	public TooltipLine CreateTitle()
	{
		// The title repeats the bundle name.
		return new TooltipLine(
			"Title",
			new ITooltipValue[]
			{
				new LiteralTooltipValue(this._ColumnData.Bundle.Name)
			});
	}
}
