/*
 * Gives a list collection view its own SortDescriptions collection in place of the base one.
 * Descriptions put there are kept, but the base view's sorting never sees them, so they do not
 * reorder the items.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeTableCollectionView : ListCollectionView
    {
        private SortDescriptionCollection _SortDescriptions = new SortDescriptionCollection();

        public override SortDescriptionCollection SortDescriptions
        {
            get => this._SortDescriptions;
        }

        public AttributeTableCollectionView(IList items) : base(items)
        {
        }
    }
}
