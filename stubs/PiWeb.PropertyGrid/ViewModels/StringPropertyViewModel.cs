// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.StringPropertyViewModel: the text
// editor of a string; empty when the edited objects differ.
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class StringPropertyViewModel : PropertyViewModelBase
	{
		private string _Text;

		public StringPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		/// <summary>Setting the text writes it to all edited objects; a text the validator of the metadata refuses is replaced by its fallback value.</summary>
		public string Text
		{
			get => _Text;
			set
			{
				if (Metadata is StringPropertyMetadataAttribute metadata && metadata.Validator != null && !metadata.Validator(value))
					value = metadata.FallbackValue;

				if (Update(ref _Text, value) && !IsRefreshing)
					Model.Value = value;
			}
		}

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value);
			Text = HasDifferentValues ? string.Empty : value?.ToString();
		}
	}
}
