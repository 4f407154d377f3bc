/*
 * Checks how tooltip models become view models. The hierarchic entry factory gives lines, groups
 * and tables their own view model types and converts their values through the value factory. The
 * value factory gives hyperlink and selectable values their own view models and every other value
 * the generic one. Each specific factory returns null for a kind it does not handle.
 */
using System;
using System.Linq;
using Common;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Factories;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Report.Tests.Tooltips
{
	public class TooltipFactoryTests
	{
		/// <summary>
		/// Entries are converted with the value factory passed in, so their values become view
		/// models as well.
		/// </summary>
		private static ITooltipEntryViewModel Create(ITooltipEntry entry) =>
			HierarchicTooltipEntryFactory.Factory.CreateViewModel(entry, HierarchicTooltipValueFactory.Factory);

		[Fact]
		public void LineBecomesLineViewModelWithValueViewModels()
		{
			var line = new TooltipLine("Nominal", "Nominal", new NumericTooltipValue(1.23456, 2), new LiteralTooltipValue("mm"));

			var viewModel = Assert.IsType<TooltipLineViewModel>(Create(line));

			Assert.Equal("Nominal", viewModel.Key);
			Assert.Equal("Nominal", viewModel.Label.Content);
			// Precision 2 turns 1.23456 into 1.23, formatted with the current culture, so the
			// expected text is built with ToString rather than written out.
			Assert.Equal(new[] { 1.23.ToString(), "mm" }, viewModel.Values.Select(v => v.Content));
		}

		[Fact]
		public void GroupBecomesGroupViewModelWithALineViewModelPerLine()
		{
			var group = new TooltipGroup("Limits", "Limits", new TooltipLine("Lower", new IntegerTooltipValue(1)), new TooltipLine("Upper", new IntegerTooltipValue(2)));

			var viewModel = Assert.IsType<TooltipGroupViewModel>(Create(group));

			Assert.True(viewModel.HasLabel);
			Assert.Equal(new[] { "Lower", "Upper" }, viewModel.Children.Select(c => c.Key));
			Assert.Equal("2", viewModel.Children[1].Values.Single().Content);
		}

		[Fact]
		public void TableBecomesTableViewModelLimitedToItsDisplayedRows()
		{
			// With MaxDisplayRows set to 1, only the first row is shown.
			var table = new TooltipTable("Values") { MaxDisplayRows = 1 };
			table.AddColumn(new TooltipTableColumn("a", "A"));
			table.AddColumn(new TooltipTableColumn("b", "B"));
			table.AddRow(new TooltipTableRow("r1", "Row 1") { ["a"] = new LiteralTooltipValue("x") });
			table.AddRow(new TooltipTableRow("r2", "Row 2") { ["b"] = new LiteralTooltipValue("y") });

			var viewModel = Assert.IsType<TooltipTableViewModel>(Create(table));

			Assert.Equal(new[] { "A", "B" }, viewModel.Columns);
			var row = Assert.Single(viewModel.Rows);
			// Row 1 set only column a, so its cell for column b is null; cells follow the column
			// order.
			Assert.Equal("x", row.Cells[0].Content);
			Assert.Null(row.Cells[1]);
		}

		[Fact]
		public void HyperlinkAndSelectableValuesGetTheirOwnViewModelsAndOthersTheGenericOne()
		{
			var clicked = false;
			var link = new HyperlinkTooltipValue(new LiteralTooltipValue("Part 1"), () => clicked = true, "open");

			var linkViewModel = Assert.IsType<HyperlinkTooltipValueViewModel>(HierarchicTooltipValueFactory.Factory.CreateViewModel(link));
			// Open runs the action given to the hyperlink value.
			linkViewModel.Open();

			Assert.True(clicked);
			Assert.Equal("Part 1", linkViewModel.Content);
			Assert.IsType<SelectableTooltipValueViewModel>(HierarchicTooltipValueFactory.Factory.CreateViewModel(new SelectableTooltipValue(new LiteralTooltipValue("a"))));
			Assert.IsType<TooltipValueViewModel>(HierarchicTooltipValueFactory.Factory.CreateViewModel(new IntegerTooltipValue(3)));
		}

		[Fact]
		public void EachFactoryAnswersNullForAKindItDoesNotHandle()
		{
			var line = new TooltipLine("l");
			var factory = HierarchicTooltipValueFactory.Factory;

			Assert.Null(new TooltipGroupEntryFactory().CreateViewModel(line, factory));
			Assert.Null(new TooltipTableEntryFactory().CreateViewModel(line, factory));
			Assert.Null(new TooltipLineEntryFactory().CreateViewModel(new TooltipGroup("g"), factory));
			Assert.Null(new HyperlinkTooltipValueFactory().CreateViewModel(new LiteralTooltipValue("a")));
			Assert.Null(new SelectableTooltipValueFactory().CreateViewModel(new LiteralTooltipValue("a")));
			// A subclass of TooltipLine gets no view model either, so the line factory takes the
			// exact type only.
			Assert.Null(Create(new DerivedLine()));
		}

		private class DerivedLine : TooltipLine
		{
			public DerivedLine() : base("derived")
			{
			}
		}
	}
}
