/*
 * Builds tooltip content for audit build phases. Each phase gets its own group holding its green,
 * yellow and red status ranges and its outlier factor. After the phase groups comes an optional
 * group, either the part paths or the audit functions. Each public constructor supplies only one
 * of parts or functions, so at most one of those two groups appears. CreateTitle names up to three
 * phases and shows a count beyond that.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Tooltips
{
	internal class AuditBuildPhaseTooltipCreator : ITooltipCreator
	{
		/// <summary>
		/// May be null or empty; then no phase groups are built and CreateTitle returns null.
		/// </summary>
		private readonly AuditBuildPhase[] _Phases;
		private readonly int? _Decimals;
		/// <summary>
		/// Stays null unless the parts constructor was used, and null suppresses the part group.
		/// </summary>
		private readonly PathInformation[] _Parts;
		private readonly AuditFunction[] _AuditFunctions;
		/// <summary>
		/// Read only when functions are shown; false puts every function into one unnamed group.
		/// </summary>
		private readonly bool _GroupFunctions;

		/// <summary>
		/// The chained private constructor runs first, so the null it stores in _Parts is
		/// overwritten here.
		/// </summary>
		internal AuditBuildPhaseTooltipCreator(AuditBuildPhase[] phases, PathInformation[] parts, int? decimals)
			: this(phases, decimals)
		{
			_Parts = parts;
		}

		internal AuditBuildPhaseTooltipCreator(AuditBuildPhase[] phases, AuditFunction[] auditFunctions, bool groupFunctions, int? decimals)
			: this(phases, decimals)
		{
			_AuditFunctions = auditFunctions;
			_GroupFunctions = groupFunctions;
		}

		private AuditBuildPhaseTooltipCreator(AuditBuildPhase[] phases, int? decimals)
		{
			_Phases = phases;
			_Decimals = decimals;

			//set null to not display the content
			_Parts = null;
			_AuditFunctions = null;
		}

		/// <summary>
		/// Returns an empty collection for null parts, otherwise one group with a line per part.
		/// </summary>
		private static TooltipCollection CreateBuildPhaseTooltipCollection(PathInformation[] parts)
		{
			TooltipCollection result = new TooltipCollection(new ITooltipEntry[0]);
			if (parts == null)
			{
				return result;
			}

			// Each part becomes a line whose only value is the part's string form.
			TooltipGroup group = new TooltipGroup("AuditBuildPhase.PartGroup", ResourceHelper.Get<AuditResources>(nameof(AuditResources.Parts)), parts.Select(p => new TooltipLine("AuditBuildPhase.Part", new ITooltipValue[] { new LiteralTooltipValue(p.ToString()) }) { IsCollapsible = false }))
			{
				IsCollapsible = false
			};

			result.Add(group);

			return result;
		}

		/// <summary>
		/// Lists every function as one line, ordered by group key when grouping is on.
		/// </summary>
		private static TooltipCollection CreateBuildPhaseTooltipCollection(AuditFunction[] auditFunctions, bool groupFunctions, int? decimals)
		{
			TooltipCollection tooltipCollection = new TooltipCollection(new ITooltipEntry[0]);

			if (auditFunctions == null)
			{
				return tooltipCollection;
			}

			List<TooltipLine> auditFunctionLines = new List<TooltipLine>();

			// With grouping off every function gets the empty key, which yields a single group.
			// GroupBy keeps the input order of functions within each group.
			List<IGrouping<string, AuditFunction>> groups = auditFunctions.GroupBy(f => groupFunctions ? f.Group : "").ToList();
			// Groups are ordered by key, ignoring case. Only their lines are emitted and the group
			// names are never shown, so grouping affects order alone.
			groups.Sort((g1, g2) => string.Compare(g1.Key, g2.Key, System.StringComparison.OrdinalIgnoreCase));
			foreach (var group in groups)
			{
				foreach (AuditFunction function in group)
				{
					// A null comment adds nothing; otherwise the comment is wrapped in
					// parentheses, so name "Check" with comment "late" gives "Check (late)".
					string comment = function.Comment != null ? "(" + function.Comment + ")" : "";
					List<ITooltipValue> values = new List<ITooltipValue>()
					{
						new LiteralTooltipValue(function.Priority),
						new NumericTooltipValue(function.Weight, decimals, new AuditNumericTooltipValueFormatter()),
						new LiteralTooltipValue(function.Name + " " + comment)
					};

					// The line shows priority, weight and name joined by " - "; the weight is
					// rounded to the given decimals.
					TooltipLine line = new TooltipLine("AuditBuildPhase.Function", values)
					{
						IsCollapsible = false,
						Separator = " - "
					};
					auditFunctionLines.Add(line);
				}
			}

			TooltipGroup functionGroup = new TooltipGroup("AuditBuildPhase.FunctionGroup", ResourceHelper.Get<AuditResources>(nameof(AuditResources.AuditFunctions)), auditFunctionLines)
			{
				IsCollapsible = false
			};

			tooltipCollection.Add(functionGroup);

			return tooltipCollection;
		}

		/// <summary>
		/// Builds one group per phase in array order.
		/// </summary>
		private static TooltipCollection CreateBuildPhaseTooltipCollection(AuditBuildPhase[] phases, int? decimals)
		{
			TooltipCollection result = new TooltipCollection(new ITooltipEntry[0]);
			if (phases == null)
			{
				return result;
			}
			foreach (AuditBuildPhase phase in phases)
			{
				// The three area lines share boundaries. With StartYellowStatus 3 and
				// EndYellowStatus 5, the green line gets the arguments "1","3", yellow gets
				// "3","5" and red only "5".
				List<TooltipLine> lines = new List<TooltipLine>
				{
					CreateBuildPhaseAreaLine(nameof(AuditResources.GreenArea), 1, phase.StartYellowStatus),
					CreateBuildPhaseAreaLine(nameof(AuditResources.YellowArea), phase.StartYellowStatus, phase.EndYellowStatus),
					CreateBuildPhaseAreaLine(nameof(AuditResources.RedArea), phase.EndYellowStatus),
					new TooltipLine("AuditBuildPhase.OutlierFactor", ResourceHelper.Get<AuditResources>(nameof(AuditResources.OutlierFactor)), new ITooltipValue[]{new NumericTooltipValue(phase.OutlierFactor, decimals, new AuditNumericTooltipValueFormatter())}){IsCollapsible = false}
				};

				// The header fills the phase name, the start date and the adjusted end date, both
				// dates in short date form.
				TooltipGroup group = new TooltipGroup("AuditBuildPhase", ResourceHelper.Format<AuditBuildPhaseTooltipCreator>(nameof(AuditResources.BuildPhase), phase.BuildPhaseName, phase.StartTime.ToShortDateString(), phase.AdjustedEndTime.ToShortDateString()), lines)
				{
					IsCollapsible = false
				};

				result.Add(group);
			}

			return result;
		}

		/// <summary>
		/// The identifier selects both the label resource (identifier + "Label") and the format
		/// resource that receives the values as current-culture strings.
		/// </summary>
		private static TooltipLine CreateBuildPhaseAreaLine(string identifier, params double[] values)
		{
			return new TooltipLine("AuditBuildPhase." + identifier, ResourceHelper.Get<AuditResources>(identifier + "Label"), new ITooltipValue[]
				{
					new LiteralTooltipValue(ResourceHelper.Format<AuditResources>(identifier, values.Select(d => (object)d.ToString(System.Globalization.CultureInfo.CurrentCulture)).ToArray())),
				})
			{
				IsCollapsible = false
			};
		}

		public TooltipCollection CreateTooltipCollection()
		{
			TooltipCollection tooltipCollection = new TooltipCollection(new ITooltipEntry[0]);

			// Phase groups always come first, and the part or function group follows.
			tooltipCollection.AddRange(CreateBuildPhaseTooltipCollection(_Phases, _Decimals));

			if (_Parts != null)
			{
				tooltipCollection.AddRange(CreateBuildPhaseTooltipCollection(_Parts));
			}

			if (_AuditFunctions != null)
			{
				tooltipCollection.AddRange(CreateBuildPhaseTooltipCollection(_AuditFunctions, _GroupFunctions, _Decimals));
			}

			return tooltipCollection;
		}

		public ITooltipExtensionViewModel CreateExtension()
		{
			return null;
		}

		public TooltipLine CreateTitle()
		{
			if (_Phases == null || !_Phases.Any())
			{
				return null;
			}

			List<ITooltipValue> values = new List<ITooltipValue>();
			// Up to three phases are named, joined by ", ". For four or more, the title holds a
			// single count text instead.
			if (_Phases.Length <= 3)
			{
				values.AddRange(_Phases.Select(phase => new LiteralTooltipValue(phase.BuildPhaseName)));
			}
			else
			{
				values.Add(new LiteralTooltipValue(ResourceHelper.Format<AuditBuildPhaseTooltipCreator>(nameof(AuditResources.NumberOfBuildPhases), _Phases.Length)));
			}

			return new TooltipLine("Title", values) { Separator = ", " };
		}
	}
}
