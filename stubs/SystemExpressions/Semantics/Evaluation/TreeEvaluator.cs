// Stand-in for the outside expression library: computes the value of an expression tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	/// <summary>
	/// Everything an evaluation needs besides the tree.
	/// </summary>
	public class EvaluationContext
	{
		public EvaluationContext(ISystemVarCollection systemVariables, object userData, FormatInformations formatInformations, string expressionName, CallStackFrame parentFrame)
		{
			SystemVariables = systemVariables;
			UserData = userData;
			FormatInformations = formatInformations ?? new FormatInformations();
			ExpressionName = expressionName;
			ParentFrame = parentFrame;
		}

		public ISystemVarCollection SystemVariables { get; }

		public object UserData { get; }

		public FormatInformations FormatInformations { get; }

		public string ExpressionName { get; }

		public CallStackFrame ParentFrame { get; }
	}

	/// <summary>
	/// Values: text outside "$" areas and in quotes is text; a text made of several parts joins the display
	/// texts of the parts, a text of one part keeps the part's value. Numbers without '.' or exponent are
	/// whole numbers. + adds numbers, joins texts (if one side is a text) and lists; - * / % ** compute with
	/// numbers, / always gives a decimal. Any arithmetic with null gives null. x[i] is the i-th item
	/// (from 0) of a list or text, or null. "if c then a else b" computes only the chosen branch.
	/// Calls resolve the name with the number of arguments (missing trailing arguments take their defaults,
	/// see <see cref="Resolve"/>); "$(Name)" reads a property via GetProperty.
	/// </summary>
	public class TreeEvaluator
	{
		private readonly EvaluationContext _Context;
		private readonly List<SystemVar> _EncounteredSystemVars = new List<SystemVar>();
		private CallStackFrame _Frame;

		public TreeEvaluator(EvaluationContext context)
		{
			_Context = context ?? throw new ArgumentNullException(nameof(context));
			_Frame = context.ParentFrame;
		}

		/// <summary>
		/// The system variables called so far, outer calls before their arguments.
		/// </summary>
		public IList<SystemVar> EncounteredSystemVars => _EncounteredSystemVars;

		public object DispatchCall(ITree node)
		{
			switch (node)
			{
				case null:
					return null;
				case CommonAcceptingNode accepting when accepting.Error != null:
					throw new ParseException(accepting.Error) { Callstack = _Frame };
				case AcceptingRootChunksNode _:
				case AcceptingChunksNode _:
				case AcceptingStrongChunkNode _:
					return Join(node);
				case AcceptingStringNode text:
					return node.Parent is AcceptingChunksNode ? Unescape(text.Text) : text.Text;
				case AcceptingStrongStringNode _:
				case AcceptingFreeQuoteNode _:
					return node.Text;
				case AcceptingMathNode _:
				case AcceptingGroupNode _:
					return node.ChildCount == 0 ? null : DispatchCall(node.GetChild(0));
				case AcceptingIntNode _:
					return ReadInteger(node.Text);
				case AcceptingFloatNode _:
					return double.Parse(node.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
				case AcceptingTNullNode _:
					return null;
				case AcceptingVariantListNode _:
					return Children(node).Select(DispatchCall).ToArray();
				case AcceptingIfNode _:
					return TypeTools.EvalAsBool(DispatchCall(node.GetChild(0))) ? DispatchCall(node.GetChild(1)) : DispatchCall(node.GetChild(2));
				case AcceptingIndexNode _:
					return Index(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)));
				case AcceptingPlusNode _:
					return Plus(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)));
				case AcceptingMinusNode _:
					return node.ChildCount == 1
						? Arithmetic(0, DispatchCall(node.GetChild(0)), (a, b) => a - b, (a, b) => a - b)
						: Arithmetic(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)), (a, b) => a - b, (a, b) => a - b);
				case AcceptingTimesNode _:
					return Arithmetic(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)), (a, b) => a * b, (a, b) => a * b);
				case AcceptingDivNode _:
					return Arithmetic(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)), null, (a, b) => a / b);
				case AcceptingModNode _:
					return Arithmetic(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)), (a, b) => b == 0 ? throw new DivideByZeroException() : a % b, (a, b) => a % b);
				case AcceptingExpoNode _:
					return Arithmetic(DispatchCall(node.GetChild(0)), DispatchCall(node.GetChild(1)), null, Math.Pow);
				case AcceptingFunctionNode _:
					return Call(FunctionName(node), (node.ChildCount > 1 ? Children(node.GetChild(1)) : Enumerable.Empty<ITree>()).Select(DispatchCall).ToArray());
				case AcceptingDollarIdNode _:
				case AcceptingIdNode _:
					return Call(FunctionName(node.Parent), new object[0]);
				case AcceptingPropertyNode _:
					return Call("GetProperty", new object[] { node.GetChild(0)?.Text });
				case AcceptingParameterListNode _:
					return Children(node).Select(DispatchCall).ToArray();
			}

			throw new EvaluationException($"The expression part {node.Text} cannot be evaluated.") { Callstack = _Frame };
		}

		/// <summary>
		/// The function name of a call node: the identifier, or the dollar name without its '$'.
		/// </summary>
		public static string FunctionName(ITree functionNode)
		{
			var id = functionNode?.ChildCount > 0 ? functionNode.GetChild(0) : null;
			switch (id)
			{
				case AcceptingDollarIdNode dollar:
					return dollar.Text?.TrimStart('$');
				case AcceptingIdNode plain:
					return plain.Text;
				default:
					return null;
			}
		}

		/// <summary>
		/// The variable a call with the name and argument count means: the overload with exactly that many
		/// parameters, else the shortest one whose further parameters all have default values.
		/// </summary>
		public static SystemVar Resolve(ISystemVarCollection variables, string name, int argumentCount)
		{
			if (variables == null || name == null)
				return null;

			return variables.GetVariable(name, argumentCount)
				?? variables.GetVariables(name)
					.Where(v => v.ParameterInfos.Length > argumentCount && v.ParameterInfos.Skip(argumentCount).All(p => p.HasDefaultValue))
					.OrderBy(v => v.ParameterInfos.Length)
					.FirstOrDefault();
		}

		/// <summary>
		/// The number of arguments of a call node.
		/// </summary>
		public static int ArgumentCount(ITree functionNode)
		{
			return functionNode?.ChildCount > 1 ? functionNode.GetChild(1).ChildCount : 0;
		}

		private static IEnumerable<ITree> Children(ITree node)
		{
			for (var i = 0; i < node.ChildCount; i++)
				yield return node.GetChild(i);
		}

		private object Join(ITree node)
		{
			if (node.ChildCount == 0)
				return string.Empty;
			if (node.ChildCount == 1)
				return DispatchCall(node.GetChild(0));

			var text = new StringBuilder();
			foreach (var child in Children(node))
			{
				var value = DispatchCall(child);
				if (value != null)
					text.Append(TypeTools.ConvertValue(value, SystemVarDataType.String, _Context.FormatInformations));
			}

			return text.ToString();
		}

		private object Call(string name, object[] arguments)
		{
			var variables = _Context.SystemVariables;
			var variable = Resolve(variables, name, arguments.Length);
			if (variable == null)
			{
				var known = name == null ? null : variables?.GetVariables(name);
				var message = known != null && known.Count > 0
					? $"The system variable {name} does not take {arguments.Length} argument(s)."
					: $"The system variable {name} is unknown.";
				throw new VariableNotFoundException(message, name) { Callstack = _Frame };
			}

			_EncounteredSystemVars.Add(variable);
			var frame = new CallStackFrame(variable, _Context.ExpressionName, _Frame);
			var context = new CallingContext(_Context.UserData, variables, _Context.FormatInformations, frame);
			var outer = _Frame;
			_Frame = frame;
			try
			{
				return variable.GetValue(context, arguments);
			}
			catch (LanguageException e)
			{
				if (e.Callstack == null)
					e.Callstack = frame;
				throw;
			}
			catch (Exception e)
			{
				throw new EvaluationException($"The system variable {name} could not be evaluated: {e.Message}", e) { Callstack = frame };
			}
			finally
			{
				_Frame = outer;
			}
		}

		private static object ReadInteger(string text)
		{
			if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var small))
				return small;
			if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var large))
				return large;
			return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static string Unescape(string text)
		{
			if (text == null || text.IndexOf('\\') < 0)
				return text;

			var result = new StringBuilder(text.Length);
			for (var i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
					i++;
				result.Append(text[i]);
			}

			return result.ToString();
		}

		private object Index(object target, object index)
		{
			if (target == null || index == null)
				return null;

			var position = Convert.ToInt32(TypeTools.ConvertToType(index, typeof(long)), CultureInfo.InvariantCulture);
			switch (target)
			{
				case string text:
					return position >= 0 && position < text.Length ? text[position].ToString() : null;
				case IList list:
					return position >= 0 && position < list.Count ? list[position] : null;
				case IEnumerable items:
					return items.Cast<object>().Skip(position).FirstOrDefault();
			}

			throw new EvaluationException($"A value of type {target.GetType().Name} has no items.") { Callstack = _Frame };
		}

		private object Plus(object left, object right)
		{
			if (left is string || right is string)
				return (string)TypeTools.ConvertValue(left, SystemVarDataType.String, _Context.FormatInformations) + (string)TypeTools.ConvertValue(right, SystemVarDataType.String, _Context.FormatInformations);
			if (left is object[] first && right is object[] second)
				return first.Concat(second).ToArray();
			if (left is DateTime date && TypeTools.IsNumber(right))
				return date.AddDays(Convert.ToDouble(right, CultureInfo.InvariantCulture));
			return Arithmetic(left, right, (a, b) => a + b, (a, b) => a + b);
		}

		private object Arithmetic(object left, object right, Func<long, long, long> whole, Func<double, double, double> real)
		{
			if (left == null || right == null)
				return null;

			left = Number(left);
			right = Number(right);
			if (whole != null && TypeTools.IsIntegerValue(left) && TypeTools.IsIntegerValue(right))
			{
				var result = whole(Convert.ToInt64(left, CultureInfo.InvariantCulture), Convert.ToInt64(right, CultureInfo.InvariantCulture));
				return result >= int.MinValue && result <= int.MaxValue ? (object)(int)result : result;
			}

			return real(Convert.ToDouble(left, CultureInfo.InvariantCulture), Convert.ToDouble(right, CultureInfo.InvariantCulture));
		}

		private object Number(object value)
		{
			if (TypeTools.IsNumber(value))
				return value;
			if (value is bool b)
				return b ? 1 : 0;
			if (value is string text && double.TryParse(text, NumberStyles.Float, _Context.FormatInformations.EffectiveProvider, out var parsed))
				return parsed;

			throw new EvaluationException($"The value \"{value}\" is not a number.") { Callstack = _Frame };
		}
	}
}
