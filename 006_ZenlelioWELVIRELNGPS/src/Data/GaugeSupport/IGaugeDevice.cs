using System;

namespace Zenlelio.WELVIREL.NGPS.Data.GaugeSupport {
	/// <summary>
	/// DeviceIndex is the key that IGaugeService.GetDevice uses to look devices up.
	/// </summary>
	public interface IGaugeDevice {

		/// <summary>
		/// An event fired when a measurement is taken with the gage device.
		/// </summary>
		event EventHandler<MeasurementEventArgs> NewMeasurement;

		/// <summary>
		/// The name of the device.
		/// </summary>
		string DeviceName { get; }

		/// <summary>
		/// The index of the device.
		/// </summary>
		int DeviceIndex { get; }

		/// <summary>
		/// Indicates whether this device supports channel selection.
		/// </summary>
		bool SupportsChannelSelection { get; }

		/// <summary>
		/// Indicates whether this device can be triggered.
		/// </summary>
		bool SupportsTrigger { get; }
	}
}
