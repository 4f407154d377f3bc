// Stand-in for the connection library's information service: what a server tells about itself.
using System;

namespace InformationService
{
	public class ServerInformation
	{
		public string Version { get; set; }

		public Uri ServiceBaseUri { get; set; }

		public string ServerName { get; set; }

		public bool ServerUseSsl { get; set; }

		public int ServerPort { get; set; }

		public string ServerInstanceName { get; set; }

		public DatabaseInformation DatabaseInformation { get; set; }
	}
}
