// Stand-in for the outside expression library: writes an expression tree back as expression text.
using System.Linq;
using System.Text;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Formatting
{
	/// <summary>
	/// The text reads back to the same tree; spacing is normalized ("a + b", "f(1, 2)").
	/// </summary>
	public class ScriptFormater
	{
		public string Run(CommonAcceptingNode node)
		{
			var text = new StringBuilder();
			Write(node, text);
			return text.ToString();
		}

		private static void Write(ITree node, StringBuilder text)
		{
			switch (node)
			{
				case null:
					return;
				case AcceptingRootChunksNode _:
					WriteChildren(node, text, "", "", "");
					return;
				case AcceptingChunksNode _:
					WriteChildren(node, text, "\"", "", "\"");
					return;
				case AcceptingStrongChunkNode _:
					WriteChildren(node, text, "'", "", "'");
					return;
				case AcceptingStringNode _:
				case AcceptingStrongStringNode _:
				case AcceptingFreeQuoteNode _:
					text.Append(node.Text);
					return;
				case AcceptingMathNode _:
					if (node.ChildCount == 1 && node.GetChild(0) is AcceptingFunctionNode function && function.GetChild(0) is AcceptingDollarIdNode)
					{
						Write(function, text);
						return;
					}

					WriteChildren(node, text, "${", "", "}");
					return;
				case AcceptingFunctionNode _:
					Write(node.GetChild(0), text);
					if (node.ChildCount > 1)
						Write(node.GetChild(1), text);
					return;
				case AcceptingParameterListNode _:
					WriteChildren(node, text, "(", ", ", ")");
					return;
				case AcceptingVariantListNode _:
					WriteChildren(node, text, "[", ", ", "]");
					return;
				case AcceptingGroupNode _:
					WriteChildren(node, text, "(", "", ")");
					return;
				case AcceptingPropertyNode _:
					WriteChildren(node, text, "$(", "", ")");
					return;
				case AcceptingIndexNode _:
					Write(node.GetChild(0), text);
					text.Append('[');
					Write(node.GetChild(1), text);
					text.Append(']');
					return;
				case AcceptingIfNode _:
					text.Append("if ");
					Write(node.GetChild(0), text);
					text.Append(" then ");
					Write(node.GetChild(1), text);
					text.Append(" else ");
					Write(node.GetChild(2), text);
					return;
				case AcceptingMinusNode _ when node.ChildCount == 1:
					text.Append('-');
					Write(node.GetChild(0), text);
					return;
				case AcceptingPlusNode _:
				case AcceptingMinusNode _:
				case AcceptingTimesNode _:
				case AcceptingDivNode _:
				case AcceptingModNode _:
				case AcceptingExpoNode _:
					Write(node.GetChild(0), text);
					text.Append(' ').Append(node.Text).Append(' ');
					Write(node.GetChild(1), text);
					return;
				default:
					text.Append(node.Text);
					return;
			}
		}

		private static void WriteChildren(ITree node, StringBuilder text, string open, string separator, string close)
		{
			text.Append(open);
			for (var i = 0; i < node.ChildCount; i++)
			{
				if (i > 0)
					text.Append(separator);
				Write(node.GetChild(i), text);
			}
			text.Append(close);
		}
	}
}
