/*
 * Evaluates system-variable expressions against the engine's report, report-attribute and standard
 * variables, built by ReportVariables without creating a report. The tests cover the display name
 * falling back to its raw text, evaluation and date formatting of report variables, and how the
 * variables an element depends on are resolved through user-defined variables. They also cover
 * finding a matching bracket. Every evaluation goes through the engine's per-thread instance.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.SystemVariables;

namespace Report.Tests.Core
{
	/// <summary>
	/// System-variable expressions evaluated against the engine's own variables. A report (and so
	/// a page or element in the calling context) cannot be made under Mono: its context builds the
	/// tooltip highlighting, whose shapes hold WPF brushes. The report's variables are therefore
	/// put together here as the report's constructor does, without the report.
	/// </summary>
	public class SystemVariableTests
	{
		private static readonly ReportAttributes Attributes = new ReportAttributes
		{
			FileName = "/reports/Line 4.ptx",
			Creator = "ada",
			Created = new DateTime(2024, 5, 6, 7, 8, 9),
			Description = "Made by ${Creator}"
		};

		[Fact]
		public void ReportDisplayNameIsEvaluatedUnlessItCannotBe()
		{
			var attributes = new ReportAttributes { FileName = Attributes.FileName, Creator = "ada" };

			attributes.DisplayName = "${ReportName} (${Creator})";
			Assert.Equal("Line 4 (ada)", attributes.GetLocalizedReportDisplayName());

			attributes.DisplayName = "${ReportName} (${Creator";
			// An unclosed expression and an unknown variable both leave the display name as the
			// raw text instead of failing.
			Assert.Equal("${ReportName} (${Creator", attributes.GetLocalizedReportDisplayName());

			attributes.DisplayName = "${NoSuchVariable}";
			Assert.Equal("${NoSuchVariable}", attributes.GetLocalizedReportDisplayName());
		}

		[Fact]
		public void ReportVariablesEvaluateAndFormatTheirResult()
		{
			var variables = ReportVariables();
			var userData = new PiWebSystemVarUserData(Attributes);
			// Uses invariant culture with a fixed yyyy-MM-dd pattern, so the Created variable
			// formats the same on every machine and its time part is dropped.
			var dates = new FormatInformations(CultureInfo.InvariantCulture, new DateLabelDataFormatter { DateFormat = "yyyy-MM-dd" });

			Assert.Equal(Zenlelio.WELVIREL.NGPS.Report.SaveVersion.ToString(), Evaluate(variables, userData, "${ProgramVersion}"));
			Assert.Equal("Made by ada", Evaluate(variables, userData, "${ReportDescription}"));
			Assert.Equal("Line 4, created 2024-05-06", SystemExpressionEngine.ThreadInstance.ParseAndEval(variables, userData, "${ReportName}, created ${Created}", dates));

			// page variables give their defaults outside a page
			Assert.Equal(0, Evaluate(variables, userData, "${CurrentPage}"));
			Assert.Equal("", Evaluate(variables, userData, "${PageXOfYPages}"));
		}

		[Fact]
		public void ElementsDependOnTheLeafVariablesOfTheirExpressions()
		{
			var inspector = new UserdefinedWritableSystemVar("Inspector", SystemExpressionEngine.ThreadInstance.Parse("${Creator}", true), new string[0], "${Creator}");
			var variables = new CompoundSystemVarCollection(ReportVariables(), new UserdefinedSystemVarsCollection { inspector });
			// Inspector is resolved down to Creator. The repeated ReportName and Creator appear
			// only once, and the unclosed and plain strings add no further names.
			var element = new DependentElement("${ReportName} by ${Inspector}", "${Creator}", "${ReportName", "no variables");

			var dependencies = SystemVarHelper.GetVariables(element, variables);

			Assert.Equal(new[] { "ReportName", "Creator" }, dependencies.Select(v => v.Name));
		}

		[Fact]
		public void UserDefinedVariablesThatReferToEachOtherDependOnTheLeafVariablesTheyReach()
		{
			var checker = new UserDefinedSystemVar("Checker", "${Reviewer}");
			// Checker and Reviewer refer to each other. Resolution still ends and keeps only the
			// leaf variable Creator.
			var reviewer = new UserdefinedWritableSystemVar("Reviewer", SystemExpressionEngine.ThreadInstance.Parse("${Checker} ${Creator}", true), new string[0], "${Checker} ${Creator}");
			var variables = new CompoundSystemVarCollection(ReportVariables(), new UserdefinedSystemVarsCollection { checker, reviewer });

			var dependencies = SystemVarHelper.GetVariables(new DependentElement("checked by ${Checker}"), variables);

			Assert.Equal(new[] { "Creator" }, dependencies.Select(v => v.Name));
		}

		[Fact]
		public void TheMatchingBracketOfAClosingBracketLiesInItsOwnMathArea()
		{
			// In "${(1)} ${(2)}" the closing bracket at index 11 matches the opening one at 9 in
			// the second area, not the one at 2.
			Assert.Equal(9, ExpressionTreeHelper.FindMatchingBracket("${(1)} ${(2)}", 11));
		}

		/// <summary>
		/// The variables of a report, as its constructor registers them.
		/// </summary>
		private static CompoundSystemVarCollection ReportVariables()
		{
			// With a null report, this collection holds only what needs no report instance.
			return new CompoundSystemVarCollection(new ReportSystemVars(null), new ReportAttributesSystemVars(), SystemVarCollectionHelper.CreateStandardCollection());
		}

		private static object Evaluate(ISystemVarCollection variables, object userData, string expression)
		{
			// The second result of ParseAndEval is discarded; only the value is compared.
			return SystemExpressionEngine.ThreadInstance.ParseAndEval(variables, userData, expression, out _);
		}

		/// <summary>
		/// Only lists the expression strings whose variables SystemVarHelper collects.
		/// </summary>
		private sealed class DependentElement : ISystemVarConnectedElement
		{
			public DependentElement(params string[] expressions)
			{
				DependentVariables = expressions;
			}

			public string[] DependentVariables { get; }
		}
	}
}
