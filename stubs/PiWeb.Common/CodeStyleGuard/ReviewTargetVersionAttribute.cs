// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.CodeStyleGuard.ReviewTargetVersionAttribute: marks code to be
// reviewed by the named version. It has no effect at run time.
using System;

namespace Zenlelio.WELVIREL.PiWeb.CodeStyleGuard
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	public sealed class ReviewTargetVersionAttribute : Attribute
	{
		public ReviewTargetVersionAttribute(string version)
		{
			Version = version;
		}

		public string Version { get; }
	}
}
