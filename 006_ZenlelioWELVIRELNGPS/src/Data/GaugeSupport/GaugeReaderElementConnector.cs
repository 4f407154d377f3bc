using System;

namespace Zenlelio.WELVIREL.NGPS.Data.GaugeSupport {
	/// <summary>
	/// Connects an element to one device of the gauge service: while active, it passes on the
	/// readings of the device with <see cref="DeviceIndex"/> on <see cref="GaugeChannel"/> (any
	/// channel where the device cannot select one), only triggered readings where
	/// <see cref="NeedsTrigger"/> is set.
	/// </summary>
	public class GaugeReaderElementConnector {
		#region members

		private readonly IGaugeService _GaugeService;
		private IGaugeDevice _Device;
		private int _DeviceIndex = -1;
		private bool _IsActive;

		#endregion

		#region constructors

		public GaugeReaderElementConnector( IGaugeService gaugeService ) {
			_GaugeService = gaugeService ?? throw new ArgumentNullException( nameof( gaugeService ) );
			_GaugeService.DeviceListChanged += GaugeServiceOnDeviceListChanged;
		}

		#endregion

		#region events

		/// <summary>
		/// A reading for the element; raised on the thread of the device.
		/// </summary>
		public event EventHandler<MeasurementEventArgs> NewMeasurement;

		#endregion

		#region properties

		public int GaugeChannel { get; set; }

		public bool NeedsTrigger { get; set; }

		/// <summary>
		/// The index of the device; -1 for none.
		/// </summary>
		public int DeviceIndex {
			get => _DeviceIndex;
			set {
				if( _DeviceIndex == value )
					return;

				_DeviceIndex = value;
				ConnectDevice();
			}
		}

		public bool IsActive {
			get => _IsActive;
			set {
				if( _IsActive == value )
					return;

				_IsActive = value;
				ConnectDevice();
			}
		}

		#endregion

		#region methods

		private void ConnectDevice() {
			if( _Device != null ) {
				_Device.NewMeasurement -= DeviceOnNewMeasurement;
				_Device = null;
			}

			if( !_IsActive || _DeviceIndex < 0 )
				return;

			_Device = _GaugeService.GetDevice( _DeviceIndex );
			if( _Device != null )
				_Device.NewMeasurement += DeviceOnNewMeasurement;
		}

		private void GaugeServiceOnDeviceListChanged( object sender, EventArgs e ) {
			ConnectDevice();
		}

		private void DeviceOnNewMeasurement( object sender, MeasurementEventArgs e ) {
			var device = sender as IGaugeDevice ?? _Device;
			if( device != null && device.SupportsChannelSelection && e.Channel != GaugeChannel )
				return;

			if( NeedsTrigger && !e.Triggered )
				return;

			NewMeasurement?.Invoke( this, e );
		}

		#endregion
	}
}
