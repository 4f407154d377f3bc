// Stand-in for the outside expression library: a system variable whose value comes from a callback of its publisher.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// The callback and the parameters are attached by <see cref="ParameterSystemVarBuilder"/>.
	/// </summary>
	public class ExternalSystemVar : SystemVar
	{
		private Func<SystemVar, CallingContext, object[], object> _Callback;

		public ExternalSystemVar(string name, SystemVarCategory category, string title)
			: base(name, category, title)
		{
		}

		/// <summary>
		/// Attaches the computation and the parameters it takes.
		/// </summary>
		public void SetCallback(Func<SystemVar, CallingContext, object[], object> callback, SystemVarParameterInfo[] parameterInfos)
		{
			_Callback = callback ?? throw new ArgumentNullException(nameof(callback));
			ParameterInfos = parameterInfos;
		}

		public override object GetValue(CallingContext context, params object[] arguments)
		{
			if (_Callback == null)
				throw new InvalidOperationException($"The system variable {Name} has no computation.");

			return _Callback(this, context, PrepareArguments(arguments));
		}

		/// <summary>
		/// A copy that shares the publisher's settings but gets its own computation and parameters.
		/// </summary>
		internal ExternalSystemVar CloneForOverload()
		{
			var clone = (ExternalSystemVar)MemberwiseClone();
			clone._Callback = null;
			clone.ParameterInfos = new SystemVarParameterInfo[0];
			clone.IsDefaultOverload = false;
			return clone;
		}
	}
}
