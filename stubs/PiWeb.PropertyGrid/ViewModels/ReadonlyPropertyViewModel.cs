// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ReadonlyPropertyViewModel: shows a
// value as text, without editing it.
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class ReadonlyPropertyViewModel : PropertyViewModelBase
	{
		private string _Text;

		public ReadonlyPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		public string Text
		{
			get => _Text;
			private set => Set(ref _Text, value);
		}

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value);
			Text = HasDifferentValues ? string.Empty : value?.ToString();
		}
	}
}
