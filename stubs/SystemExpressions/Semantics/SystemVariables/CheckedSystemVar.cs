// Stand-in for the outside expression library: a system variable that checks its arguments before computing.
using System;
using log4net;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// Subclasses set <see cref="SystemVar._ParameterInfos"/> and compute the value from arguments that are
	/// already completed with defaults and converted to the parameters' types.
	/// </summary>
	public abstract class CheckedSystemVar : SystemVar
	{
		protected static readonly ILog Log = LogManager.GetLogger(typeof(CheckedSystemVar));

		protected CheckedSystemVar(string name, SystemVarCategory category, string title)
			: base(name, category, title)
		{
		}

		public override object GetValue(CallingContext context, params object[] arguments)
		{
			object[] prepared;
			try
			{
				prepared = PrepareArguments(arguments);
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				throw new EvaluationException($"The arguments of the system variable {Name} do not fit its parameters.", e);
			}

			return ComputeValue(context, prepared);
		}

		protected abstract object ComputeValue(CallingContext context, object[] parameterValues);
	}
}
