// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.ColorValuePropertyViewModel: edits a
// composite entry of a color (first member) and a number (second member) in one line.
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class ColorValuePropertyViewModel : PropertyViewModelBase
	{
		public ColorValuePropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Color = new ColorPropertyViewModel(model.GetChild(0));
			Value = new NumericValuePropertyViewModel(model.GetChild(model.ChildCount > 1 ? 1 : 0), metadata);
			Refresh();
		}

		public ColorPropertyViewModel Color { get; }

		public NumericValuePropertyViewModel Value { get; }

		protected override void RefreshRequested()
		{
			Color.Refresh();
			Value.Refresh();
			HasDifferentValues = Color.HasDifferentValues || Value.HasDifferentValues;
		}
	}
}
