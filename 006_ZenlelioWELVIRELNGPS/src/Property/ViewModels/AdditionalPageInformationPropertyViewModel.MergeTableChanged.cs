using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public partial class AdditionalPageInformationPropertyViewModel
    {
        /// <summary>
        /// Keeps Items index-aligned with the merge table: one row per merged pair, built anew
        /// whenever the table is. IsCommon is set before the row is watched, so that filling the
        /// rows does not count as the user ticking it.
        /// </summary>
        private void MergeTableOnListChanged( object sender, ListChangedEventArgs e )
        {
            foreach( var item in Items )
                item.PropertyChanged -= ItemOnPropertyChanged;

            Items.Clear();
            int count = Model.Values.Count();
            foreach( var entry in _MergeTable )
            {
                var item = new StringPairViewModel( entry.Element.Key, entry.Element.Value )
                {
                    IsCommon = entry.Element.IsUnreferenced || _MergeTable.GetElements( entry ).Count() == count
                };
                item.PropertyChanged += ItemOnPropertyChanged;
                Items.Add( item );
            }
        }
    }
}
