/*
 * Converts search criteria between a flat, page-keyed form used for reading and writing and a
 * structured store used in memory. On reading, BeginDeserialization creates a flat store over the
 * report's pages, Deserialize and EndDeserialization pass through to it, and ToStore then maps the
 * result into a structured store with a report-based validator. On writing, the structured store
 * is mapped into a new flat store, which serializes itself to the node. Reading needs the order
 * BeginDeserialization, Deserialize, EndDeserialization, then ToStore.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    using System.Linq;

    internal class SearchCriteriaCompatibilitySerializer : IExtendedSerializable
    {
        private readonly Report _Report;
        /// <summary>
        /// Set only by BeginDeserialization and null until then, which ToStore checks before
        /// mapping.
        /// </summary>
        private FlatSearchCriteriaStore _OldStore;

        public SearchCriteriaCompatibilitySerializer(Report report)
        {
            _Report = report;
        }

        public ISearchCriteriaStore ToStore()
        {
            if (_OldStore is null)
                throw new InvalidOperationException("Deserialize the store first.");

            return MapToStructuredStore(_Report, _OldStore);
        }

        private static StructuredSearchCriteriaStore MapToStructuredStore(Report report, FlatSearchCriteriaStore store)
        {
            var globalSearchCriteria = store.GlobalSearchCriteria;
            // Each global AMS layer becomes a key mapped to its criteria; ToDictionary throws if a
            // layer appears twice.
            var globalAmsSearchCriteria = store.GlobalAmsLayers.ToDictionary(d => d, d => store.GetGlobalAmsSearchCriteria(d));
            var globalSearchCriterion = new SearchCriterion(globalSearchCriteria, globalAmsSearchCriteria);

            var perPageSearchCriteria = new System.Collections.Generic.Dictionary<PageID, SearchCriterion>();
            // Only base pages get entries, keyed by page ID; Add throws if two base pages share an
            // ID.
            using (var basePageEnumerator = report.GetBasePages().GetEnumerator())
            {
                while (basePageEnumerator.MoveNext())
                {
                    var page = basePageEnumerator.Current;
                    var pageSearchCriteria = store.GetSearchCriteria(page);
                    var pageAmsSearchCriteria = store.GetAmsLayers(page).ToDictionary(d => d, d => store.GetAmsSearchCriteria(page, d));
                    var searchCriterion = new SearchCriterion(pageSearchCriteria, pageAmsSearchCriteria);
                    perPageSearchCriteria.Add(page.ID, searchCriterion);
                }
            }

            var searchCriteriaValidator = new ReportBasedSearchCriteriaValidator(report);

            return new StructuredSearchCriteriaStore(globalSearchCriterion, searchCriteriaValidator, perPageSearchCriteria);
        }

        private static FlatSearchCriteriaStore MapToFlatStore(Report report, ISearchCriteriaStore store)
        {
            // Built over all report pages, the same way BeginDeserialization builds the store it
            // reads into.
            var basePages = new ReadOnlyAllPagesCollectionAdapter(report.Pages);
            var flatStore = new FlatSearchCriteriaStore(basePages);

            var globalSearchCriterion = store.GlobalSearchCriterion;
            flatStore.GlobalSearchCriteria = globalSearchCriterion.BaseSearchCriteriaDescription;
            // The layer list is set before each layer's criteria, the same pairing that
            // MapToStructuredStore reads back through GetGlobalAmsLayers and
            // GetGlobalAmsSearchCriteria.
            flatStore.SetGlobalAmsLayers(globalSearchCriterion.AmsSearchCriteria.Keys);
            foreach (var globalAmsCriterion in globalSearchCriterion.AmsSearchCriteria)
                flatStore.SetGlobalAmsSearchCriteria(globalAmsCriterion.Key, globalAmsCriterion.Value);

            // Each per-page entry is copied by page ID with its base criteria, layer list and
            // per-layer criteria.
            foreach (var perPageSearchCriteria in store.PerPageSearchCriteria)
            {
                var pageID = perPageSearchCriteria.Key;
                var searchCriterion = perPageSearchCriteria.Value;

                flatStore.SetSearchCriteria(pageID, searchCriterion.BaseSearchCriteriaDescription);
                flatStore.SetAmsLayers(pageID, searchCriterion.AmsSearchCriteria.Keys);
                foreach (var perPageAmsCriterion in searchCriterion.AmsSearchCriteria)
                    flatStore.SetAmsSearchCriteria(pageID, perPageAmsCriterion.Key, perPageAmsCriterion.Value);
            }

            return flatStore;
        }

        public void Serialize(ISearchCriteriaStore store, IWritableNode node)
        {
            var converted = MapToFlatStore(_Report, store);
            converted.Serialize(node);
        }

        public void Serialize(IWritableNode node)
        {
            // Writing needs a store passed in, because this class keeps none of its own to write.
            throw new NotSupportedException("Call the overload that takes a store instead.");
        }

        public bool Deserialize(IReadableNode node)
        {
            // Reads into the store that BeginDeserialization created, so that call must come
            // first.
            return _OldStore.Deserialize(node);
        }

        public void BeginDeserialization(Version version)
        {
            var basePages = new ReadOnlyAllPagesCollectionAdapter(_Report.Pages);
            _OldStore = new FlatSearchCriteriaStore(basePages);
            _OldStore.BeginDeserialization(version);
        }

        public void EndDeserialization(Version version)
        {
            // Completes the flat store's read, after which ToStore can map it.
            _OldStore.EndDeserialization(version);
        }
    }
}
