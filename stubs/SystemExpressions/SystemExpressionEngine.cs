// Stand-in for the outside expression library: reads, evaluates and writes system expressions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions
{
	/// <summary>
	/// The entry point of the expression language. An instance is used by one thread at a time; take
	/// <see cref="ThreadInstance"/>. See <see cref="ExpressionTreeBuilder"/> for the syntax and
	/// <see cref="TreeEvaluator"/> for the values.
	/// </summary>
	public class SystemExpressionEngine
	{
		private const int ParsedCacheSize = 200;

		[ThreadStatic]
		private static SystemExpressionEngine _ThreadInstance;

		private readonly Dictionary<(string, bool), CommonAcceptingNode> _Parsed = new Dictionary<(string, bool), CommonAcceptingNode>();

		public static SystemExpressionEngine ThreadInstance => _ThreadInstance ?? (_ThreadInstance = new SystemExpressionEngine());

		#region reading

		/// <summary>
		/// Reads the expression. With parsePsSystemVariables, "$Name" outside braces is a call as well;
		/// without it, only "${...}" and "$(...)" areas are. Trees are shared per thread and must not be changed.
		/// A text with a syntax error throws a <see cref="ParseException"/> that tells the position.
		/// </summary>
		public CommonAcceptingNode Parse(string expression, bool parsePsSystemVariables)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			var key = (expression, parsePsSystemVariables);
			if (_Parsed.TryGetValue(key, out var tree))
				return tree;

			tree = ExpressionTreeBuilder.Build(expression, parsePsSystemVariables);
			var error = Descendants(tree).OfType<CommonAcceptingNode>().FirstOrDefault(n => n.Error != null);
			if (error != null)
			{
				var token = error.TokenList[error.TokenStopIndex];
				throw new ParseException(error.Error) { Position = new PositionInformation(token.Line - 1, token.CharPositionInLine) };
			}

			if (_Parsed.Count >= ParsedCacheSize)
				_Parsed.Clear();
			return _Parsed[key] = tree;
		}

		#endregion

		#region evaluation

		public object ParseAndEval(ISystemVarCollection variables, object userData, string expression, out SystemVar systemVar)
		{
			return ParseAndEval(variables, userData, expression, expression, null, out systemVar);
		}

		public object ParseAndEval(ISystemVarCollection variables, object userData, string expression, FormatInformations formatInformations)
		{
			return ParseAndEval(variables, userData, expression, expression, formatInformations, out _);
		}

		public object ParseAndEval(ISystemVarCollection variables, object userData, string expression, FormatInformations formatInformations, out SystemVar systemVar)
		{
			return ParseAndEval(variables, userData, expression, expression, formatInformations, out systemVar);
		}

		/// <summary>
		/// Reads and evaluates the expression; systemVar is the first variable called, the outermost one.
		/// A null expression gives null.
		/// </summary>
		public object ParseAndEval(ISystemVarCollection variables, object userData, string expression, string expressionName, FormatInformations formatInformations, out SystemVar systemVar)
		{
			systemVar = null;
			if (expression == null)
				return null;

			return Evaluate(new EvaluationContext(variables, userData, formatInformations, expressionName, null), Parse(expression, true), out systemVar);
		}

		public object Eval(ISystemVarCollection variables, object userData, CommonAcceptingNode tree, out SystemVar systemVar)
		{
			return Eval(variables, userData, null, tree, out systemVar);
		}

		public object Eval(ISystemVarCollection variables, object userData, FormatInformations formatInformations, CommonAcceptingNode tree, out SystemVar systemVar)
		{
			return Evaluate(new EvaluationContext(variables, userData, formatInformations, null, null), tree, out systemVar);
		}

		/// <summary>
		/// Evaluates a tree within a running call, e.g. the expression of a user defined variable.
		/// </summary>
		public object Eval(CallingContext context, CommonAcceptingNode tree, string expression, out SystemVar systemVar)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			return Evaluate(new EvaluationContext(context.SystemVariables, context.UserData, context.FormatInformations, expression, context.CurrentStackFrame), tree, out systemVar);
		}

		private static object Evaluate(EvaluationContext context, CommonAcceptingNode tree, out SystemVar systemVar)
		{
			if (tree == null)
				throw new ArgumentNullException(nameof(tree));

			var evaluator = new TreeEvaluator(context);
			try
			{
				return evaluator.DispatchCall(tree);
			}
			finally
			{
				systemVar = evaluator.EncounteredSystemVars.FirstOrDefault();
			}
		}

		#endregion

		#region analysis

		/// <summary>
		/// The variable of an expression that is one single call, like "${Name(1)}", or null (also for a text
		/// that cannot be read).
		/// </summary>
		public SystemVar ExtractTopLevelSystemVariable(string expression, ISystemVarCollection variables)
		{
			return ExtractTopLevelSystemVariable(TryParse(expression), variables);
		}

		public static SystemVar ExtractTopLevelSystemVariable(CommonAcceptingNode tree, ISystemVarCollection variables)
		{
			var call = FindTopLevelCall(tree);
			return call == null ? null : TreeEvaluator.Resolve(variables, TreeEvaluator.FunctionName(call), TreeEvaluator.ArgumentCount(call));
		}

		/// <summary>
		/// Like <see cref="ExtractTopLevelSystemVariable(string, ISystemVarCollection)"/>, and gives the name and
		/// the arguments of the call. Literal arguments are read; other arguments are computed when
		/// evaluateArguments is set and are null otherwise.
		/// </summary>
		public SystemVar ExtractTopLevelSystemVariableWithArguments(string expression, ISystemVarCollection variables, bool evaluateArguments, out string name, out object[] arguments)
		{
			name = null;
			arguments = new object[0];

			var call = FindTopLevelCall(TryParse(expression));
			if (call == null)
				return null;

			name = TreeEvaluator.FunctionName(call);
			var count = TreeEvaluator.ArgumentCount(call);
			arguments = new object[count];
			for (var i = 0; i < count; i++)
			{
				var argument = (CommonAcceptingNode)call.GetChild(1).GetChild(i);
				if (evaluateArguments || IsLiteral(argument))
				{
					try
					{
						arguments[i] = new TreeEvaluator(new EvaluationContext(variables, null, null, expression, null)).DispatchCall(argument);
					}
					catch (LanguageException)
					{
						arguments[i] = null;
					}
				}
			}

			return TreeEvaluator.Resolve(variables, name, count);
		}

		/// <summary>
		/// The variables that the tree calls, each with the node of its first call.
		/// </summary>
		public static IDictionary<SystemVar, CommonAcceptingNode> ExtractSystemVariableUsage(CommonAcceptingNode tree, ISystemVarCollection variables)
		{
			var usage = new Dictionary<SystemVar, CommonAcceptingNode>();
			if (tree == null || variables == null)
				return usage;

			foreach (var call in Descendants(tree).OfType<AcceptingFunctionNode>())
			{
				var variable = TreeEvaluator.Resolve(variables, TreeEvaluator.FunctionName(call), TreeEvaluator.ArgumentCount(call));
				if (variable != null && !usage.ContainsKey(variable))
					usage.Add(variable, call);
			}

			return usage;
		}

		/// <summary>
		/// The tree of a text that can be read, else null.
		/// </summary>
		private CommonAcceptingNode TryParse(string expression)
		{
			try
			{
				return expression == null ? null : Parse(expression, true);
			}
			catch (ParseException)
			{
				return null;
			}
		}

		private static IEnumerable<ITree> Descendants(ITree node)
		{
			yield return node;
			for (var i = 0; i < node.ChildCount; i++)
				foreach (var child in Descendants(node.GetChild(i)))
					yield return child;
		}

		private static AcceptingFunctionNode FindTopLevelCall(CommonAcceptingNode tree)
		{
			ITree node = tree;
			while (node != null && !(node is AcceptingFunctionNode))
			{
				var isWrapper = node is AcceptingRootChunksNode || node is AcceptingMathNode || node is AcceptingGroupNode;
				node = isWrapper && node.ChildCount == 1 ? node.GetChild(0) : null;
			}

			return node as AcceptingFunctionNode;
		}

		private static bool IsLiteral(ITree node)
		{
			switch (node)
			{
				case AcceptingIntNode _:
				case AcceptingFloatNode _:
				case AcceptingTNullNode _:
				case AcceptingStrongChunkNode _:
					return true;
				case AcceptingChunksNode _:
					return Descendants(node).Skip(1).All(n => n is AcceptingStringNode);
				case AcceptingMinusNode _:
				case AcceptingVariantListNode _:
				case AcceptingGroupNode _:
					return Descendants(node).Skip(1).All(IsLiteral);
				default:
					return false;
			}
		}

		#endregion

		#region writing

		/// <summary>
		/// The expression "${Name(arguments)}" that calls the variable; without arguments the parameters'
		/// default values are used.
		/// </summary>
		public static string GenerateCall(SystemVar variable, object[] arguments = null, IFormatProvider provider = null)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			arguments = arguments ?? variable.GetDefaultParameterValues();
			return GenerateCallExpression(variable, arguments.Select(a => TypeTools.ValueToExpression(a, provider)));
		}

		/// <summary>
		/// The expression "${Name(p1, p2)}" with the argument texts as they are; an empty text stands for null.
		/// </summary>
		public static string GenerateCallExpression(SystemVar variable, IEnumerable<string> argumentExpressions)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			var arguments = (argumentExpressions ?? Enumerable.Empty<string>()).Select(a => string.IsNullOrWhiteSpace(a) ? "null" : a).ToArray();
			return "${" + variable.Name + (arguments.Length > 0 ? "(" + string.Join(", ", arguments) + ")" : string.Empty) + "}";
		}

		/// <summary>
		/// A readable explanation of the variable: its call, and with details each parameter with its
		/// description and default value.
		/// </summary>
		public static string GenerateExplain(SystemVar variable, bool detailed)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			var text = new StringBuilder(variable.Name);
			if (variable.ParameterInfos.Length > 0)
				text.Append("(").Append(string.Join(", ", variable.ParameterInfos.Select(p => p.Name))).Append(")");

			if (detailed)
			{
				foreach (var parameter in variable.ParameterInfos)
				{
					text.AppendLine().Append(parameter.Name).Append(" [").Append(parameter.DataType).Append("]");
					if (!string.IsNullOrEmpty(parameter.Description))
						text.Append(": ").Append(parameter.Description);
					if (parameter.HasDefaultValue)
						text.Append(" = ").Append(TypeTools.ValueToExpression(parameter.DefaultValue));
				}
			}

			return text.ToString();
		}

		#endregion
	}
}
