// Stand-in for the outside expression library: a system variable defined by an expression of the user.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// Evaluates its expression in the context of each call, so it sees the caller's variables and user data.
	/// </summary>
	public class UserDefinedSystemVar : SystemVar
	{
		private CommonAcceptingNode _Tree;

		public UserDefinedSystemVar(string name, string expression, string title = null, SystemVarCategory category = null)
			: base(name, category ?? BasicSystemVarCategories.UserDefined, title ?? name)
		{
			Expression = expression ?? throw new ArgumentNullException(nameof(expression));
		}

		public string Expression { get; }

		public override object GetValue(CallingContext context, params object[] arguments)
		{
			PrepareArguments(arguments);
			var tree = _Tree ?? (_Tree = SystemExpressionEngine.ThreadInstance.Parse(Expression, true));
			return SystemExpressionEngine.ThreadInstance.Eval(context, tree, Expression, out SystemVar _);
		}
	}
}
