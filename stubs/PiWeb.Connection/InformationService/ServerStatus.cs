// Stand-in for the connection library's information service: which of a server's services run.
namespace InformationService
{
	public class ServerStatus
	{
		public bool DataServiceAvailable { get; set; }

		public bool RawDataServiceAvailable { get; set; }

		public bool JobServiceAvailable { get; set; }

		public bool NotificationServiceAvailable { get; set; }

		public bool AlarmServiceAvailable { get; set; }
	}
}
