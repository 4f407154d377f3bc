// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.RenderServiceProvider: gives the application's
// render service (the stand-in render service, see SimpleX.Extensions).
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	/// <summary>
	/// Gives the application's render service.
	/// </summary>
	public sealed class RenderServiceProvider
	{
		private RenderService _RenderService;

		public static RenderServiceProvider Provider { get; } = new RenderServiceProvider();

		/// <summary>
		/// The render service; created on first use.
		/// </summary>
		public RenderService RenderService
		{
			get => _RenderService ?? ( _RenderService = new RenderService() );
			set => _RenderService = value;
		}
	}
}
