// Stand-in for the outside inspection plan library: the change log entry written with a change of the inspection plan.
using System;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class VersionInfo
	{
		public VersionInfo( string comment, string userName = null )
		{
			Comment = comment;
			UserName = userName;
		}

		public string Comment { get; set; }

		/// <summary>The user who made the change; null for the signed-in user.</summary>
		public string UserName { get; set; }

		/// <summary>The time from which the change is valid; null for at once.</summary>
		public DateTime? Timestamp { get; set; }

		public override string ToString() => Comment;
	}
}
