/*
 * Keeps a report's ordered pages and exposes them through the indexers, IndexOf, enumeration and
 * the ICollection members. Outside design mode these show a filtered view of the pages. Every
 * mutation copies _AllPages into a new list under a lock and swaps the reference, then attaches or
 * detaches the pages and calls OnCollectionChanged. OnCollectionChanged marks the view and the
 * ID-to-index map stale, so both are rebuilt lazily on the next read. Change notifications run on
 * the report's synchronization context and can be held back by nested SuspendEvents/ResumeEvents
 * pairs, with queued events replayed on the final resume. Serialize and Deserialize handle the
 * page filter followed by one node per page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
    public class PageCollection : ICollection<Page>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PageCollection).Assembly, "PageCollection");

        /// <summary>
        /// _PageCollectionSynchronizationObject guards swaps of _AllPages and view rebuilds, while
        /// _ChangeEventSynchronizationObject only guards the queue of pending child-page events.
        /// </summary>
        private readonly object _PageCollectionSynchronizationObject = new object();
        private readonly object _ChangeEventSynchronizationObject = new object();

        /// <summary>
        /// Maps each PageID to its position in InnerList, which is the view outside design mode,
        /// not in _AllPages; null means stale, and IndexOf rebuilds it.
        /// </summary>
        private Dictionary<PageID, int> _PageDictionary;

        /// <summary>
        /// Suspension depth: 0 while events flow, minus one per outstanding SuspendEvents, and
        /// events are raised only while it is zero or above; e.g. two suspends give -2, and only
        /// the second ResumeEvents brings it back to 0 and flushes what was queued.
        /// </summary>
        private int _EventsEnabled;
        /// <summary>
        /// _ViewPagesNeedUpdate marks _ViewPages stale; _EventsPending records a Changed event
        /// withheld during suspension.
        /// </summary>
        private bool _ViewPagesNeedUpdate;
        private bool _EventsPending;

        private PageFilter _PageFilter;
        /// <summary>
        /// Snapshot of the filter taken by Deserialize or on first access of OriginalPageFilter.
        /// </summary>
        private PageFilter _OriginalPageFilter;
        private ReadOnlyList<Page> _AllPages = new ReadOnlyList<Page>();

        /// <summary>
        /// Cached filter result, refreshed only by UpdateViewPages, so it can lag behind _AllPages
        /// until InnerList is read.
        /// </summary>
        private ReadOnlyList<Page> _ViewPages = new ReadOnlyList<Page>();
        /// <summary>
        /// Pages whose change events arrived while suspended; being a set, repeated changes of one
        /// page replay as a single event.
        /// </summary>
        private readonly HashSet<Page> _PendingChildPageChangedEvents = new HashSet<Page>();
        private readonly FlaggedPages _FlaggedPages = new FlaggedPages();

        public PageCollection(Report report)
        {
            Report = report ?? throw new ArgumentNullException(nameof(report));
        }

        public event EventHandler Changed;
        public event System.ComponentModel.PropertyChangedEventHandler ChildPageChanged;
        
        public Report Report
        {
            get;
        }

        public ReadOnlyList<Page> AllPages
        {
            get { return _AllPages; }
        }

        /// <summary>
        /// Outside design mode the index is a view index, so it can differ from the page's position
        /// in AllPages.
        /// </summary>
        public Page this[int index] => InnerList[index];

        /// <summary>
        /// Returns null rather than throwing when the ID is not in the current view.
        /// </summary>
        public Page this[PageID pageID]
        {
            get
            {
                var pageIndex = IndexOf(pageID);
                if (pageIndex >= 0)
                    return InnerList[pageIndex];

                return null;
            }
        }

        public PageFilter PageFilter
        {
            get
            {
                // The NGPS.Global instance starts building the navigation tree on startup while the replay event system is still not setup.
                // Because this page filter is lazily initialized, pageFilter shouldn't be deserialized at this point.
                if (_PageFilter != null)
                    return _PageFilter;

                _PageFilter = new PageFilter();
                _PageFilter.Changed += PageFilter_Changed;
                return _PageFilter;
            }
            set
            {
                // Moves the Changed subscription from the old filter to the new one, so only the
                // current filter triggers view rebuilds; null is accepted, and the getter then
                // creates a fresh filter on next access.
                if (_PageFilter != null)
                    _PageFilter.Changed -= PageFilter_Changed;

                _PageFilter = value;

                if (_PageFilter != null)
                    _PageFilter.Changed += PageFilter_Changed;

                OnCollectionChanged();
            }
        }

        /// <summary>
        /// Null in design mode, so callers must check before use.
        /// </summary>
        public FlaggedPages FlaggedPages => !Report.DesignMode ? _FlaggedPages : null;

        /// <summary>
        /// Clones the current filter lazily on first read unless Deserialize already stored a
        /// snapshot.
        /// </summary>
        public PageFilter OriginalPageFilter => _OriginalPageFilter ?? (_OriginalPageFilter = (PageFilter)PageFilter.Clone());

        private ReadOnlyList<Page> InnerList
        {
            get
            {
                // Design mode shows every page unfiltered; otherwise the view is refreshed on
                // demand before use.
                if (Report.DesignMode)
                    return _AllPages;

                UpdateViewPages();
                return _ViewPages;
            }
        }

        /// <summary>
        /// Translates a view index into an _AllPages index, so inserts and moves land next to the
        /// page that is visible. Example: with _AllPages A,B,C,D and view A,C, view index 1 maps to
        /// C at 2, and view index 2 (past the view) maps to 4, which appends.
        /// </summary>
        private int ViewIndexToAllPagesIndex(int viewIndex)
        {
            if (Report.DesignMode)
                return viewIndex;

            var innerViewList = InnerList;
            if (viewIndex >= innerViewList.Count)
                return _AllPages.Count;

            return _AllPages.IndexOf(innerViewList[viewIndex]);
        }

        public bool Contains(PageID pageId)
        {
            return IndexOf(pageId) >= 0;
        }

        public void Insert(Page page, int index)
        {
            lock (_PageCollectionSynchronizationObject)
            {
                index = ViewIndexToAllPagesIndex(index);
                // Copy-on-write: the old list object is not mutated here, so readers that already
                // hold _AllPages keep a consistent snapshot.
                var list = _AllPages.ToList();
                list.Insert(index, page);
                _AllPages = ReadOnlyList<Page>.Adapter(list);
            }

            // Attaching and the change event run outside the lock; the insert position was already
            // converted from a view index.
            AttachToPageCollection(page);
            OnCollectionChanged();
        }

        public void InsertAfter(Page page, Page referencePage)
        {
            lock (_PageCollectionSynchronizationObject)
            {
                // The reference page is looked up in _AllPages, so it may be a page hidden from
                // the view.
                var index = _AllPages.IndexOf(referencePage);
                if (index < 0)
                    throw new InvalidOperationException("Unable to insert page: Could not find the reference page");

                var list = _AllPages.ToList();
                list.Insert(index + 1, page);
                _AllPages = ReadOnlyList<Page>.Adapter(list);
            }

            AttachToPageCollection(page);
            OnCollectionChanged();
        }

        public void AddRange(IEnumerable<Page> pages)
        {
            AddRangeInternal(pages);
            OnCollectionChanged();
        }

        /// <summary>
        /// Adds and attaches without raising Changed, so Deserialize can raise a single event after
        /// everything is loaded.
        /// </summary>
        private void AddRangeInternal(IEnumerable<Page> pages)
        {
            // Materializes the sequence once so the same pages are added and then attached.
            var newPages = pages.ToArray();

            lock (_PageCollectionSynchronizationObject)
            {
                var list = _AllPages.ToList();
                list.AddRange(newPages);
                _AllPages = ReadOnlyList<Page>.Adapter(list);
            }

            foreach (var page in newPages)
                AttachToPageCollection(page);
        }

        public void MoveRange(IEnumerable<Page> pages, int newIndex)
        {
            lock (_PageCollectionSynchronizationObject)
            {
                newIndex = ViewIndexToAllPagesIndex(newIndex);

                var list = _AllPages.ToList();
                // Keyed by old position; pages not in the collection are ignored, and a page
                // listed twice makes Dictionary.Add throw.
                var index = new Dictionary<int, Page>();
                foreach (var page in pages)
                {
                    var removeIndex = list.IndexOf(page);
                    if (removeIndex > -1)
                        index.Add(removeIndex, page);
                }

                // Nothing found means no change and no event.
                if (index.Count == 0)
                    return;

                // Removing from the highest position down keeps the remaining stored positions
                // valid.
                foreach (var i in index.Keys.OrderByDescending(i => i))
                    list.RemoveAt(i);

                // The target was computed before removal and is clamped to the shortened list.
                // Example: moving A to 3 in A,B,C,D removes A to get B,C,D, then inserts at 3,
                // giving B,C,D,A.
                list.InsertRange(Math.Min(Math.Max(0, newIndex), list.Count), index.Values);
                _AllPages = ReadOnlyList<Page>.Adapter(list);
            }

            OnCollectionChanged();
        }

        public void RemoveRange(IEnumerable<Page> pages)
        {
            RemoveRangeInternal(pages);
        }

        private int RemoveRangeInternal(IEnumerable<Page> pages)
        {
            Page[] remove;
            lock (_PageCollectionSynchronizationObject)
            {
                var allPages = _AllPages.ToList();
                // Remove runs as a side effect inside Where, and ToArray forces it, so only pages
                // actually found end up in remove; a page passed twice but present once is removed
                // once.
                remove = pages.Where(p => allPages.Remove(p)).ToArray();
                // Returns without detaching or raising Changed when nothing matched.
                if (remove.Length == 0)
                    return 0;

                _AllPages = ReadOnlyList<Page>.Adapter(allPages);
            }

            foreach (var page in remove)
                DetachFromPageCollection(page);

            OnCollectionChanged();

            return remove.Length;
        }

        public void RemoveAt(int index)
        {
            // index is a view index, resolved through the indexer before removal.
            Remove(this[index]);
        }

        private void OnCollectionChanged()
        {
            // Re-posts itself to the report's synchronization context, so cache invalidation and
            // Changed always happen on that context.
            if (!Report.SynchronizationContext.CheckAccess())
            {
                Report.SynchronizationContext.Post(o =>
                {
                    OnCollectionChanged();
                }, null);
                return;
            }

            // Invalidation happens even without subscribers, so the view and the IndexOf map are
            // rebuilt on the next read.
            _ViewPagesNeedUpdate = true;
            _PageDictionary = null;
            if (Changed == null)
                return;

            if (_EventsEnabled >= 0)
            {
                RaiseCollectionChangedEvent();
                return;
            }

            // While suspended only a flag is kept, so ResumeEvents raises one Changed for any
            // number of withheld changes.
            _EventsPending = true;
        }

        internal void OnChildPageChanged(Page sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Visible change alters the view, so other property changes leave the caches
            // intact.
            if (e.PropertyName == nameof(Page.Visible))
            {
                _ViewPagesNeedUpdate = true;
                _PageDictionary = null;
            }

            if (ChildPageChanged == null)
                return;

            if (_EventsEnabled >= 0)
            {
                ChildPageChanged(sender, e);
                return;
            }

            lock (_ChangeEventSynchronizationObject)
                _PendingChildPageChangedEvents.Add(sender);
        }

        private void PageFilter_Changed(object sender, EventArgs e)
        {
            OnCollectionChanged();
        }

        public int IndexOf(Page page)
        {
            if (page == null)
                return -1;

            return IndexOf(page.ID);
        }

        /// <summary>
        /// Builds the map from the current view on first use after invalidation, and with duplicate
        /// IDs the later position wins. Since lookups go against the view, a page hidden by the
        /// filter returns -1.
        /// </summary>
        public int IndexOf(PageID pageID)
        {
            var pageDict = _PageDictionary;
            if (pageDict == null)
            {
                var pageIndex = 0;
                pageDict = _PageDictionary = new Dictionary<PageID, int>();
                foreach (var page in InnerList)
                    pageDict[page.ID] = pageIndex++;
            }

            if (!pageDict.TryGetValue(pageID, out int index))
                return -1;

            return index;
        }

        [DebuggerStepThrough]
        public Page[] ToArray()
        {
            return InnerList.ToArray();
        }

        internal static bool IsIgnoredPage(Page page)
        {
            return page is GeneratedPage;
        }

        /// <summary>
        /// Double-checked: the unlocked test avoids the lock when the view is current, and the
        /// second test inside the lock skips a rebuild another thread already finished.
        /// </summary>
        private void UpdateViewPages()
        {
            if (!_ViewPagesNeedUpdate)
                return;

            lock (_PageCollectionSynchronizationObject)
            {
                if (!_ViewPagesNeedUpdate)
                    return;

                // The PageFilter might return an empty collection
                var viewPages = new ReadOnlyList<Page>(PageFilter.FilterPages(_AllPages, _FlaggedPages, false));
                // The fallback condition checks the new filter result. It applies when the
                // filter produced no pages.
                if (viewPages.Count == 0)
                {
                    // Fallback view of pages that are not disposed, not following pages and
                    // visible, so an empty filter result does not leave the view empty while such
                    // pages exist.
                    viewPages = new ReadOnlyList<Page>(_AllPages.Where(p => !p.IsDisposed && !p.IsFollowingPage && p.Visible));
                }

                _ViewPages = viewPages;
                // Positions changed, so the ID map built from the old view is discarded.
                _PageDictionary = null;
                _ViewPagesNeedUpdate = false;
            }
        }

        public Page GetFollowingPage(Page page)
        {
            var innerList = _AllPages; // Only use _AllPages here. The view pages will be sorted based on the all pages 
            var index = innerList.IndexOf(page);
            // A page not in the list, or the last page, has no successor.
            if (index < 0 || index >= innerList.Count - 1)
                return null;

            Page followPage = null;
            // GeneratedPage entries are skipped; the first other page is returned only if it is a
            // following page, otherwise the result is null.
            for (var i = index + 1; i < innerList.Count; i++)
            {
                var nextPage = innerList[i];
                if (nextPage is GeneratedPage)
                    continue;

                if (!nextPage.IsFollowingPage)
                    break;

                followPage = nextPage;
                break;
            }

            return followPage;
        }

        public Page GetFollowingOrSamePage(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            return GetFollowingPage(page) ?? page;
        }

        internal void ResumeEvents()
        {
            if (!Report.SynchronizationContext.CheckAccess())
            {
                Report.SynchronizationContext.Post(o =>
                {
                    ResumeEvents();
                }, null);
                return;
            }

            // Each call undoes one SuspendEvents, and nothing is flushed until the depth reaches
            // zero.
            _EventsEnabled++;
            if (_EventsEnabled < 0)
                return;

            var flag = false;
            var pages = new Page[0];
            lock (_ChangeEventSynchronizationObject)
            {
                // The queue is copied and cleared inside the lock, so events arriving during the
                // replay go into a fresh queue.
                if (_EventsPending || _PendingChildPageChangedEvents.Count > 0)
                {
                    flag = true;
                    pages = _PendingChildPageChangedEvents.ToArray();
                    _PendingChildPageChangedEvents.Clear();
                }
            }

            if (ChildPageChanged != null)
            {
                foreach (var page in pages)
                    ChildPageChanged(page, new System.ComponentModel.PropertyChangedEventArgs(""));
            }

            if (_EventsPending)
                RaiseCollectionChangedEvent();

            // _EventsPending is cleared only after the Changed event, and only when something was
            // pending.
            if (flag)
                _EventsPending = false;
        }

        private void RaiseCollectionChangedEvent()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        internal void SuspendEvents()
        {
            // Entering suspension from the enabled state drops any leftover pending flag, so only
            // changes made during this suspension are replayed.
            if (_EventsEnabled >= 0)
                _EventsPending = false;

            _EventsEnabled--;
        }

        /// <summary>
        /// Removes without detaching, invalidating the view or raising Changed; only the ID map is
        /// reset.
        /// </summary>
        internal void RemoveSilent(Page page)
        {
            lock (_PageCollectionSynchronizationObject)
            {
                var list = _AllPages.ToList();
                list.Remove(page);
                _AllPages = new ReadOnlyList<Page>(list);
                _PageDictionary = null;
            }
        }

        public void Serialize(IWritableNode node, INotifier notifier)
        {
            lock (_PageCollectionSynchronizationObject)
                SerializeInternal(node, notifier);
        }

        private void SerializeInternal(IWritableNode node, INotifier notifier)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            if (notifier == null)
                throw new ArgumentNullException(nameof(notifier));

            notifier.SetProgress(0);

            node.PushNode("PageFilter");
            PageFilter.Serialize(node);
            node.PopNode();

            // Page events stay suspended while pages are written and are resumed afterwards for
            // every page, including the ones not written.
            foreach (Page page in _AllPages)
                page.SuspendEvents();

            // Generated pages are not written. Progress is a percentage: with 4 pages it goes 25,
            // 50, 75, 100, and with none the loop never runs, so a max of 0 is never divided by.
            var pagesToSave = _AllPages.Where(p => !IsIgnoredPage(p)).ToArray();
            var max = pagesToSave.Length;
            var i = 1;
            foreach (Page page in pagesToSave)
            {
                using (notifier.PushMessage(ResourceHelper.Format(typeof(PageCollection), "WritingPage", i, max)))
                {
                    node.PushNode("Page");
                    page.Serialize(node);
                    node.PopNode();

                    notifier.SetProgress(i * 100 / max);
                }

                i++;
            }

            foreach (Page page in _AllPages)
                page.ResumeEvents(false);
        }

        public void Deserialize(IReadableNode rootNode, INotifier notifier, IInstanceResolver instanceResolver)
        {
            if (notifier == null)
                throw new ArgumentNullException(nameof(notifier));

            var nodes = rootNode.ReadNodes().ToArray();

            var pageFilterNode = nodes.FirstOrDefault(n => n.Name == "PageFilter");
            // Reading the PageFilter property creates the filter if needed, so the node is read
            // into the live, subscribed instance.
            pageFilterNode?.Deserialize(PageFilter);

            var pageNodes = nodes.Where(n => n.Name == "Page").ToArray();
            var pageDict = new Dictionary<PageID, Page>();
            notifier.ProgressMode = ProgressMode.Absolute;
            using (notifier.PushScope(100, 0, pageNodes.Length))
            {
                using (notifier.PushMessage(ResourceHelper.Get(typeof(PageCollection), "ReadingPages")))
                {
                    var i = 0;
                    // Pages are read in parallel; the lock on notifier serializes the counter and
                    // progress calls, while resolving and reading each page run concurrently.
                    var pages = pageNodes.AsParallel().Select((node) =>
                    {
                        lock (notifier)
                        {
                            notifier.SendMessage(ResourceHelper.Format(typeof(PageCollection), "ReadingPage", i++));
                            notifier.SetProgress();
                        }

                        var page = instanceResolver.Resolve<Page>();
                        node.Deserialize(page);

                        return page;
                    }).ToArray();

                    foreach (var page in pages)
                    {
                        // A repeated ID gets a new link ID before it is recorded, and the page is
                        // kept either way.
                        if (pageDict.ContainsKey(page.ID))
                        {
                            Log.Error("Adjusting duplicate LinkID for page " + pageDict.Count);
                            page.MakeUniqueLinkID();
                        }

                        pageDict[page.ID] = page;
                    }

                    // Clear detaches the old pages and AddRangeInternal adds the new ones without
                    // an event, so the single OnCollectionChanged below announces the whole load.
                    Clear();
                    AddRangeInternal(pages);
                    // The filter as loaded becomes the baseline returned by OriginalPageFilter.
                    _OriginalPageFilter = PageFilter.Clone() as PageFilter;
                }
            }

            OnCollectionChanged();
            notifier.ProgressMode = ProgressMode.Info;
        }

        private void AttachToPageCollection(Page page)
        {
            // Null or disposed pages are skipped here, although they still sit in _AllPages.
            if (page == null || page.IsDisposed)
                return;

            _ViewPagesNeedUpdate = true;
            _PageDictionary = null;
            // The second argument is true for ordinary pages and the page's ContentIsGenerated for
            // generated ones.
            page.SetPageCollection(this, (page as GeneratedPage)?.ContentIsGenerated ?? true);
        }

        private void DetachFromPageCollection(Page page)
        {
            if (page == null || page.IsDisposed)
                return;

            _ViewPagesNeedUpdate = true;
            _PageDictionary = null;
            page.SetPageCollection(null, (page as GeneratedPage)?.ContentIsGenerated ?? true);
        }

        public override string ToString()
        {
            // Reports the cached view count without refreshing it, so the visible count may be out
            // of date.
            return $"{_AllPages.Count} pages total (visible: {_ViewPages.Count})";
        }

        #region ICollection<Page>
        /// <summary>
        /// Count, Contains, enumeration and CopyTo all work on the view outside design mode, not on
        /// AllPages.
        /// </summary>
        public int Count => InnerList.Count;

        public bool IsReadOnly => false;

        public void Add(Page page)
        {
            lock (_PageCollectionSynchronizationObject)
            {
                var list = _AllPages.ToList();
                list.Add(page);
                _AllPages = ReadOnlyList<Page>.Adapter(list);
            }

            AttachToPageCollection(page);
            OnCollectionChanged();
        }

        public bool Contains(Page page)
        {
            return InnerList.Contains(page);
        }

        public void Clear()
        {
            Page[] removedPages;
            lock (_PageCollectionSynchronizationObject)
            {
                removedPages = _AllPages.ToArray(); // Must create a copy since the Detach methods might remove the pages from the collection.
                // An already empty collection raises no event.
                if (removedPages.Length == 0)
                    return;

                _AllPages = new ReadOnlyList<Page>();
            }

            foreach (var page in removedPages)
                DetachFromPageCollection(page);

            OnCollectionChanged();
        }

        public bool Remove(Page page)
        {
            // True only when the page was present and removed.
            return RemoveRangeInternal(new[] { page }) == 1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        public void CopyTo(Page[] array, int arrayIndex)
        {
            InnerList.CopyTo(array, arrayIndex);
        }
        #endregion
    }
}
