// Stand-in for the gauge service of the larger program, which reads the measuring devices (gauges) attached to the
// computer. A device is not part of this repository, so this is a plain stand-in: it finds no devices, and Initialize
// only raises Initialized. Its factory registers one for each report.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.PiWeb.Report.GaugeSupport
{
	public sealed class NoDeviceGaugeService : IGaugeService
	{
		public event EventHandler DeviceListChanged;

		public event EventHandler Initialized;

		public bool ContainsDevices => false;

		public IReadOnlyList<IGaugeDevice> AllDevices { get; } = Array.Empty<IGaugeDevice>();

		public void Initialize()
		{
			Initialized?.Invoke(this, EventArgs.Empty);
		}

		public IGaugeDevice GetDevice(int deviceIndex)
		{
			return null;
		}

		public IGaugeDevice GetDeviceForComPort(int comPort)
		{
			return null;
		}
	}

	public sealed class NoDeviceGaugeServiceFactory : IGaugeServiceFactory
	{
		public void RegisterService(NGPS.Report report, SimpleSingletonInstanceContainer container)
		{
			container.RegisterService<IGaugeService>(new NoDeviceGaugeService());
		}
	}
}
