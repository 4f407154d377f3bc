using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Data.GaugeSupport {
	/// <summary>
	/// The service for each report is registered in the container passed with that report.
	/// </summary>
	public interface IGaugeServiceFactory {

		/// <summary>
		/// Registers a service using <paramref name="container" />.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="container">The container to register the service.</param>
		void RegisterService(Report report, SimpleSingletonInstanceContainer container);
	}
}
