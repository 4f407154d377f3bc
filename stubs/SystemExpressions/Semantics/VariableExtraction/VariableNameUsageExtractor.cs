// Stand-in for the outside expression library: finds the names of the variables an expression tree calls.
using System.Collections.Generic;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.VariableExtraction
{
	/// <summary>
	/// Collects the names of all calls in the tree, without resolving them; "$(Name)" counts as a call of GetProperty.
	/// </summary>
	public class VariableNameUsageExtractor
	{
		public ISet<string> SystemVars { get; } = new HashSet<string>();

		public void DispatchCall(ITree node)
		{
			if (node == null)
				return;

			switch (node)
			{
				case AcceptingFunctionNode _:
					var name = TreeEvaluator.FunctionName(node);
					if (!string.IsNullOrEmpty(name))
						SystemVars.Add(name);
					break;
				case AcceptingPropertyNode _:
					SystemVars.Add("GetProperty");
					break;
			}

			for (var i = 0; i < node.ChildCount; i++)
				DispatchCall(node.GetChild(i));
		}
	}
}
