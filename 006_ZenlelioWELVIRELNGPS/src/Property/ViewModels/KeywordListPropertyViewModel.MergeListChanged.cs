using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public partial class KeywordListPropertyViewModel
    {
        /// <summary>
        /// The merge list builds its entries anew on each refresh, so the check box items are built
        /// anew too, one per keyword in the merge list's order.
        /// </summary>
        private void MergeListOnListChanged(object sender, ListChangedEventArgs e)
        {
            foreach (var item in Items.Cast<ISelectableContainerViewModel>())
                item.PropertyChanged -= ItemOnPropertyChanged;

            Items.Clear();
            foreach (var entry in _MergeList)
            {
                var item = new SelectableContainerViewModel(entry.Element, GetKeywordSelectionState(entry.Element), null, false);
                item.PropertyChanged += ItemOnPropertyChanged;
                Items.Add(item);
            }
        }
    }
}
