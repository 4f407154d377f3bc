/*
 * Implements IPartUuidFetcher by returning the fixed array given at construction, whatever
 * selector is passed; every call hands back that same array instance.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public struct StaticUuidFetcher : IPartUuidFetcher
    {

        private readonly Guid[] _PartUuids;

        public StaticUuidFetcher(Guid[] partUuids)
        {
            _PartUuids = partUuids;
        }

        public Guid[] FetchPartUuids(MeasurementSearchCriteria.SearchCriteriaSelector selector)
        {
            return _PartUuids;
        }

    }
}
