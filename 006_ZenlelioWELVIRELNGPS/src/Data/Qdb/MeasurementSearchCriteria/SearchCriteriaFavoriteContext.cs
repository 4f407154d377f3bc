/*
 * Holds the search criteria stored in a favorite: one common description, a collection of AMS
 * layers, and an AMS-specific description per AmsID. It serializes them to XML and restores them,
 * either through a parent serializer or through a standalone XML string. Deserialization starts
 * with Reset and then reads elements under current and alternative names. At the end, every AMS
 * description is linked back to the common description, so the restored objects reference one
 * shared page criteria instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriteriaFavoriteContext : IExtendedSerializable
    {
        #region Constructors

        public SearchCriteriaFavoriteContext()
        {
            Reset();
        }

        #endregion

        #region Properties

        public SearchCriteriaDescription CommonSearchCriteria { get; set; }
        public AmsLayerCollection AmsLayers { get; set; }
        /// <summary>
        /// Keyed by AmsID. Entries read back with an empty id or without a criteria node are
        /// dropped, and a repeated id keeps the last entry read.
        /// </summary>
        public Dictionary<AmsID, AmsSearchCriteriaDescription> AmsSearchCriterias { get; set; }

        #endregion

        #region Private
        private void Reset()
        {
            this.CommonSearchCriteria = new SearchCriteriaDescription();
            this.AmsLayers = new AmsLayerCollection();
            this.AmsSearchCriterias = new Dictionary<AmsID, AmsSearchCriteriaDescription>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Serializes into a MemoryStream under a PageSearchCriteria root. The stream is rewound
        /// and read as text only after the serializer's using block ends.
        /// BuildFromSerializedRepresentation and the SerializedPageSearchCriteria case of
        /// SearchCriteriaFavorite read this string back.
        /// </summary>
        public string GetSerializedRepresentation()
        {
            var memoryStream = new MemoryStream();

            using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream))
            {
                serializer.PushNode("PageSearchCriteria");
                this.Serialize(serializer);
                serializer.PopNode();
            }

            // Without rewinding, ReadToEnd would start at the end of the written data and return
            // an empty string.
            memoryStream.Position = 0;
            return new StreamReader(memoryStream).ReadToEnd();
        }

        /// <summary>
        /// BeginDeserialization runs as part of Deserialize and resets the new object, so the
        /// result holds only what the string contains.
        /// </summary>
        public static SearchCriteriaFavoriteContext BuildFromSerializedRepresentation(string serializedRepresentation)
        {
            var packedPageContext = new SearchCriteriaFavoriteContext();
            Deserializer.CreateXmlStreamDeserializer(serializedRepresentation).Deserialize(packedPageContext);
            return packedPageContext;
        }
        #endregion

        #region ISerializable
        /// <summary>
        /// CommonSearchCriteria is always written, even when empty. The AMS parts are written only
        /// when they hold at least one entry, and Deserialize handles their absence by keeping the
        /// empty collections from Reset.
        /// </summary>
        public void Serialize(IWritableNode node)
        {
            node.PushNode("CommonSearchCriteria");
            this.CommonSearchCriteria.Serialize(node);
            node.PopNode();
            if (this.AmsLayers.Count > 0)
                this.AmsLayers.Serialize(node);
            if (this.AmsSearchCriterias.Count > 0)
            {
                node.PushNode("AmsSearchCriterias");
                foreach (var keyValuePair in AmsSearchCriterias)
                {
                    node.PushNode("AmsSearchCriteriaEntry");
                    // Each entry writes its key under an Id node next to an AmsSearchCriteria
                    // node, the two child names the entry loop in Deserialize looks for.
                    keyValuePair.Key.Serialize(node, "Id");
                    node.PushNode("AmsSearchCriteria");
                    keyValuePair.Value.Serialize(node);
                    node.PopNode();
                    node.PopNode();
                }

                node.PopNode();
            }
        }

        /// <summary>
        /// Several cases accept more than one element name, so XML written under the alternative
        /// names is read into the same properties as the names Serialize writes today.
        /// </summary>
        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "CommonSearchCriteria":
                case "CustomPageSearchCriteria":
                    node.Deserialize(this.CommonSearchCriteria);
                    return true;
                case "AmsLayers":
                case "AmsDescriptions":
                case "AmsDescriptionCollection":
                    this.AmsLayers.Deserialize(node);
                    return true;
                case "AmsSearchCriterias":
                case  "CustomAmsSearchCriterias":
                    foreach (var entryNode in node.ReadNodes())
                    {
                        if (entryNode.Name == "AmsSearchCriteriaEntry" ||
                            entryNode.Name == "CustomAmsSearchCriteria")
                        {
                            var id = AmsID.Empty;
                            AmsSearchCriteriaDescription searchCrit = null;
                            // The children of an entry may come in any order. Unknown children are
                            // ignored, and if either child repeats, the last one read wins.
                            foreach (var nodeEntry in entryNode.ReadNodes())
                                switch (nodeEntry.Name)
                                {
                                    case "AmsSearchCriteria":
                                        searchCrit = new AmsSearchCriteriaDescription();
                                        nodeEntry.Deserialize(searchCrit);
                                        break;
                                    case "Id":
                                    case "ElementId":
                                        id = AmsID.Deserialize(nodeEntry);
                                        break;
                                }

                            // Both parts are required, so an entry missing either one is skipped
                            // without an error.
                            if (id != AmsID.Empty && searchCrit != null)
                                this.AmsSearchCriterias[id] = searchCrit;
                        }
                    }

                    return true;
                default:
                    return false;
            }
        }
        public void BeginDeserialization(Version version)
        {
            Reset();
        }

        /// <summary>
        /// Points every AMS description at this context's CommonSearchCriteria instance.
        /// SearchCriteriaManager rejects AMS criteria whose PageCriteria differs from the active
        /// page criteria.
        /// </summary>
        public void EndDeserialization(Version version)
        {
            foreach (var amsCriteria in this.AmsSearchCriterias.Values)
                amsCriteria.PageCriteria = this.CommonSearchCriteria;
        }
        #endregion
    }
}
