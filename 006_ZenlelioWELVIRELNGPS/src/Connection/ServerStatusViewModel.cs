/*
 * Presents a server status model's five per-service availability flags and reduces them to one
 * overall state. Each flag reads straight through to the model, so the overall state is worked out
 * again on every read.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Connection
{
	public class ServerStatusViewModel : ViewModelBase<InformationService.ServerStatus>
	{
		#region Enums

		public enum ServerStates
		{
			Running,
			PartialRunning,
			NotRunning,
		}

		#endregion // Enums

		#region Construction

		public ServerStatusViewModel( InformationService.ServerStatus model )
			: base( model )
		{
		}

		#endregion // Construction

		#region Properties

		public bool DataServiceAvailable => Model.DataServiceAvailable;

		public bool RawDataServiceAvailable => Model.RawDataServiceAvailable;

		public bool JobServiceAvailable => Model.JobServiceAvailable;

		public bool NotificationServiceAvailable => Model.NotificationServiceAvailable;

		public bool AlarmServiceAvailable => Model.AlarmServiceAvailable;

		public ServerStates OverallStatus
		{
			get
			{
				// This covers the case where all five services are available.
				if( JobServiceAvailable && RawDataServiceAvailable && DataServiceAvailable && NotificationServiceAvailable && AlarmServiceAvailable)
				{
					return ServerStates.Running;
				}

				// This is reached only if at least one flag is false. If all five are false,
				// nothing is running.
				if( JobServiceAvailable == false && RawDataServiceAvailable == false && DataServiceAvailable == false && NotificationServiceAvailable == false && AlarmServiceAvailable == false )
				{
					return ServerStates.NotRunning;
				}

				// Any mix ends here. For example, if data and raw data are available but the job
				// service is not, the result is PartialRunning.
				return ServerStates.PartialRunning;
			}
		}

		#endregion // Properties
	}
}
