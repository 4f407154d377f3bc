/*
 * Offers attribute definition view models in a picker whose collection view is sorted ascending by
 * Name, so items appear alphabetically by description.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class AttributeDefinitionViewModelCollection : CollectionPickerViewModel<AttributeDefinitionViewModel> {

		public AttributeDefinitionViewModelCollection(ObservableCollection<AttributeDefinitionViewModel> model)
			: base(model) {

			_CollectionView.SortDescriptions.Add(new SortDescription(nameof(AttributeDefinitionViewModel.Name), ListSortDirection.Ascending));
		}
	}
}
