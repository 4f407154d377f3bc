// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.GroupPropertyViewModel: the head of a
// composite entry whose members are edited in the entries below it; it tells whether the members differ.
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class GroupPropertyViewModel : PropertyViewModelBase
	{
		public GroupPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		protected override void RefreshRequested()
		{
			HasDifferentValues = Enumerable.Range(0, Model.ChildCount).Any(index => !Model.GetChild(index).Values.HasOneDistinctValue(out _));
		}
	}
}
