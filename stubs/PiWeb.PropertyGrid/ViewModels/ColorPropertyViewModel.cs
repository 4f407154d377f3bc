// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ColorPropertyViewModel: the editor of
// a color; null when the edited objects differ.
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class ColorPropertyViewModel : PropertyViewModelBase
	{
		private Color? _Value;

		public ColorPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		public Color? Value
		{
			get => _Value;
			set
			{
				if (Update(ref _Value, value) && !IsRefreshing && value.HasValue)
					Model.Value = value.Value;
			}
		}

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.Select(value => value as Color?).HasOneDistinctValue(out var value);
			Value = HasDifferentValues ? null : value;
		}
	}
}
