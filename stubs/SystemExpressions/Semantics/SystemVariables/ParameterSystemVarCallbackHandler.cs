// Stand-in for the outside expression library: the computations behind parameterized system variables.
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public delegate TResult ParameterSystemVarCallbackHandler<out TResult>(SystemVar variable, CallingContext context);

	public delegate TResult ParameterSystemVarCallbackHandler<out TResult, in T1>(SystemVar variable, CallingContext context, T1 p1);

	public delegate TResult ParameterSystemVarCallbackHandler<out TResult, in T1, in T2>(SystemVar variable, CallingContext context, T1 p1, T2 p2);

	public delegate TResult ParameterSystemVarCallbackHandler<out TResult, in T1, in T2, in T3>(SystemVar variable, CallingContext context, T1 p1, T2 p2, T3 p3);

	public delegate TResult ParameterSystemVarCallbackHandler<out TResult, in T1, in T2, in T3, in T4>(SystemVar variable, CallingContext context, T1 p1, T2 p2, T3 p3, T4 p4);

	public delegate TResult ParameterSystemVarCallbackHandler<out TResult, in T1, in T2, in T3, in T4, in T5>(SystemVar variable, CallingContext context, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
}
