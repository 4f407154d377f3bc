/*
 * Holds one base search description plus an optional search description per AMS layer, and reads
 * and writes both as nested XML nodes. Entries live in a dictionary keyed by layer ID, with each
 * value pairing the layer object and its description, so a layer can be looked up by ID and its
 * latest object returned. Each stored AMS description must point back at the current base through
 * its PageCriteria. Every path that adds or changes entries keeps that link: the setters check it,
 * while SetAmsLayers and Deserialize build new descriptions from the base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriterion : ISerializable
    {
        public SearchCriterion() : this(new SearchCriteriaDescription())
        {
        }

        #region member variables

        /// <summary>
        /// Keyed by ID rather than by layer object, so two layer objects with the same ID share one
        /// slot and the later one replaces the earlier.
        /// </summary>
        private readonly IDictionary<AmsID, Tuple<AmsLayer, AmsSearchCriteriaDescription>> _AmsSearchCriteria =
            new Dictionary<AmsID, Tuple<AmsLayer, AmsSearchCriteriaDescription>>();

        #endregion

        public SearchCriterion(SearchCriteriaDescription baseSearchCriteriaDescription,
            IDictionary<AmsLayer, AmsSearchCriteriaDescription> amsCriteria = null)
        {
            // The base is assigned before any AMS entry is added, because
            // SetAmsSearchCriteriaDescription checks each entry's PageCriteria against it.
            BaseSearchCriteriaDescription = baseSearchCriteriaDescription;
            if (amsCriteria != null && amsCriteria.Count > 0)
            {
                SetAmsSearchCriteriaDescriptions(amsCriteria);
            }
        }

        #region Properties

        public SearchCriteriaDescription BaseSearchCriteriaDescription { get; private set; }

        public IReadOnlyDictionary<AmsLayer, AmsSearchCriteriaDescription> AmsSearchCriteria
        {
            get
            {
                // Builds a new read-only copy on every access, keyed by layer object. The
                // description objects inside are the stored ones, so changes made through them
                // reach this instance.
                return new ReadOnlyDictionary<AmsLayer, AmsSearchCriteriaDescription>(
                    _AmsSearchCriteria.ToDictionary(k => k.Value.Item1, v => v.Value.Item2));
            }
        }

        public AmsLayer[] AmsLayers => _AmsSearchCriteria.Values.Select(v => v.Item1).ToArray();

        #endregion

        #region Methods

        public void SetSearchCriteriaDescription(SearchCriteriaDescription searchCriteriaDescription)
        {
            // A null argument throws before the base changes, so the old base and entries stay
            // untouched.
            BaseSearchCriteriaDescription =
                searchCriteriaDescription ?? throw new ArgumentNullException(nameof(searchCriteriaDescription));
            // Points every stored AMS description at the new base so the PageCriteria rule still
            // holds. This works because the loop changes the stored objects themselves.
            foreach (var criteria in AmsSearchCriteria.Values)
            {
                criteria.PageCriteria = searchCriteriaDescription;
            }
        }

        public void SetAmsSearchCriteriaDescription(AmsLayer amsLayer,
            AmsSearchCriteriaDescription searchCriteriaDescription)
        {
            if (amsLayer == null)
            {
                throw new ArgumentNullException(nameof(amsLayer));
            }

            if (searchCriteriaDescription == null)
            {
                throw new ArgumentNullException(nameof(searchCriteriaDescription));
            }

            // Rejects descriptions built against another base, for example one left over from
            // before SetSearchCriteriaDescription replaced it.
            if (searchCriteriaDescription.PageCriteria != BaseSearchCriteriaDescription)
            {
                throw new InvalidOperationException(
                    "The page criteria of the ams search criteria does not match the base criteria.");
            }

            // Using the indexer instead of Add means a second call with the same layer ID replaces
            // both the layer object and the description.
            _AmsSearchCriteria[amsLayer.ID] = Tuple.Create(amsLayer, searchCriteriaDescription);
        }

        private void SetAmsSearchCriteriaDescriptions(
            IDictionary<AmsLayer, AmsSearchCriteriaDescription> amsCriteria)
        {
            foreach (var criteria in amsCriteria)
            {
                SetAmsSearchCriteriaDescription(criteria.Key, criteria.Value);
            }
        }

        public AmsSearchCriteriaDescription GetAmsSearchCriteriaDescription(AmsID amsID)
        {
            // Returns null for an unknown ID instead of throwing. GetAmsLayer below works the same
            // way.
            return _AmsSearchCriteria.TryGetValue(amsID, out var searchCriteria) ? searchCriteria.Item2 : null;
        }

        public AmsLayer GetAmsLayer(AmsID amsID)
        {
            return _AmsSearchCriteria.TryGetValue(amsID, out var searchCriteria) ? searchCriteria.Item1 : null;
        }

        public SearchCriterion Clone()
        {
            return InMemorySnapshot.Clone(this, null);
        }

        /// <summary>
        /// Makes the set of entries match the given layers. For example, with current layers {A, B}
        /// and input {B, C}, A is removed, B keeps its description, and C gets a fresh description
        /// linked to the base.
        /// </summary>
        public void SetAmsLayers(IEnumerable<AmsLayer> amsLayers)
        {
            var layers = amsLayers.ToArray();

            // AmsLayers is an array snapshot, so removing entries inside this loop does not change
            // the collection being enumerated.
            foreach (var amsLayer in AmsLayers)
            {
                // Membership uses the layer objects' equality, while removal uses the ID.
                if (!layers.Contains(amsLayer))
                {
                    _AmsSearchCriteria.Remove(amsLayer.ID);
                }
            }

            foreach (var amsLayer in layers)
            {
                if (!_AmsSearchCriteria.TryGetValue(amsLayer.ID, out var layerSearchcriteria))
                {
                    _AmsSearchCriteria[amsLayer.ID] =
                        Tuple.Create(amsLayer, new AmsSearchCriteriaDescription(BaseSearchCriteriaDescription));
                }
                else if (amsLayer != layerSearchcriteria.Item1)
                {
                    _AmsSearchCriteria[amsLayer.ID] = Tuple.Create(amsLayer, layerSearchcriteria.Item2);
                }
            }
        }

        #endregion

        #region Serialization

        public void Serialize(IWritableNode node)
        {
            node.PushNode("SearchCriteria");

            BaseSearchCriteriaDescription.Serialize(node);

            node.PopNode();

            // With no AMS entries only the base node is written, and Deserialize then never sees
            // an "Ams" node.
            if (AmsSearchCriteria.IsEmpty())
            {
                return;
            }

            // Serialize the AmsCriteria
            node.PushNode("Ams");
            foreach (var amsCriteria in AmsSearchCriteria)
            {
                node.PushNode("Entry");

                // Write the ams layer description
                node.PushNode("Description");
                amsCriteria.Key.Serialize(node);
                node.PopNode();

                // Write the ams searchCriteria
                node.PushNode("SearchCriteria");
                amsCriteria.Value.Serialize(node);
                node.PopNode();

                node.PopNode();
            }

            node.PopNode();
        }

        /// <summary>
        /// Called once per child node. Returning false tells the caller the node name was not
        /// recognised.
        /// </summary>
        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "SearchCriteria":
                    // Fills the existing base object instead of replacing it. AMS descriptions
                    // built from it in the "Ams" branch therefore still refer to the current base,
                    // whichever node comes first.
                    node.Deserialize(BaseSearchCriteriaDescription);
                    return true;

                case "Ams":
                    foreach (var amsEntryNode in node.ReadNodes("Entry"))
                    {
                        AmsLayer amsLayer = null;
                        AmsSearchCriteriaDescription amsSearchCriteria = null;

                        // Each Entry may hold a Description node and a SearchCriteria node, and
                        // any other child name throws.
                        foreach (var amsItemNode in amsEntryNode.ReadNodes())
                        {
                            switch (amsItemNode.Name)
                            {
                                case "Description":
                                    amsLayer = AmsLayer.Deserialize(amsItemNode);
                                    break;

                                case "SearchCriteria":
                                    amsSearchCriteria =
                                        new AmsSearchCriteriaDescription(BaseSearchCriteriaDescription);
                                    amsItemNode.Deserialize(amsSearchCriteria);
                                    break;
                                default:
                                    throw new InvalidOperationException("Unknown xml sub item: " + amsItemNode.Name);
                            }
                        }

                        // Set the ams layer the first time
                        if (amsLayer != null)
                        {
                            // An Entry without a Description node is skipped, and one without a
                            // SearchCriteria node is stored with a null description. Add throws if
                            // the ID is already present, for example from a repeated entry.
                            _AmsSearchCriteria.Add(amsLayer.ID, Tuple.Create(amsLayer, amsSearchCriteria));
                        }
                    }

                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion
    }
}
