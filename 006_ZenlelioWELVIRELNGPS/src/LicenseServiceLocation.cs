using System;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Where a licence is reserved: the cloud instance and the subscription on it.
	/// </summary>
	public class LicenseServiceLocation
	{
		public string CloudUrl { get; set; }

		public Guid? SubscriptionId { get; set; }

		/// <summary>
		/// True when both are given and the URL is an absolute one.
		/// </summary>
		public bool IsValid => SubscriptionId.HasValue && Uri.IsWellFormedUriString(CloudUrl, UriKind.Absolute);
	}
}
