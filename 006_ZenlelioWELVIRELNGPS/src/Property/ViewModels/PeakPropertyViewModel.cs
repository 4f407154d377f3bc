using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	/// <summary>
	/// Heads the grid entry that edits a peak together with the pen it is drawn with; the peak and the
	/// pen are the members of the entry and are edited below it.
	/// </summary>
	public class PeakPropertyViewModel : GroupPropertyViewModel
	{
		public PeakPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
		}
	}
}
