// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.NumericValueListPropertyViewModel:
// edits the parts of a value (e.g. X and Y of a point) with one number editor each.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class NumericValueListPropertyViewModel : PropertyViewModelBase
	{
		public NumericValueListPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Items = Enumerable.Range(0, model.ChildCount)
				.Select(index => new NumericValuePropertyViewModel(model.GetChild(index), metadata))
				.ToList();

			Refresh();
		}

		/// <summary>One editor per part, in the order of the parts.</summary>
		public IReadOnlyList<NumericValuePropertyViewModel> Items { get; }

		protected override void RefreshRequested()
		{
			foreach (var item in Items)
				item.Refresh();

			HasDifferentValues = Items.Any(item => item.HasDifferentValues);
		}
	}
}
