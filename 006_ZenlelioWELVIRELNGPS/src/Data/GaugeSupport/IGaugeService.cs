using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Data.GaugeSupport {
	/// <summary>
	/// Subscribe to Initialized before calling Initialize, so that completion is not missed.
	/// </summary>
	public interface IGaugeService {

		/// <summary>
		/// An event fired whenever the device list changes.
		/// </summary>
		event EventHandler DeviceListChanged;

		/// <summary>
		/// An event fired after the initialization has completed.
		/// </summary>
		event EventHandler Initialized;

		/// <summary>
		/// Returns whether the device list contains devices.
		/// </summary>
		bool ContainsDevices { get; }

		/// <summary>
		/// Initializes the service.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Returns the device list.
		/// </summary>
		IReadOnlyList<IGaugeDevice> AllDevices { get; }

		/// <summary>
		/// Returns the device with the given index.
		/// </summary>
		/// <param name="deviceIndex">The device index.</param>
		IGaugeDevice GetDevice(int deviceIndex);

		/// <summary>
		/// Looks a device up by serial COM port number instead of device index.
		/// </summary>
		IGaugeDevice GetDeviceForComPort(int comPort);
	}
}
