// Stand-in for the outside expression library: system variables computed by a callback with typed parameters.

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class ParameterSystemVar<TResult> : ExternalSystemVar
	{
		public ParameterSystemVar(string name, ParameterSystemVarCallbackHandler<TResult> handler, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			ParameterSystemVarBuilder.Build(this, handler);
		}
	}

	public class ParameterSystemVar<TResult, T1> : ExternalSystemVar
	{
		public ParameterSystemVar(string name, string parameter1Description, ParameterSystemVarCallbackHandler<TResult, T1> handler, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			ParameterSystemVarBuilder.Build(this, handler, parameter1Description);
		}
	}

	public class ParameterSystemVar<TResult, T1, T2> : ExternalSystemVar
	{
		public ParameterSystemVar(string name, string parameter1Description, string parameter2Description, ParameterSystemVarCallbackHandler<TResult, T1, T2> handler, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			ParameterSystemVarBuilder.Build(this, handler, parameter1Description, parameter2Description);
		}
	}

	public class ParameterSystemVar<TResult, T1, T2, T3> : ExternalSystemVar
	{
		public ParameterSystemVar(string name, string parameter1Description, string parameter2Description, string parameter3Description, ParameterSystemVarCallbackHandler<TResult, T1, T2, T3> handler, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			ParameterSystemVarBuilder.Build(this, handler, parameter1Description, parameter2Description, parameter3Description);
		}
	}
}
