using System;
using System.Collections.Concurrent;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus
{
    /// <summary>
    /// Provides a struct to enable caching of PageStatus
    /// </summary>
    public struct PageStatusCacheKey
    {
        private readonly PageID _PageID;
        private readonly AmsID _AmsID;

        private PageStatusCacheKey(PageID pageID, AmsID amsID)
        {
            _PageID = pageID;
            _AmsID = amsID;
        }

        /// <summary>
        /// Creates an instance of <see cref="PageStatusCacheKey"/> for a page and an AMS id
        /// </summary>
        public static PageStatusCacheKey Create(PageID pageID, AmsID amsID)
        {
            return new PageStatusCacheKey(pageID, amsID);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR of the two hashes; equal page and AMS hashes give 0, which is allowed since
            // Equals decides final identity.
            return _PageID.GetHashCode() ^ _AmsID.GetHashCode();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is PageStatusCacheKey key)
            {
                // Two keys are equal only if both the page and the AMS id match; either one alone
                // is not enough.
                return _PageID == key._PageID && _AmsID == key._AmsID;
            }

            return false;
        }

        /// <summary>
        /// Determines whether two specified PageStatusCacheKeys are equal. Checks PageID and AmsID
        /// </summary>
        /// <param name="item1">The first PageStatusCacheKey</param>
        /// <param name="item2">The second PageStatusCacheKey</param>
        /// <returns>True if of the properties used for comparison are equal for both inputs</returns>
        public static bool operator ==(PageStatusCacheKey item1, PageStatusCacheKey item2)
        {
            // Both operators delegate to Equals, so == and != always agree with dictionary key
            // lookups.
            return item1.Equals(item2);
        }

        /// <summary>
        /// Determines whether two specified PageStatusCacheKeys aren't equal. Checks PageID and AmsID
        /// </summary>
        /// <param name="item1">The first PageStatusCacheKey</param>
        /// <param name="item2">The second PageStatusCacheKey</param>
        /// <returns>True if of the properties used for comparison are not equal for this instances</returns>
        public static bool operator !=(PageStatusCacheKey item1, PageStatusCacheKey item2)
        {
            return !item1.Equals(item2);
        }
    }
}
