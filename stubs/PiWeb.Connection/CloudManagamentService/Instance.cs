// Stand-in for the connection library's cloud management service: a cloud instance (a server) of a subscription
// (for the cloud licensing view models).
namespace CloudManagamentService
{
	public class Instance
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public InstanceState State { get; set; }
	}

	public enum InstanceState
	{
		Enabled,
		Disabled
	}
}
