using System.Collections;
using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Represents a collection of <see cref="AmsLayer"/>.
    /// </summary>
    public class AmsLayerCollection : IEnumerable<AmsLayer>, ISerializable
    {
        #region Data Members

        /// <summary>
        /// Contains the items.
        /// </summary>
        private readonly Dictionary<MeasurementSearchCriteria.AmsID, AmsLayer> _Items = new Dictionary<MeasurementSearchCriteria.AmsID, AmsLayer>();
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AmsLayerCollection"/> class.
        /// </summary>
        public AmsLayerCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmsLayerCollection"/> class.
        /// </summary>
        /// <param name="amsLayers">The ams layers.</param>
        public AmsLayerCollection(IEnumerable<AmsLayer> amsLayers)
        {
            // Goes through Add, so a duplicate layer ID in the input throws and the collection
            // stays partly filled.
            foreach (var amsLayer in amsLayers)
                Add(amsLayer);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="AmsLayer"/> with the specified id.
        /// </summary>
        /// <value>The <see cref="AmsLayer"/>.</value>
        public AmsLayer this[MeasurementSearchCriteria.AmsID id]
        {
            get
            {
                AmsLayer layer;
                // An unknown ID gives null instead of throwing.
                _Items.TryGetValue(id, out layer);
                return layer;
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get { return _Items.Count; } }

        /// <summary>
        /// Adds the specified ams layer.
        /// </summary>
        /// <param name="layer">The ams layer.</param>
        public void Add(AmsLayer layer)
        {
            // Layers are keyed by ID; adding a second layer with the same ID throws an
            // ArgumentException.
            _Items.Add(layer.ID, layer);
        }

        /// <summary>
        /// Removes the specified layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public void Remove(AmsLayer layer)
        {
            // Removal goes by ID, so any layer with the same ID is removed even if it is a
            // different instance.
            _Items.Remove(layer.ID);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _Items.Clear();
        }

        /// <summary>
        /// Determines whether the collection contains the specified <see cref="MeasurementSearchCriteria.AmsID"/>.
        /// </summary>
        /// <param name="id">The ID to check.</param>
        /// <returns>
        /// <c>true</c> if the stored collection contains the specified ID; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(MeasurementSearchCriteria.AmsID id)
        {
            return _Items.ContainsKey(id);
        }

        /// <summary>
        /// Serializes the current instance.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Serialize(IWritableNode node)
        {
            node.PushNode("AmsLayers");

            // Enumeration yields dictionary values, so the written order follows the dictionary
            // and is not guaranteed to be insertion order.
            foreach (var kvp in this)
            {
#pragma warning disable 612
                // Each layer is written in its own "AmsLayer" child node, one of the names
                // Deserialize accepts.
                node.PushNode("AmsLayer");
                kvp.Serialize(node);
                node.PopNode();
#pragma warning restore 612
            }

            node.PopNode();
        }

        /// <summary>
        /// Deserializes to the current instance.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns><c>true</c> if the instance could be deserialized, otherwise <c>false</c>.</returns>
        public bool Deserialize(IReadableNode node)
        {
            // The collection is cleared before the node name is checked, so an unknown root leaves
            // it empty and returns false.
            Clear();
            switch (node.Name)
            {
                case "AmsLayers":
#pragma warning disable 612
                // Older root names are still read so earlier saved files load.
                case "AmsDescriptions":
#pragma warning restore 612
                case "AmsDescriptionCollection":
                    foreach (var childNode in node.ReadNodes())
                    {
                        switch (childNode.Name)
                        {
                            case "AmsLayer":
                            // Child nodes with other names are skipped without error.
                            case "AmsDescription": // Backward Compatibility
                            case "Item": // Backward Compatibility
                                // Duplicate IDs in the stored data throw from Add.
                                Add(AmsLayer.Deserialize(childNode));
                                break;
                        }
                    }

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>An enumerator that allows to iterate over the collection.</returns>
        public IEnumerator<AmsLayer> GetEnumerator()
        {
            return _Items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
