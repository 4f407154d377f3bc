using System;
using System.Collections.ObjectModel;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    /// <summary>
    /// Represents an overview entry for the "analyze" step.
    /// </summary>
    public class AnalyzeEntryViewModel : ViewModelBase<string>
    {
        /// <summary>
        /// Defines the state of "analyze" check.
        /// </summary>
        public enum EntryState
        {
            /// <summary> Check not yet performed. </summary>
            Normal,

            /// <summary> The check succeeded. </summary>
            Successful,

            /// <summary> The check failed. </summary>
            Failed,

            /// <summary> The check failed because of exception. </summary>
            Exception
        }

        /// <summary>
        /// Only the setters below change these fields, and each change raises a property change for
        /// binding.
        /// </summary>
        private bool _HasImportantSubEntries;

        private EntryState _State;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyzeEntryViewModel"/> class.
        /// </summary>
        /// <param name="text">Text for the item.</param>
        public AnalyzeEntryViewModel(string text) : base (text)
        {
            // Sub entries form a tree, so every entry may hold further entries of the same type.
            SubEntries = new ObservableCollection<AnalyzeEntryViewModel>();
        }

        /// <summary>
        /// Text for this item.
        /// </summary>
        public string Text => Model;

        /// <summary>
        /// Gets or sets the entry state.
        /// </summary>
        public EntryState State
        {
            get => _State;
            set => Set(ref _State, value, nameof(State));
        }

        /// <summary>
        /// Gets a value indicating that the sub entries are relevant for at least one entry point.
        /// </summary>
        public bool HasImportantSubEntries
        {
            get => _HasImportantSubEntries;
            set => Set(ref _HasImportantSubEntries, value, nameof(HasImportantSubEntries));
        }

        /// <summary>
        /// Gets the sub entries.
        /// </summary>
        public ObservableCollection<AnalyzeEntryViewModel> SubEntries { get; }

        /// <summary>
        /// Adds a new normal sub entry.
        /// </summary>
        /// <param name="text">New option text</param>
        /// <returns>Created subentry.</returns>
        public AnalyzeEntryViewModel Add(string text)
        {
            var entry = new AnalyzeEntryViewModel(text);
            SubEntries.Add(entry);

            return entry;
        }

        /// <summary>
        /// Adds an new sub entry with exception.
        /// </summary>
        /// <param name="ex">Exception that occurred.</param>
        /// <returns>Created subentry.</returns>
        public AnalyzeEntryViewModel AddException(Exception ex)
        {
            // The exception message becomes the entry text and the state is set to Exception, so
            // the entry is told apart from an ordinary failed check.
            var entry = new AnalyzeEntryViewModel(ex.Message) {State = EntryState.Exception};
            SubEntries.Add(entry);

            return entry;
        }
    }
}
