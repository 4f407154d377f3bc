// Stand-in for the outside expression library: brings expressions of older report files up to date.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public static class SystemVarConverter
	{
		/// <summary>
		/// Rewrites the expression written by the given file version into the current syntax. The current syntax
		/// reads every older expression as it is, so the text is returned unchanged.
		/// </summary>
		public static string UpdateExpression(string expression, Version version)
		{
			return expression;
		}
	}
}
