// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.DateTimePropertyViewModel: the editor
// of a date and time; null when the edited objects differ or hold none.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class DateTimePropertyViewModel : PropertyViewModelBase
	{
		private DateTime? _Value;

		public DateTimePropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		public DateTime? Value
		{
			get => _Value;
			set
			{
				if (Update(ref _Value, value) && !IsRefreshing)
					Model.Value = value;
			}
		}

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.Select(value => value as DateTime?).HasOneDistinctValue(out var value);
			Value = HasDifferentValues ? null : value;
		}
	}
}
