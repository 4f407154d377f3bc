/*
 * Contract for a property grid node that owns entry view models and accepts new ones.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;

    public interface IAttributePropertyGridContainerViewModel
    {
        BulkObservableCollection<IAttributePropertyGridEntryViewModel> Items { get; }

        /// <summary>
        /// Lets callers check an entry before calling Add or Insert.
        /// </summary>
        bool CanAdd(IAttributePropertyGridEntryViewModel entry);

        void Add(IAttributePropertyGridEntryViewModel entry);

        void Insert(IAttributePropertyGridEntryViewModel entry, int index);
    }
}
