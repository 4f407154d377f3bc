using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Gauge service factory for reports without gauge devices: it registers no service.
	/// </summary>
	public sealed class NullGaugeServiceFactory : IGaugeServiceFactory
	{
		public void RegisterService(Report report, SimpleSingletonInstanceContainer container)
		{
		}
	}
}
