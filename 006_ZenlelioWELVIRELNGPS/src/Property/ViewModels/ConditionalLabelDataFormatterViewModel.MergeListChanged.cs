using System.ComponentModel;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public partial class ConditionalLabelDataFormatterViewModel
    {
        /// <summary>
        /// The merge list builds its entries anew on each change, so the items are built anew as
        /// in the constructor, in the merge list's order, and the tolerance warning is checked again.
        /// </summary>
        private void MergeListOnListChanged(object sender, ListChangedEventArgs e)
        {
            Items.Clear();
            foreach (var mergeListEntry in _LabelDataConditionsMergeList)
                Items.Add(new LabelDataConditionViewModel(new LabelDataConditionEntry(_LabelDataConditionResolver, mergeListEntry, this)));

            RefreshWarning();
        }
    }
}
