// Stand-in for the data-service client library: the interface versions a server supports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public sealed class InterfaceVersionRange
	{
		public InterfaceVersionRange( IEnumerable<Version> supportedVersions )
		{
			SupportedVersions = ( supportedVersions ?? Enumerable.Empty<Version>() ).ToArray();
		}

		public Version[] SupportedVersions { get; }
	}
}
