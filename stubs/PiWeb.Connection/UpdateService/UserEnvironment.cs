// Stand-in for the connection library's update service: the operating system that an update is asked for.
using System;

namespace UpdateService
{
	public class UserEnvironment
	{
		public Version OSVersion { get; set; }

		public string OSServicePack { get; set; }

		public OSArchitecture OSArchitecture { get; set; }
	}
}
