/*
 * Event data naming the system variable that changed.
 */
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class SystemVarChangedEventArgs : EventArgs
	{
		#region Constructors

		public SystemVarChangedEventArgs(SystemVar systemVar)
		{
			SystemVar = systemVar;
		}

		#endregion

		#region Properties

		public SystemVar SystemVar { get; }

		#endregion
	}
}
