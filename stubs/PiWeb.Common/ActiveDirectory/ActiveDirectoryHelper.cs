// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.ActiveDirectory.ActiveDirectoryHelper: names of users from
// the company directory. This stand-in asks no directory service: the long user name is the login name of the current
// user, and a name is resolved to itself.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ActiveDirectory
{
	public static class ActiveDirectoryHelper
	{
		public static readonly Lazy<string> LongUserName = new Lazy<string>(() => System.Environment.UserName);

		public static string ResolveActiveDirectoryName(string name)
		{
			return name;
		}
	}
}
