/*
 * Builds an immutable key from the ID of a page's base page and an AmsID layer. The Create
 * overloads take the layer as given (a missing one becomes AmsID.Empty), or take it from a data
 * binding source, either from that source alone or by walking its Parent chain. Equals, the hash
 * code and the == and != operators all compare both parts by value.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriteriaSelector
    {
        public static readonly SearchCriteriaSelector Empty = new SearchCriteriaSelector(PageID.Empty, AmsID.Empty);

        /// <summary>
        /// Private, so every instance comes from Empty or a Create overload.
        /// </summary>
        private SearchCriteriaSelector(PageID pageID, AmsID amsID)
        {
            this.PageID = pageID;
            this.AmsID = amsID;
        }

        public AmsID AmsID { get; }

        public PageID PageID { get; }

        public static SearchCriteriaSelector Create(Page page, AmsID? layer = default(AmsID?))
        {
            if (page == null)
                throw new ArgumentNullException("page");

            // The page is keyed by its base page's ID, so pages that share a base page give equal
            // selectors for the same layer.
            return new SearchCriteriaSelector(page.GetBasePage().ID, layer ?? AmsID.Empty);
        }

        /// <summary>
        /// The ID is used as given, with no base page lookup.
        /// </summary>
        public static SearchCriteriaSelector Create(PageID pageID, AmsID? layer = default(AmsID?))
        {
            return new SearchCriteriaSelector(pageID, layer ?? AmsID.Empty);
        }

        public static SearchCriteriaSelector Create(Page page, IDataBindingSource dataBindingSource)
        {
            if (page == null)
                throw new ArgumentNullException("page");

            if (dataBindingSource == null)
                throw new ArgumentNullException("dataBindingSource");

            return new SearchCriteriaSelector(page.GetBasePage().ID, GetAmsIDWithInheritance(dataBindingSource));
        }

        public static SearchCriteriaSelector CreateWithoutAmsInheritance(Page page, IDataBindingSource dataBindingSource)
        {
            if (page == null)
                throw new ArgumentNullException("page");

            if (dataBindingSource == null)
                throw new ArgumentNullException("dataBindingSource");

            // Only this source's own AmsID is used, even when it is empty and a parent has one.
            return new SearchCriteriaSelector(page.GetBasePage().ID, dataBindingSource.DataBinding.AmsID);
        }

        private static AmsID GetAmsIDWithInheritance(IDataBindingSource dataBindingSource)
        {
            // The walk goes up through Parent until null and returns the first non-empty AmsID.
            // For example, if the source's binding is empty and its parent holds a layer, the
            // parent's layer is returned. If no source holds one, AmsID.Empty is returned.
            for (var currentDataBindingSource = dataBindingSource; currentDataBindingSource != null; currentDataBindingSource = currentDataBindingSource.Parent)
            {
                if (currentDataBindingSource.DataBinding.AmsID != AmsID.Empty)
                    return currentDataBindingSource.DataBinding.AmsID;
            }

            return AmsID.Empty;
        }

        public override int GetHashCode()
        {
            return PageID.GetHashCode() ^ AmsID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SearchCriteriaSelector searchCriteriaSelector = obj as SearchCriteriaSelector;
            // The object cast makes this a plain reference null check. An obj that is not a
            // selector gives false.
            return ((object)searchCriteriaSelector != null) && searchCriteriaSelector.PageID == PageID && searchCriteriaSelector.AmsID == AmsID;
        }

        public static bool operator !=(SearchCriteriaSelector p1, SearchCriteriaSelector p2)
        {
            return !(p1 == p2);
        }

        public static bool operator ==(SearchCriteriaSelector p1, SearchCriteriaSelector p2)
        {
            // Two nulls are equal and a null against a set value is not. Equals runs only when
            // both are set.
            if (object.ReferenceEquals(p1, null) && object.ReferenceEquals(p2, null))
                return true;
            else if (object.ReferenceEquals(p1, null) || object.ReferenceEquals(p2, null))
                return false;

            return p1.Equals(p2);
        }

        public override string ToString()
        {
            return string.Format("SearchCriteriaSelector - {0} -  {1}", PageID, AmsID);
        }
    }
}
