/*
 * Edits the keyword lists of one or more pages as a set of selectable keywords. A MergeList
 * combines the keywords gathered from all non-master pages with each wrapped value's own keywords.
 * Each item's IsSelected shows whether all, none or only some of the wrapped values contain that
 * keyword. Selecting or clearing an item adds or removes that keyword in every wrapped value. A
 * text field adds new keywords.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;


namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public partial class KeywordListPropertyViewModel : PropertyViewModelBase<KeywordList>, ICollectionViewModel, IPreviewable
    {
        /// <summary>
        /// Input field behind ItemToAdd; its Text is the keyword that ExecuteInsert adds.
        /// </summary>
        private readonly StringPropertyViewModel _KeywordItemToAdd;

        private readonly IMergeList<string> _MergeList = new MergeList<string>(MergeStrategy);
        /// <summary>
        /// Keywords gathered from the page collection. UpdateGlobalKeywords only adds to it, so
        /// keywords collected earlier stay.
        /// </summary>
        private readonly ISet<string> _GlobalKeywords = new HashSet<string>();

        private IPreviewModel _Preview;

        public ObservableCollection<object> Items { get; } = new();

        public KeywordListPropertyViewModel(IPropertyConnector<KeywordList> model, IPropertyMetadata? metadata = null)
            : base(model, metadata)
        {
            this.RegisterDefaultCopyPasteActions();
            // The connector starts with a null value. The metadata commits on each modification,
            // so Text is current when InsertCommand runs.
            _KeywordItemToAdd = new StringPropertyViewModel(new UniversalPropertyConnector<string>(null), StringPropertyMetadata);
            _MergeList.ListChanged += MergeListOnListChanged;
            Refresh();
        }

        public ICommand InsertCommand => new RelayCommand(ExecuteInsert);

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter here; other property changes on items are ignored.
            if (e.PropertyName != nameof(ISelectableContainerViewModel.IsSelected))
                return;

            var itemViewModel = (ISelectableContainerViewModel)sender;
            var keyword = (string)itemViewModel.Content;

            if (itemViewModel.IsSelected == true)
            {
                AddKeyword(keyword);
            }
            else
            {
                RemoveKeyword(keyword);
            }
        }

        private void AddKeyword(string keyword)
            => Model.Values = Model.Values.Select(words => new KeywordList((words?.Values ?? Enumerable.Empty<string>()).Append(keyword)));

        private void RemoveKeyword(string keyword)
            => Model.Values = Model.Values.Select(words => new KeywordList((words?.Values ?? Enumerable.Empty<string>()).Where(word => word != keyword)));

        private void ExecuteInsert()
        {
            var keyword = _KeywordItemToAdd.Text?.Trim();

            // Blank input and keywords already in the merge list, including keywords from other
            // pages, are ignored, and the text is kept. Otherwise the keyword is trimmed, added
            // and the field cleared.
            if (!string.IsNullOrEmpty(keyword) && _MergeList.All(entry => entry.Element != keyword))
            {
                AddKeyword(keyword);
                _KeywordItemToAdd.Text = "";
            }
        }

        private void UpdateGlobalKeywords()
        {
            // Only the first wrapped object is checked. If it is not a live Page with a
            // PageCollection, the set is left as it is.
            if (Model.GetWrappedObjects(1).First() is not Page page || page.IsDisposed || page.PageCollection == null)
                return;

            foreach (var keyword in page.PageCollection.Where(p => p is not MasterPage && p.KeywordList != null).SelectMany(p => p.KeywordList.Values))
            {
                _GlobalKeywords.Add(keyword);
            }
        }

        private bool? GetKeywordSelectionState(string keyword)
        {
            var allWords = Model.Values.ToList();
            var count    = allWords.FilterNull().Count(keywords => keywords.Values.Contains(keyword));

            // Tri-state result: with 3 wrapped values of which 2 contain the keyword, count is 2,
            // so null (mixed) is returned. 3 gives true and 0 gives false.
            if (count > 0 && count < allWords.Count)
                return null;

            return count != 0;
        }

        protected override void RefreshRequested()
        {
            UpdateGlobalKeywords();

            // The global keyword editor comes first, followed by one editor per wrapped value.
            _MergeList.Refresh(new[] { new SimpleStringEditor(_GlobalKeywords) }.Concat(Model.Values.Select(words => new SimpleStringEditor(words?.Values))));

            foreach (var item in Items.Cast<ISelectableContainerViewModel>())
            {
                // Detaching the handler while IsSelected is set keeps this refresh from writing
                // keywords back into the model.
                item.PropertyChanged -= ItemOnPropertyChanged;
                item.IsSelected = GetKeywordSelectionState((string)item.Content);
                item.PropertyChanged += ItemOnPropertyChanged;
            }

            // Compares only keyword counts, with a null list counting as 0. For example, [a, b]
            // and [c, d] give count 2 both times, so the values count as equal.
            HasDifferentValues = Model.Values.Select(words => words?.Values.Count ?? 0).Distinct().Count() != 1;

            if (HasDifferentValues)
            {
                Preview = new DifferentValuesPreviewModel();
            }
            else
            {
                // The preview joins, with "; ", the merged keywords that EntryExistsInAllLists
                // reports.
                Preview = new PreviewModel(string.Join("; ", _MergeList.Where(entry => _MergeList.EntryExistsInAllLists(entry)).Select(entry => entry.Element)));
            }
        }

        public bool SupportsSelection    => false;
        public ICommand RemoveCommand    => null;
        public IPreviewModel Preview
        {
            get => _Preview;
            private set => Set(ref _Preview, value, nameof(Preview));
        }
        public object ItemToAdd          => _KeywordItemToAdd;
        public object SelectedItem       { get; set; }
        public Action<int, int> ReorderingCallback => null;

        private class SimpleStringEditor : ElementEditor<string>
        {
            public SimpleStringEditor(IEnumerable<string> keywords)
                : base(new List<string>(keywords ?? Enumerable.Empty<string>()))
            {
            }
        }

        private static readonly IMergeStrategy<string> MergeStrategy = new DefaultMergeStrategy<string>();
        /// <summary>
        /// Commit on each modification, used for the input field created in the constructor.
        /// </summary>
        private static readonly StringPropertyMetadataAttribute StringPropertyMetadata = new() { CommitBehavior = CommitBehavior.OnEachModification };
    }
}
