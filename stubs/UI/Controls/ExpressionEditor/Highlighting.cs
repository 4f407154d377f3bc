// Stand-in for the outside highlighting classes of Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor: a rule set
// of rules (a pattern and its color) and spans (parts between a start and an end pattern, with rules of their own)
// that an expression editor colors its text by.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor
{
	public interface IHighlightingDefinition
	{
		HighlightingRuleSet RuleSet { get; }
	}

	public class HighlightingColor
	{
		public Color? Foreground { get; set; }

		public bool IsBold { get; set; }

		public bool IsItalic { get; set; }
	}

	public class HighlightingRule
	{
		public HighlightingRule()
		{
		}

		public HighlightingRule(Regex regex, HighlightingColor color)
		{
			Regex = regex;
			Color = color;
		}

		public Regex Regex { get; set; }

		/// <summary>The color of the matched text; null leaves it as it is.</summary>
		public HighlightingColor Color { get; set; }
	}

	public class HighlightingSpan
	{
		public HighlightingRule StartRule { get; set; }

		public HighlightingRule EndRule { get; set; }

		/// <summary>The rules that apply between start and end; null applies none.</summary>
		public HighlightingRuleSet RuleSet { get; set; }

		/// <summary>The color of the text between start and end.</summary>
		public HighlightingColor Color { get; set; }
	}

	public class HighlightingRuleSet
	{
		/// <summary>Spans are tried before rules, in the order they were added.</summary>
		public List<HighlightingSpan> Spans { get; } = new List<HighlightingSpan>();

		public List<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
	}
}
