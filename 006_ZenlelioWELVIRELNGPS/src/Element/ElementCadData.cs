/*
 * Holds an element's CAD model together with per-model display properties and update settings,
 * both keyed by model Guid, and writes them to or reads them from XML nodes. Both dictionaries are
 * created on first read, but Serialize checks the backing fields, so a dictionary that was never
 * touched produces no node. After older data is read, models without an edge color get one.
 */
using System;
using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class ElementCadData : ISerializable
    {
        #region local data

        /// <summary>
        /// Stays null until read through its property or assigned; Serialize treats null as never
        /// used, so even one read of CadModelProperties makes a node appear.
        /// </summary>
        private Dictionary<Guid, MeshModelProperties> _CadModelProperties;
        private Dictionary<Guid, MeshModelUpdateSettings> _UpdateSettings;
        #endregion local data

        #region public interface

        public MemoryEfficientCadData MemoryEfficientCadData { get; set; }

        public bool HasCadData => this.MemoryEfficientCadData != null;

        public Dictionary<Guid, MeshModelProperties> CadModelProperties
        {
            get => _CadModelProperties ?? (_CadModelProperties = new Dictionary<Guid, MeshModelProperties>());
            set => _CadModelProperties = value;
        }

        public Dictionary<Guid, MeshModelUpdateSettings> UpdateSettings
        {
            get => _UpdateSettings ?? (_UpdateSettings = new Dictionary<Guid, MeshModelUpdateSettings>());
            set => _UpdateSettings = value;
        }

        /// <summary>
        /// Looks up without inserting: for a missing uuid, fresh default settings are returned but
        /// not stored, so edits to them are lost unless written back.
        /// </summary>
        public MeshModelUpdateSettings GetMeshModelUpdateSettings(Guid uuid)
        {
            if (!this.UpdateSettings.TryGetValue(uuid, out var settings))
            {
                settings = MeshModelUpdateSettings.CreateDefaultSettings();
            }
            return settings;
        }

        public void ReplaceMeshModelProperties(Guid oldModel, params Guid[] newModels)
        {
            this.ReplaceSettings(this.CadModelProperties, oldModel, newModels);
        }

        public void ReplaceMeshModelUpdateSettings(Guid oldModel, params Guid[] newModels)
        {
            this.ReplaceSettings(this.UpdateSettings, oldModel, newModels);
        }
        #endregion public interface

        #region local helper
        /// <summary>
        /// Uses the defaults when the Guid has no stored properties; if the edge color is unset,
        /// stores a copy with the same visibility, color and opacity and a black edge color, which
        /// can add an entry for a model not yet listed.
        /// </summary>
        private void UpdateLegacyProperties(Guid guid)
        {
            if (!this.CadModelProperties.TryGetValue(guid, out var properties))
            {
                properties = MeshModelProperties.Default;
            }
            if (properties.EdgeColor != null) return;
            var updatedProperties = new MeshModelProperties(properties.IsVisible, properties.Color, properties.Opacity, System.Windows.Media.Colors.Black);
            this.CadModelProperties[guid] = updatedProperties;
        }

        /// <summary>
        /// Updates the root model's Guid first, then each part's Guid; with no CAD data nothing
        /// changes.
        /// </summary>
        public void UpdateLegacyProperties()
        {
            if (this.MemoryEfficientCadData == null) return;
            this.UpdateLegacyProperties(this.MemoryEfficientCadData.Metadata.Guid);
            if (this.MemoryEfficientCadData?.Parts == null) return;
            foreach (var i in this.MemoryEfficientCadData.Parts)
            {
                this.UpdateLegacyProperties(i.Metadata.Guid);
            }
        }

        /// <summary>
        /// Moves the value stored for oldModel to every Guid in newModels, sharing that one value,
        /// and drops oldModel. A missing oldModel changes nothing, and a null or empty newModels
        /// only removes it. Example: {A: s} with A replaced by B and C gives {B: s, C: s}.
        /// </summary>
        private void ReplaceSettings<T>(Dictionary<Guid, T> settings, Guid oldModel, params Guid[] newModels)
        {
            if (settings.TryGetValue(oldModel, out var currentSettings))
            {
                settings.Remove(oldModel);
                if (newModels != null)
                {
                    foreach (var newModel in newModels)
                    {
                        settings[newModel] = currentSettings;
                    }
                }
            }
        }
        #endregion local helper

        #region ISerializable

        public void Serialize( IWritableNode node )
        {
            if ( this.HasCadData )
            {
                node.PushNode( "CadData" );
                this.MemoryEfficientCadData.Serialize( node );
                node.PopNode();
            }

            if ( _CadModelProperties != null )
            {
                node.PushNode( "CadModelProperties" );
                node.Serialize( _CadModelProperties );
                node.PopNode();
            }

            if ( _UpdateSettings != null )
            {
                node.PushNode("UpdateSettings");
                node.Serialize( _UpdateSettings );
                node.PopNode();
            }
        }

        /// <summary>
        /// Child nodes may come in any order and unknown names are skipped; the result is always
        /// true.
        /// </summary>
        public bool Deserialize( IReadableNode rootNode )
        {
            foreach ( var node in rootNode.ReadNodes() )
            {
                switch ( node.Name )
                {
                    case "CadData":
                        this.MemoryEfficientCadData = MemoryEfficientCadData.Deserialize( node );
                        break;

                    case "CadModelProperties":
                        this.CadModelProperties = node.Deserialize<Dictionary<Guid, MeshModelProperties>>();
                        break;

                    case "UpdateSettings":
                        this.UpdateSettings = node.Deserialize<Dictionary<Guid, MeshModelUpdateSettings>>();
                        break;
                }
            }

            // Runs after the loop so that the CAD data and the properties are both loaded,
            // whatever their node order.
            if (rootNode.Version < new Version(7,2,3,0))
            {
                this.UpdateLegacyProperties();
            }

            return true;
        }
        #endregion ISerializable
    }
}
