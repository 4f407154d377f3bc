// Stand-in for the outside expression library: reads the literal arguments of a call.
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.VariableExtraction
{
	/// <summary>
	/// Collects the values of a parameter list as long as they are literals (numbers, texts without "$" areas,
	/// null, negated numbers, lists of literals); the first argument that is not a literal ends the list.
	/// </summary>
	public class ParameterLiteralsExtractionVisitor
	{
		public List<object> ParameterLiterals { get; private set; }

		public void Run(CommonAcceptingNode parameterList)
		{
			ParameterLiterals = new List<object>();
			if (parameterList == null)
				return;

			var evaluator = new TreeEvaluator(new EvaluationContext(null, null, null, null, null));
			for (var i = 0; i < parameterList.ChildCount; i++)
			{
				var argument = parameterList.GetChild(i) as CommonAcceptingNode;
				if (!IsLiteral(argument))
					return;

				try
				{
					ParameterLiterals.Add(evaluator.DispatchCall(argument));
				}
				catch (LanguageException)
				{
					return;
				}
			}
		}

		private static bool IsLiteral(CommonAcceptingNode node)
		{
			switch (node)
			{
				case AcceptingIntNode _:
				case AcceptingFloatNode _:
				case AcceptingTNullNode _:
				case AcceptingStringNode _:
				case AcceptingStrongStringNode _:
					return true;
				case AcceptingChunksNode _:
				case AcceptingStrongChunkNode _:
				case AcceptingMinusNode _:
				case AcceptingGroupNode _:
				case AcceptingVariantListNode _:
					for (var i = 0; i < node.ChildCount; i++)
						if (!IsLiteral(node.GetChild(i) as CommonAcceptingNode))
							return false;
					return true;
				default:
					return false;
			}
		}
	}
}
