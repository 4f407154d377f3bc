// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.BoolPropertyViewModel: the check box
// editor of a bool; null when the edited objects differ.
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class BoolPropertyViewModel : PropertyViewModelBase
	{
		private bool? _Value;

		public BoolPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		public bool? Value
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
			HasDifferentValues = !Model.Values.Select(value => value as bool?).HasOneDistinctValue(out var value);
			Value = HasDifferentValues ? null : value;
		}
	}
}
