/*
 * Entry view models are themselves containers, so entries can nest under other entries and form a
 * tree.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Entity class to be used within a property grid.
    /// </summary>
    public interface IAttributePropertyGridEntryViewModel : IAttributePropertyGridContainerViewModel
    {
        string Title { get; }

        AttributePropertyGridEntity Entity { get; }

        bool IsSelected { get; set; }

        bool IsExpanded { get; set; }

        bool IsModified { get; }

        /// <summary>
        /// Settable, so the owning container can be reassigned; it may be another entry, since
        /// entries are containers too.
        /// </summary>
        IAttributePropertyGridContainerViewModel Parent { get; set; }

        void ApplyChanges();

        AttributePropertyGridEntry GetEntry();

        bool Moved { get; set; }
    }

}
