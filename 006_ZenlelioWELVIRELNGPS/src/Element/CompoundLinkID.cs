/*
 * Identifies an element by pairing its page ID with its element ID, so two links are equal only
 * when both parts match. Equality, hashing and both operators compare both parts. Create takes the
 * page part from the element's page, or an empty page ID when there is none. Serialize writes two
 * named child nodes, which Deserialize reads back in any order.
 */
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public struct CompoundLinkID
    {
        public CompoundLinkID(PageID pageID, ElementID elementID)
        {
            PageID = pageID;
            ElementID = elementID;
        }

        public PageID PageID { get; }
        public ElementID ElementID { get; }

        public override int GetHashCode()
        {
            // XOR of the two hashes keeps equal pairs on equal hashes, but links with swapped or
            // identical component hashes can collide.
            return ElementID.GetHashCode() ^ PageID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is CompoundLinkID)
            {
                CompoundLinkID s = (CompoundLinkID)obj;
                return s.ElementID == ElementID && s.PageID == PageID;
            }
            return false;
        }

        public bool Equals(CompoundLinkID obj)
        {
            return obj.ElementID.Equals(ElementID) && obj.PageID.Equals(PageID);
        }

        public static bool operator ==(CompoundLinkID id1, CompoundLinkID id2)
        {
            return id1.Equals(id2);
        }

        public static bool operator !=(CompoundLinkID id1, CompoundLinkID id2)
        {
            return !id1.Equals(id2);
        }

        public override string ToString()
        {
            return PageID + " | " + ElementID;
        }

        public static CompoundLinkID Create(Element elem)
        {
            if (elem.Page != null)
            {
                return new CompoundLinkID(elem.Page.ID, elem.ID);
            }
            // An element with no page gets PageID.Empty, so it equals only other page-less links
            // with the same element ID.
            return new CompoundLinkID(PageID.Empty, elem.ID);
        }

        /// <summary>
        /// Left at the struct's default, so both parts hold their types' default values.
        /// </summary>
        public static readonly CompoundLinkID Empty;

        #region Serialization

        public void Serialize(IWritableNode node)
        {
            PageID.Serialize(node, "PageID");
            ElementID.Serialize(node, "ElementID");
        }

        public static CompoundLinkID Deserialize(IReadableNode rootNode)
        {
            // Here pageId holds the element ID and measPlanPageId holds the page ID; a missing
            // child node leaves that part empty.
            var pageId = ElementID.Empty;
            var measPlanPageId = PageID.Empty;

            foreach (IReadableNode node in rootNode.ReadNodes())
            {
                // Unknown child names are skipped, and a repeated name keeps the last value read.
                switch (node.Name)
                {
                    case "PageID":
                        measPlanPageId = PageID.Deserialize(node);
                        break;
                    case "ElementID":
                        pageId = ElementID.Deserialize(node);
                        break;
                }
            }

            return new CompoundLinkID(measPlanPageId, pageId);
        }
        #endregion
    }
}
