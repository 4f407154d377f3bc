using System;

namespace Report.Tests
{
	/// <summary>
	/// Runs a check in an application domain of its own. Under Mono, which has no WPF, a type whose load fails (an
	/// element type, which holds WPF types) stays broken for the rest of its domain, and so for every later test.
	/// </summary>
	internal static class OwnDomain
	{
		public static void Run(CrossAppDomainDelegate check)
		{
			var domain = AppDomain.CreateDomain(check.Method.Name, null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.DoCallBack(check);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
