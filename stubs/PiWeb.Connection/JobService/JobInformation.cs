// Stand-in for the connection library's job service: a job (like watching a part) of the current user.
using System;

namespace JobService
{
	public class JobInformation
	{
		public Guid Uuid { get; set; }

		public string JobType { get; set; }

		public Guid PartUuid { get; set; }
	}
}
