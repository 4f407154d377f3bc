using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    /// <summary>
    /// Helper class for searching within reports.
    /// These functions are separate from the <see cref="FindReportBase"/> classes to facilitate the unit tests, which simulate the user input and wish to find matching texts on their own thread.
    /// </summary>
    public class FindHelper
    {
        /// <summary> The maximum amount of search results. </summary>
        public const int SearchResultLimit = 1000;

        /// <summary> The result enumerator. </summary>
        private IEnumerator _ResultEnumerator;

        /// <summary> The current page index. </summary>
        protected int CurrentPageIndex;

        /// <summary> The source report. </summary>
        private Report _Report;

        /// <summary> The source pages, in which to search. </summary>
        private Page[] _Pages;

        /// <summary> The state of <see cref="InitSearch"/>. </summary>
        private bool _IsInitialized;

        /// <summary>
        /// Gets or sets the search phrase.
        /// </summary>
        protected Regex SearchPhrase;

        /// <summary> The search aspect </summary>
        private FindAspect _SearchAspect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindHelper"/> class.
        /// </summary>
        public FindHelper()
        {
            _IsInitialized = false;
            ResetSearch();
        }

        /// <summary> Whether or not to search in the <see cref="ILabelElement.Value"/> of a text element. Default is false. </summary>
        public bool SearchInDisplayText { get; set; }

        /// <summary> The index of the match that is currently selected or -1 if there is none </summary>
        public int CurrentMatchIndex
        {
            get { return (_ResultEnumerator as MatchingItemArrayEnumerator)?.CurrentIndex ?? -1; }
        }

        /// <summary> The match that is currently selected or null if there is none </summary>
        public MatchingItem CurrentMatch
        {
            get { return (MatchingItem)_ResultEnumerator?.Current; }
        }

        /// <summary> Gets a value indicating whether there were any search results. </summary>
        public bool HasSearchResults { get; private set; }

        /// <summary> The amount of matches that are currently available </summary>
        /// <returns> 0 if the search did not yield results or if the search has not found any results since the last searchterm or restart </returns>
        public int NumberOfMatches
        {
            get { return (_ResultEnumerator as MatchingItemArrayEnumerator)?.Length ?? 0; }
        }

        /// <summary> Gets a value indicating, whether the search was cancelled because the search results have exceeded the limit. </summary>
        public bool SearchResultExceedsLimit { get; private set; }

        /// <summary>
        /// Initializes the search.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="pages">The pages.</param>
        /// <param name="aspect">The search aspect.</param>
        /// <param name="searchPhrase">The phrase</param>
        /// <exception cref="ArgumentNullException">report</exception>
        /// <exception cref="ArgumentNullException">pages</exception>
        public void InitSearch(Report report, Page[] pages, FindAspect aspect, Regex searchPhrase)
        {
            _Report = report ?? throw new ArgumentNullException("report");
            _Pages = pages ?? throw new ArgumentNullException("pages");
            _SearchAspect = aspect;
            SearchPhrase = searchPhrase;
            ResetSearch();
            _IsInitialized = true;
        }

        /// <summary> Resets (restarts) the search </summary>
        public void ResetSearch()
        {
            CurrentPageIndex = 0;
            _ResultEnumerator = null;
            HasSearchResults = false;
            SearchResultExceedsLimit = false;
        }

        /// <summary> Skips the enumeration of found matches to the specified index </summary>
        /// <param name="index"> The index in the array of matches, that should be skipped to </param>
        public void SkipToMatch(int index)
        {
            // Skipping affects only the array enumerator from FindAllMatches. It is ignored for
            // the lazy iterator. Indices outside -1..Length throw ArgumentOutOfRangeException.
            MatchingItemArrayEnumerator enumerator = _ResultEnumerator as MatchingItemArrayEnumerator;

            if (enumerator != null)
            {
                enumerator.CurrentIndex = index;
            }
        }

        /// <summary> Skips the enumeration of found matches to the start index </summary>
        public void SkipToStart()
        {
            if (NumberOfMatches > 0)
            {
                // Setting -1 places the array enumerator before the first match, so the next
                // MoveNext returns match 0. Without stored matches, the whole search restarts from
                // page 0 instead.
                SkipToMatch(-1);
            }
            else
            {
                ResetSearch();
            }
        }

        /// <summary> Removes the current match. </summary>
        protected void RemoveCurrentMatch()
        {
            // Removal works only on a MatchingItemArrayEnumerator, that is, after FindAllMatches.
            // With the lazy iterator CurrentMatchIndex is -1 and nothing happens.
            int curIndex = CurrentMatchIndex;

            if (curIndex > -1)
            {
                // The rebuilt enumerator is placed just before the removed one's position, so the
                // next MoveNext returns the item that followed the removed one.
                _ResultEnumerator.Reset();
                List<MatchingItem> matches = ((MatchingItemArrayEnumerator)_ResultEnumerator).ToList();

                if (curIndex < matches.Count)
                {
                    matches.RemoveAt(curIndex);
                    _ResultEnumerator = new MatchingItemArrayEnumerator(matches.ToArray()) { CurrentIndex = curIndex - 1 };
                }
            }
        }

        /// <summary>
        /// Finds all matches.
        /// </summary>
        public void FindAllMatches(Notifier notifier)
        {
            ResetSearch();

            // One item more than the limit is taken, so an overflow can be detected without
            // enumerating every page. The lazy enumeration stops as soon as 1001 items exist.
            MatchingItem[] matches = GetMatchingItems(notifier).Take(SearchResultLimit + 1).ToArray();

            // Exactly 1000 results is not flagged as exceeding the limit; only 1001 or more is.
            if (matches.Length > SearchResultLimit)
            {
                SearchResultExceedsLimit = true;
                matches = matches.Take(SearchResultLimit).ToArray();
            }

            _ResultEnumerator = new MatchingItemArrayEnumerator(matches);
            HasSearchResults = matches.Length != 0;
            notifier?.SetProgress();
        }

        /// <summary>
        /// Moves to the next match.
        /// </summary>
        public bool FindNextMatch()
        {
            // The first call enumerates pages lazily until one match appears. It leaves a plain
            // iterator, not a MatchingItemArrayEnumerator, so NumberOfMatches stays 0 and
            // CurrentMatchIndex stays -1 in this mode.
            if (_ResultEnumerator == null)
            {
                // On first start we will enumerate all pages until matches are available
                IEnumerable<MatchingItem> matchingItems = GetMatchingItems();
                _ResultEnumerator = matchingItems.GetEnumerator();
                // HasSearchResults reflects only whether a first match exists. Later MoveNext
                // calls do not change it.
                HasSearchResults = _ResultEnumerator.MoveNext();
                return HasSearchResults;
            }

            return _ResultEnumerator.MoveNext();
        }

        /// <summary> Gets the matching items, one after another, regardless of the state of the <see cref="_ResultEnumerator"/>. </summary>
        private IEnumerable<MatchingItem> GetMatchingItems(Notifier notifier=null)
        {
            if (_IsInitialized)
            {
                // A missing phrase ends the search with no results for every aspect except
                // BrokenDataBinding, which ignores the phrase.
                if (SearchPhrase == null && _SearchAspect != FindAspect.BrokenDataBinding)
                    yield break; // end

                notifier ??= new Notifier();
                //one step extra for the last "End of Search" pop
                notifier.PushScope(100, 0, (_Pages.Length + 1));
                for (int i = 0; i < _Pages.Length; i++)
                {
                    notifier.SetProgress();
                    using (notifier.PushMessage(ResourceHelper.Format<FindHelper>("SearchingOnPageOfPagesMessage",
                        CurrentPageIndex + 1, _Pages.Length)))
                    {
                        // The page is taken from CurrentPageIndex, not from i, so each search
                        // starts where the previous one stopped and wraps round once through all
                        // pages. With 5 pages and CurrentPageIndex 3, pages 3, 4, 0, 1, 2 are
                        // visited. The modulo guards against an index left over from a longer page
                        // array.
                        Page page = _Pages[CurrentPageIndex % _Pages.Length];
                        CurrentPageIndex++;
                        // Wrapping to 0 here keeps CurrentPageIndex in range for the next lazy
                        // search. It also means the page counter in the progress message restarts
                        // at 1 after the last page.
                        if (CurrentPageIndex == _Pages.Length)
                            CurrentPageIndex = 0;

                        switch (_SearchAspect)
                        {
                            case FindAspect.All:
                                MatchingItem allPageMatchingItem = CheckPageForMatch(page);

                                if (allPageMatchingItem != null)
                                {
                                    yield return allPageMatchingItem;
                                }

                                // For All, each element can yield up to three items: text or
                                // display text, group, and data binding. Elements keep FindAll's
                                // order here, unlike the single-aspect case below, which reverses
                                // it.
                                foreach (IEnumerable<MatchingItem> elementMatches in ElementFinder.FindAll(page, true).Where(IsExplorable).Select(CheckForMatch))
                                {
                                    foreach (MatchingItem elementMatchingItem in elementMatches)
                                    {
                                        yield return elementMatchingItem;
                                    }
                                }

                                break;

                            case FindAspect.PageName:
                                MatchingItem pageMatchingItem = CheckPageForMatch(page);

                                if (pageMatchingItem != null)
                                {
                                    yield return pageMatchingItem;
                                }

                                break;

                            default:
                            {
                                Func<Element.Element, MatchingItem> matchingAction = null;
                                switch (_SearchAspect)
                                {
                                    case FindAspect.TextField:
                                        matchingAction = CheckTextForMatch;
                                        break;
                                    case FindAspect.DisplayText:
                                        matchingAction = CheckDisplayTextForMatch;
                                        break;
                                    case FindAspect.GroupNameAndCategory:
                                        matchingAction = CheckGroupForMatch;
                                        break;
                                    case FindAspect.DataBinding:
                                        matchingAction = CheckDataBindingForMatch;
                                        break;
                                    case FindAspect.BrokenDataBinding:
                                        matchingAction = CheckForBrokenDataBinding;
                                        break;
                                    case FindAspect.CadModel:
                                        matchingAction = CheckCadModelForMatch;
                                        break;
                                }

                                IEnumerable<Element.Element> results = ElementFinder.FindAll(page, true);
                                results = results.Where(IsExplorable);

                                // Search with Reverse is better suited since the lower elements in the report are the last elements in list
                                foreach (MatchingItem matchingItem in results.Reverse().Select(matchingAction))
                                {
                                    if (matchingItem != null)
                                    {
                                        yield return matchingItem;
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary> Checks the page for search-phrase matches. </summary>
        /// <param name="page"> The page to check </param>
        /// <returns> The matching item. Null if no match was found. </returns>
        private MatchingItem CheckPageForMatch(Page page)
        {
            // Master pages are never reported as page-name matches.
            if (page != null && page is not MasterPage && SearchPhrase.IsMatch(page.GetLocalizedPageDescription()))
            {
                return new MatchingItem(page, page, o => ResourceHelper.Get<FindHelper>("PageString"),
                    (o, v) => ((Page)o).GetLocalizedPageDescription(), FindAspect.PageName, null);
            }
            return null;
        }

        /// <summary> Checks the element for a matching group or text </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> An iterator which yields any matching element in an object enumeration. May be empty </returns>
        private IEnumerable<MatchingItem> CheckForMatch(Element.Element elem)
        {
            MatchingItem match;

            if (SearchInDisplayText)
            {
                match = CheckDisplayTextForMatch(elem);
                if (match != null)
                    yield return match;
            }
            else
            {
                match = CheckTextForMatch(elem);
                if (match != null)
                    yield return match;
            }

            match = CheckGroupForMatch(elem);

            if (match != null)
                yield return match;

            match = CheckDataBindingForMatch(elem);
            if (match != null)
                yield return match;
        }

        /// <summary> Checks the element for a matching text </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> The matching item, holding the <see cref="ILabelElement"/>. Null if no match was found. </returns>
        private MatchingItem CheckTextForMatch(Element.Element elem)
        {
            if (elem.Page == null)
            {
                return null;
            }

            ILabelElement e = elem as ILabelElement;

            if (e != null && e.Text != null && SearchPhrase.IsMatch(e.Text))
            {
                return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, (o, v) => ((ILabelElement)o).Text, FindAspect.TextField, null,
                    e);
            }
            return null;
        }

        /// <summary> "Checks the element for a matching display text"
        /// </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> The matching item, holding the <see cref="ILabelElement"/>. Null if no match was found. </returns>
        private MatchingItem CheckDisplayTextForMatch(Element.Element elem)
        {
            if (elem.Page == null)
            {
                return null;
            }

            ILabelElement e = elem as ILabelElement;

            // Null or whitespace display values are skipped even when the phrase could match an
            // empty string.
            if (e != null && !String.IsNullOrWhiteSpace(e.Value) && SearchPhrase.IsMatch(e.Value))
            {
                return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, (o, v) => ((ILabelElement)o).Value,
                    FindAspect.DisplayText, null, e);
            }
            return null;
        }

        /// <summary> Checks the element for a matching group </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> The matching item, holding the <see cref="Group"/>. Null if no match was found. </returns>
        private MatchingItem CheckGroupForMatch(Element.Element elem)
        {
            if (elem.Page == null)
            {
                return null;
            }

            if (elem is Element.Group g)
            {
                if ((g.Name != null && SearchPhrase.IsMatch(g.Name)) || (g.Category != null && SearchPhrase.IsMatch(g.Category)))
                {
                    return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, (o, v) => ((Element.Group)o).Description,
                        FindAspect.GroupNameAndCategory, null, g);
                }
            }

            return null;
        }

        /// <summary> Checks the element for a matching databinding </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> The matching item, holding the indexes of the matching data names. Null if no match was found. </returns>
        private MatchingItem CheckDataBindingForMatch(Element.Element elem)
        {
            if (elem.Page == null)
            {
                return null;
            }
            List<int> matchIndexes = new List<int>();

            // Without a data provider, no element yields a data binding match.
            if (_Report?.DataProvider == null)
            {
                return null;
            }

            DataBinding status = elem.DataBinding;
            int index = 0;

            foreach (DataName path in status.CheckedDataNames)
            {
                if (QdbDataProviderHelper.IsMatchingDataDisplayName(path, SearchPhrase))
                {
                    matchIndexes.Add(index);
                }

                ++index;
            }

            if (matchIndexes.Count > 0)
            {
                Func<object, object[], string> getText = (o, values) =>
                {
                    string text = string.Empty;
                    if (o is Element.Element && values != null)
                    {
                        // values[0] is the first matching index into CheckedDataNames. Further
                        // matches are only shown as ", ...". For indexes 2 and 5 the text is the
                        // name at index 2 followed by ", ...".
                        DataName pathEntry = status.CheckedDataNames.ToArray()[(int)values[0]];
                        text = QdbDataProviderHelper.GetDataDisplayName(pathEntry.Path, true);
                        if (values.Length > 1)
                        {
                            text += ", ...";
                        }
                    }
                    return text;
                };
                return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, getText, FindAspect.DataBinding, null, matchIndexes.Cast<object>().ToArray());
            }
            return null;
        }

        /// <summary> Checks the element for a broken databinding </summary>
        /// <param name="elem"> The element to check </param>
        /// <returns> The matching item, holding the element. Null if no broken databinding was found. </returns>
        private MatchingItem CheckForBrokenDataBinding(Element.Element elem)
        {
            // Elements inside a group are skipped, so a broken binding is reported once, on the
            // outermost element without a parent group.
            if (elem.GetParentGroup(false) != null)
            {
                return null; // fix 8175 its enough when the broken databinding of an group since the childs have all settings from their group
            }

            DataBindingStatus status = DataBindingStatus.Create(elem, true);

            if (elem.Page == null)
            {
                return null;
            }

            if (status.Status != DataBindingStatusFlag.Warning && status.Status != DataBindingStatusFlag.Error)
            {
                return null;
            }

            Func<object, object[], string> getText = null;

            // The image index lies past all aspect values. A warning uses the count of FindAspect
            // values, and an error uses count + 1, so the two can be told apart by image. With 8
            // aspects, a warning gets 8 and an error gets 9.
            int findAspectCount = Enum.GetValues(typeof(FindAspect)).Length;

            if (status.Status == DataBindingStatusFlag.Error)
            {
                ++findAspectCount;
            }

            // When there is no additional information, getText stays null and Text returns null.
            if (status.AdditionalInformation.Count > 0)
            {
                getText = (o, v) =>
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (PathInformation path in status.AdditionalInformation.Keys)
                    {
                        foreach (string text in status.AdditionalInformation[path])
                        {
                            sb.Append(path.Name).Append("   ").Append(text).AppendLine();
                        }

                        sb.AppendLine();
                    }

                    return sb.ToString();
                };
            }

            return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, getText, FindAspect.BrokenDataBinding, findAspectCount,
                elem);
        }

        private MatchingItem CheckCadModelForMatch(Element.Element elem)
        {
            if(elem.Page == null)
                return null;

            if(!(elem is ICadElement cad) || !cad.CadData.HasCadData)
                return null;

            // Only the first match counts: either the model name or the first matching part name,
            // so one element yields at most one item.
            if(SearchPhrase.IsMatch(cad.CadData.MemoryEfficientCadData.Name))
            {
                return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName,
                    (o, v) => cad.CadData.MemoryEfficientCadData.Name, FindAspect.CadModel, null, elem);
            }

            foreach(MemoryEfficientCadData part in cad.CadData.MemoryEfficientCadData.Parts)
            {
                if(SearchPhrase.IsMatch(part.Name))
                {
                    return new MatchingItem(elem, elem.Page, o => ((Element.Element)o).DisplayName, (o, v) => part.Name, FindAspect.CadModel, null,
                        elem);
                }
            }

            return null;
        }

        /// <summary> Determines whether or not the specified element e is explorable. </summary>
        /// <param name="e"> The element to check </param>
        /// <returns> True if explorable. False otherwise. </returns>
        private static bool IsExplorable(Element.Element e)
        {
            // An element counts as explorable only when it has a parent container and every
            // container up the chain is explorable. Top-level elements without a container are
            // excluded.
            bool result = e.ParentContainer?.Explorable == true;
            e = e.ParentContainer;

            while (result && e.ParentContainer != null)
            {
                result = e.ParentContainer.Explorable;
                e = e.ParentContainer;
            }

            return result;
        }

        /// <summary> This class enables enumeration of an array with an index that, when skipped to, would not throw an <see cref="ArgumentOutOfRangeException"/> </summary>
        private sealed class MatchingItemArrayEnumerator : IEnumerator, ICloneable
        {
            /// <summary> The enumerated array </summary>
            private readonly MatchingItem[] _Array;

            private readonly int _EndIndex;

            /// <summary> Currently enumerated index </summary>
            private int _Index;

            /// <summary> Initializes a new instance of MatchingItemArrayEnumerator for an specified array </summary>
            /// <param name="array"> The array to be enumerated </param>
            internal MatchingItemArrayEnumerator(MatchingItem[] array)
            {
                _Array = array;
                _Index = -1;
                _EndIndex = array.Length;
            }

            /// <summary> Gets or sets the index that was formerly enumerated </summary>
            /// <exception cref="T:System.ArgumentOutOfRangeException"> When skipping to outside the array size </exception>
            public int CurrentIndex
            {
                get { return _Index; }
                set
                {
                    // _EndIndex is accepted as a valid position, so a skip to the end does not
                    // throw. Current then throws InvalidOperationException and MoveNext returns
                    // false.
                    if (value >= -1 && value <= _EndIndex)
                    {
                        _Index = value;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("value", value, null);
                    }
                }
            }

            /// <summary> Gets the length of the array </summary>
            public int Length
            {
                get { return _Array.Length; }
            }

            /// <summary> Converts this enumerator to a list </summary>
            public List<MatchingItem> ToList()
            {
                return new List<MatchingItem>(_Array);
            }

            public object Clone()
            {
                return MemberwiseClone();
            }

            /// <summary> Gets the currently enumerated object </summary>
            /// <exception cref="T:System.InvalidOperationException"> If the enumeration reached the end of the array </exception>
            public object Current
            {
                get
                {
                    // Before the first MoveNext, or after a reset, Current is null rather than an
                    // exception. CurrentMatch relies on that.
                    if (_Index < 0)
                        return null;

                    if (_Index >= _EndIndex)
                        throw new InvalidOperationException("End of enumeration reached");

                    return _Array.GetValue(_Index);
                }
            }

            /// <summary> Moves to the next object of the array </summary>
            public bool MoveNext()
            {
                // The index never moves past _EndIndex, so repeated MoveNext calls at the end keep
                // returning false.
                if (_Index < _EndIndex)
                {
                    _Index++;
                    return _Index < _EndIndex;
                }

                return false;
            }

            /// <summary> Resets the enumeration </summary>
            public void Reset()
            {
                _Index = -1;
            }
        }
    }

    [System.Diagnostics.DebuggerDisplay("{" + nameof(FindAspect) + "}: {" + nameof(Text) + "}")]
    public class MatchingItem
    {
        private readonly Func<object, object[], string> _GetText;
        private readonly Func<object, string> _GetElementName;

        public MatchingItem(object target, Page page, Func<object, string> getElementName, Func<object, object[], string> getText, FindAspect findAspect, int? imageIndex, params object[] values)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
            Page = page ?? throw new ArgumentNullException(nameof(page));
            _GetElementName = getElementName;
            _GetText = getText;
            FindAspect = findAspect;
            Values = values ?? new object[0];
            // Without an explicit image index, the aspect's numeric value is used as the image
            // index.
            ImageIndex = imageIndex ?? (int)findAspect;
        }

        public object Target { get; }

        public Page Page { get; }

        /// <summary>
        /// Master pages report page number 0. Other pages report their zero-based index + 1.
        /// </summary>
        public int PageNumber => Page is MasterPage ? 0 : Page.PageIndex + 1;

        public string ElementName => _GetElementName?.Invoke(Target);

        public string Text => _GetText?.Invoke(Target, Values);

        public FindAspect FindAspect { get; }

        public object[] Values { get; }

        public int ImageIndex { get; }
    }

    public class FindAspectHelper
    {
        public static bool IsReplaceSupported(FindAspect aspect)
        {
            switch (aspect)
            {
                // These aspects show results only. Their items are not texts that can be
                // rewritten.
                case FindAspect.BrokenDataBinding:
                case FindAspect.CadModel:
                    return false;

                default:
                    return true;
            }
        }
    }
}
