// Stand-in for the connection library's cloud management service: a subscription of the signed-in user, with its
// state and the user's access to it (for the cloud licensing view models).
using System;

namespace CloudManagamentService
{
	public class Subscription
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public SubscriptionState State { get; set; }

		public SubscriptionAccess Access { get; set; }
	}

	public enum SubscriptionState
	{
		Active,
		Inactive
	}

	public enum SubscriptionAccess
	{
		User,
		Administrator
	}
}
