/*
 * Marks classes, structs, methods or properties so that their dynamic callable is excluded from
 * system variable selection whenever the CMM feature switch is on.
 */
using System;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;


namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;

/// <summary> This attribute excludes a dynamic callable from the CMM.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
public class ExcludeFromCmmAttribute : SystemVariableSelectionAttribute
{
	/// <inheritdoc />
	public override bool IsExcluded(IDynamicCallable callable)
	{
		// The callable is not inspected, so every marked callable is excluded or kept based only
		// on this static switch.
		return PiWebFeatureSwitch.IsCmm;
	}
}
