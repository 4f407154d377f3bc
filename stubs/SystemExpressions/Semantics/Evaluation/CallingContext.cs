// Stand-in for the outside expression library: what a system variable sees of the evaluation that calls it.
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	public class CallingContext
	{
		public CallingContext(object userData)
			: this(userData, null, null, null)
		{
		}

		public CallingContext(object userData, ISystemVarCollection systemVariables, FormatInformations formatInformations, CallStackFrame currentStackFrame)
		{
			UserData = userData;
			SystemVariables = systemVariables;
			FormatInformations = formatInformations;
			CurrentStackFrame = currentStackFrame;
		}

		/// <summary>
		/// The data the caller of the evaluation handed in, e.g. the element being drawn.
		/// </summary>
		public object UserData { get; }

		/// <summary>
		/// The variables the expression is resolved against, or null outside an evaluation.
		/// </summary>
		public ISystemVarCollection SystemVariables { get; }

		public FormatInformations FormatInformations { get; }

		/// <summary>
		/// The call being computed, with the calls around it.
		/// </summary>
		public CallStackFrame CurrentStackFrame { get; }

		public SystemVar CurrentSystemVar => CurrentStackFrame?.SystemVar;
	}

	/// <summary>
	/// One call of a system variable within an evaluation.
	/// </summary>
	public class CallStackFrame
	{
		public CallStackFrame(SystemVar systemVar, string expression, CallStackFrame parent)
		{
			SystemVar = systemVar;
			Expression = expression;
			Parent = parent;
		}

		public SystemVar SystemVar { get; }

		/// <summary>
		/// The name or text of the expression being evaluated.
		/// </summary>
		public string Expression { get; }

		public CallStackFrame Parent { get; }

		public override string ToString()
		{
			var text = SystemVar?.Name + " in " + Expression;
			return Parent == null ? text : text + " <- " + Parent;
		}
	}
}
