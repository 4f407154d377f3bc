/*
 * Holds measurement search criteria at four levels: a global default, per-page criteria,
 * per-AMS-layer criteria under the global default, and per-AMS-layer criteria per page. It reads
 * and writes them through node-based serialization. Per-page and per-layer entries are created
 * lazily on first get, either cloned from the global default or built around the page's criteria,
 * and pages are keyed by their base page's ID. Loading must run BeginDeserialization, then
 * Deserialize once per child node, then EndDeserialization, which links each AMS criteria to its
 * page criteria and drops the ones it cannot link. The file also defines small holders for date
 * intervals and a last-N-measurements count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    /// <summary>
    ///   Diese Klasse dient nur noch zum Laden und Speichern von Suchkriterien und enthält im wesentlichen die entsprechenden Methoden für die Serialisierung.
    ///   Diese Klasse kann komplett entfallen, wenn die Serialisierung in die Klasse  StructuredSearchCriteriaStore wandert.
    ///   </summary>
    [Obsolete("Diese Klasse dient nur noch zum Laden und Speichern von Suchkriterien und enthält im wesentlichen die entsprechenden Methoden für die Serialisierung. Diese Klasse kann komplett entfallen, wenn die Serialisierung in die Klasse  StructuredSearchCriteriaStore wandert.")]
    internal class FlatSearchCriteriaStore : IExtendedSerializable
    {
        #region Constants

        private static readonly ILog Log = LogManager.GetLogger( "FlatSearchCriteriaStore" );

        /// <summary>
        /// Built once, when the type is initialized, from the configured initial last-measurement
        /// count. Every new store starts with this same instance as its GlobalSearchCriteria until
        /// a setter or deserialization replaces it.
        /// </summary>
        private static readonly SearchCriteriaDescription InternalDefaultSearchCriteria = new SearchCriteriaDescription
            {
                LastMeasurements = new LastNMeasurements( QdbConfiguration.Configuration.InitialLastMeasurementSearchCriteria ),
            };

        /// <summary>
        /// Threshold for ConvertOldSearchCriterias: criteria read from nodes with a lower version
        /// get their wildcards converted.
        /// </summary>
        private static readonly Version Version_4_8_1 = new Version( 4, 8, 1 );

        #endregion


        #region Fields

        /// <summary>
        /// Restricts what is written out: only pages contained in this collection are serialized.
        /// </summary>
        private readonly IReadOnlyPageCollection _AvailablePages;
        private readonly AmsLayerCollection _GlobalAmsLayers = new AmsLayerCollection();
        /// <summary>
        /// AMS criteria under the global default, keyed by layer ID; SetGlobalAmsLayers removes
        /// keys whose layer is no longer in _GlobalAmsLayers.
        /// </summary>
        private readonly Dictionary<AmsID, AmsSearchCriteriaDescription> _GlobalAmsSearchCriterias = new Dictionary<AmsID, AmsSearchCriteriaDescription>();
        /// <summary>
        /// The only concurrent map here, so GetSearchCriteria can create a page entry with
        /// GetOrAdd; the other maps are plain dictionaries.
        /// </summary>
        private readonly ConcurrentDictionary<PageID, SearchCriteriaDescription> _PerPageSearchCriterias = new ConcurrentDictionary<PageID, SearchCriteriaDescription>();
        private readonly Dictionary<PageID, AmsLayerCollection> _PerPageAmsLayers = new Dictionary<PageID, AmsLayerCollection>();
        /// <summary>
        /// Keyed by a page ID and AMS layer ID pair, so one layer can carry different criteria on
        /// different pages.
        /// </summary>
        private readonly Dictionary<CompoundAmsID, AmsSearchCriteriaDescription> _PerPageAmsSearchCriterias = new Dictionary<CompoundAmsID, AmsSearchCriteriaDescription>();

        #endregion


        #region Properties

        /// <summary>
        /// May be null; Serialize then skips the DefaultSearchCriteria node.
        /// </summary>
        public SearchCriteriaDescription GlobalSearchCriteria { get; set; } = InternalDefaultSearchCriteria;

        #endregion
        #region Constructors

        public FlatSearchCriteriaStore( IReadOnlyPageCollection availablePages )
        {
            _AvailablePages = availablePages ?? throw new ArgumentNullException( nameof(availablePages) );
        }

        #endregion


        #region Methods

        public IEnumerable<AmsLayer> GlobalAmsLayers
        {
            get { return _GlobalAmsLayers; }
        }

        /// <summary>
        /// Replaces the global layer set, then prunes global AMS criteria whose layer is gone, so
        /// no criteria outlive their layer.
        /// </summary>
        public void SetGlobalAmsLayers( IEnumerable<AmsLayer> amsLayers )
        {
            _GlobalAmsLayers.Clear();
            foreach( AmsLayer amsLayer in amsLayers )
            {
                _GlobalAmsLayers.Add( amsLayer );
            }

            // Copied to an array first because removing keys from a Dictionary while enumerating
            // it would throw.
            KeyValuePair<AmsID, AmsSearchCriteriaDescription>[] elementsToRemove = _GlobalAmsSearchCriterias.ToArray();
            foreach( var pair in elementsToRemove )
            {
                if( !_GlobalAmsLayers.Contains( pair.Key ) )
                {
                    _GlobalAmsSearchCriterias.Remove( pair.Key );
                }
            }
        }

        /// <summary>
        /// Creates the layer's criteria on first request, wrapping the current
        /// GlobalSearchCriteria, so later calls return that same stored object. Throws if the layer
        /// is not in the global layer set.
        /// </summary>
        public AmsSearchCriteriaDescription GetGlobalAmsSearchCriteria( AmsLayer amsLayer )
        {
            if( amsLayer == null )
            {
                throw new ArgumentNullException( nameof(amsLayer) );
            }

            AmsID amsId = amsLayer.ID;
            if( !_GlobalAmsLayers.Contains( amsId ) )
            {
                throw new KeyNotFoundException( "There is not ams layer with the specified id." );
            }

            if( !_GlobalAmsSearchCriterias.ContainsKey( amsId ) )
            {
                _GlobalAmsSearchCriterias.Add( amsId, new AmsSearchCriteriaDescription( GlobalSearchCriteria ) );
            }

            return _GlobalAmsSearchCriterias[amsId];
        }

        public void SetGlobalAmsSearchCriteria( AmsLayer amsLayer, AmsSearchCriteriaDescription criteria )
        {
            if( amsLayer == null )
            {
                throw new ArgumentNullException( nameof(amsLayer) );
            }

            AmsID amsId = amsLayer.ID;
            if( !_GlobalAmsLayers.Contains( amsId ) )
            {
                throw new KeyNotFoundException( "There is not ams layer with the specified id." );
            }

            _GlobalAmsSearchCriterias[amsId] = criteria;
        }

        /// <summary>
        /// A page seen for the first time gets a clone of the global layers, so later changes to
        /// its layers do not alter the global set.
        /// </summary>
        public IEnumerable<AmsLayer> GetAmsLayers( Page page )
        {
            if( page == null )
            {
                throw new ArgumentNullException( nameof(page) );
            }

            // Keyed by the base page's ID, so a page and its base page share layers and criteria.
            PageID pageId = page.GetBasePage().ID;
            if( !_PerPageAmsLayers.ContainsKey( pageId ) )
            {
                _PerPageAmsLayers[pageId] = _GlobalAmsLayers.Clone();
            }

            return _PerPageAmsLayers[pageId];
        }

        /// <summary>
        /// Takes the page ID as given, without resolving a base page. After replacing the layers it
        /// removes this page's AMS criteria whose layer is no longer present.
        /// </summary>
        public void SetAmsLayers( PageID pageID, IEnumerable<AmsLayer> amsLayers )
        {
            AmsLayerCollection newAmsLayersForPage = new AmsLayerCollection( amsLayers );
            _PerPageAmsLayers[pageID] = newAmsLayersForPage;

            IEnumerable<CompoundAmsID> perPageAmsSearchCriteriasWithoutAmsLayer = GetPerPageAmsSearchCriteriaWithoutAmsLayer( pageID );
            // The lazy query reads _PerPageAmsSearchCriterias, so it is materialized with ToArray
            // before any entry is removed.
            RemovePerPageAmsSearchCriteria( perPageAmsSearchCriteriasWithoutAmsLayer.ToArray() );
        }

        public SearchCriteriaDescription GetSearchCriteria( Page page )
        {
            if( page == null )
            {
                throw new ArgumentNullException( nameof(page) );
            }

            PageID pageId = page.GetBasePage().ID;
            // A page's first request stores a clone of GlobalSearchCriteria, so edits to page
            // criteria leave the global default untouched.
            return _PerPageSearchCriterias.GetOrAdd( pageId, key => (SearchCriteriaDescription)GlobalSearchCriteria.Clone() );
        }

        public void SetSearchCriteria( PageID pageID, SearchCriteriaDescription pageCriteria )
        {
            _PerPageSearchCriterias[pageID] = pageCriteria;
        }

        /// <summary>
        /// On first request for a page and layer pair, it builds AMS criteria around the page's
        /// criteria. GetSearchCriteria may itself create that page entry, so one call can add to
        /// both maps.
        /// </summary>
        public AmsSearchCriteriaDescription GetAmsSearchCriteria( Page page, AmsLayer amsLayer )
        {
            if( page == null )
            {
                throw new ArgumentNullException( nameof(page) );
            }

            if( amsLayer == null )
            {
                throw new ArgumentNullException( nameof(amsLayer) );
            }

            PageID pageId = page.GetBasePage().ID;
            CompoundAmsID perPageAmsId = new CompoundAmsID( pageId, amsLayer.ID );
            if( !_PerPageAmsSearchCriterias.ContainsKey( perPageAmsId ) )
            {
                SearchCriteriaDescription pageSearchCriteriaDescription = GetSearchCriteria( page );
                _PerPageAmsSearchCriterias[perPageAmsId] = new AmsSearchCriteriaDescription( pageSearchCriteriaDescription );
            }

            return _PerPageAmsSearchCriterias[perPageAmsId];
        }

        /// <summary>
        /// Unlike the getter, this requires the layer to already be in the page's layer set, which
        /// SetAmsLayers or GetAmsLayers must have filled.
        /// </summary>
        public void SetAmsSearchCriteria( PageID pageID, AmsLayer amsLayer, AmsSearchCriteriaDescription amsCriteria )
        {
            if( amsLayer == null )
            {
                throw new ArgumentNullException( nameof(amsLayer) );
            }

            if( !AmsLayerExists( pageID, amsLayer.ID ) )
            {
                throw new KeyNotFoundException( "The specified ams layer doesn't exists." );
            }

            CompoundAmsID perPageAmsId = new CompoundAmsID( pageID, amsLayer.ID );
            _PerPageAmsSearchCriterias[perPageAmsId] = amsCriteria;
        }

        /// <summary>
        /// Returns a lazy query over this page's AMS criteria keys whose layer is missing from the
        /// page's layers. It throws KeyNotFoundException if the page has no layer entry;
        /// SetAmsLayers always stores one just before calling it.
        /// </summary>
        private IEnumerable<CompoundAmsID> GetPerPageAmsSearchCriteriaWithoutAmsLayer( PageID pageID )
        {
            IEnumerable<KeyValuePair<CompoundAmsID, AmsSearchCriteriaDescription>> perPageAmsCriterias =
                _PerPageAmsSearchCriterias.Where( kvp => kvp.Key.PageID == pageID );
            AmsLayerCollection amsLayersForPage = _PerPageAmsLayers[pageID];
            return
                perPageAmsCriterias.Where( kvp => !amsLayersForPage.Contains( kvp.Key.AmsID ) )
                        .Select( kvp => kvp.Key );
        }

        /// <summary>
        /// Picks the per-page AMS criteria keys whose page is available, has a layer set, and
        /// contains the layer. SerializeCustomAmsSearchCriteria writes only these.
        /// </summary>
        private IList<CompoundAmsID> GetValidPerPageAmsCriteria()
        {
            List<CompoundAmsID> result = new List<CompoundAmsID>();

            foreach( CompoundAmsID id in _PerPageAmsSearchCriterias.Keys )
            {
                AmsLayerCollection amsLayersForPage;
                if( _AvailablePages.Contains( id.PageID ) &&
                    _PerPageAmsLayers.TryGetValue( id.PageID, out amsLayersForPage ) )
                {
                    AmsID amsID = id.AmsID;
                    if( amsLayersForPage.Contains( amsID ) )
                    {
                        result.Add( id );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null criteria are ignored. Otherwise, for nodes older than 4.8.1, every filter condition
        /// and the specific selection's attribute condition get ConvertWildcards applied.
        /// </summary>
        private static void ConvertOldSearchCriterias( IReadableNode node, ISearchCriteriaDescription criteria )
        {
            if( criteria == null )
            {
                return;
            }

            if( node.Version < Version_4_8_1 )
            {
                if( criteria.FilterConditions != null )
                {
                    foreach( AttributeConditionDescription conditionDescription in criteria.FilterConditions )
                    {
                        conditionDescription.ConvertWildcards();
                    }
                }

                if( criteria.SpecificSelection != null )
                {
                    criteria.SpecificSelection.SpecificAttributeConditionSearch.ConvertWildcards();
                }
            }
        }

        /// <summary>
        /// A page without a layer entry counts as not containing the layer rather than throwing.
        /// </summary>
        private bool AmsLayerExists( PageID pageId, AmsID layerId )
        {
            _PerPageAmsLayers.TryGetValue( pageId, out var layers );
            return layers?.Contains( layerId ) ?? false;
        }

        private void RemovePerPageAmsSearchCriteria( IEnumerable<CompoundAmsID> ids )
        {
            foreach( CompoundAmsID idToRemove in ids )
            {
                _PerPageAmsSearchCriterias.Remove( idToRemove );
            }
        }

        #endregion


        #region Serialization

        /// <summary>
        /// Writes the global default, the per-page criteria, the global layers, the per-page
        /// layers, then global and per-page AMS criteria. Each section is written only when it has
        /// content.
        /// </summary>
        public void Serialize( IWritableNode node )
        {
            if( GlobalSearchCriteria != null )
            {
                node.PushNode( "DefaultSearchCriteria" );
                GlobalSearchCriteria.Serialize( node );
                node.PopNode();
            }

            SerializeCustomSearchCriteria( node );

            if( _GlobalAmsLayers.Count > 0 )
            {
                node.PushNode( "DefaultAmsLayers" );
                _GlobalAmsLayers.Serialize( node );
                node.PopNode();
            }

            SerializeAmsLayers( node );
            SerializeDefaultAmsSearchCriteria( node );
            SerializeCustomAmsSearchCriteria( node );
        }

        private void SerializeCustomSearchCriteria( IWritableNode node )
        {
            if( _PerPageSearchCriterias.Count == 0 )
            {
                return;
            }

            node.PushNode( "PageSearchCriterias" );
            // Pages no longer in the available collection are left out, so their criteria are
            // dropped at the next load.
            foreach( PageID pageID in _PerPageSearchCriterias.Keys.Where( k => _AvailablePages.Contains( k ) ) )
            {
                node.PushNode( "Criteria" );

                pageID.Serialize( node, "Id" );
                node.PushNode( "CustomCriteria" );
                _PerPageSearchCriterias[pageID].Serialize( node );
                node.PopNode();

                node.PopNode();
            }

            node.PopNode();
        }

        private void SerializeAmsLayers( IWritableNode node )
        {
            if( _PerPageAmsLayers.Count == 0 )
            {
                return;
            }

            node.PushNode( "AmsLayers" );
            foreach( PageID pageID in _PerPageAmsLayers.Keys.Where( k => _AvailablePages.Contains( k ) ) )
            {
                node.PushNode( "Layers" );
                pageID.Serialize( node, "Id" );
                _PerPageAmsLayers[pageID].Serialize( node );
                node.PopNode();
            }

            node.PopNode();
        }

        /// <summary>
        /// Writes nothing when no global AMS criteria entry passes the layer lookup filter.
        /// </summary>
        private void SerializeDefaultAmsSearchCriteria( IWritableNode node )
        {
            var entriesToSerialize = _GlobalAmsSearchCriterias.Where( id => _GlobalAmsLayers[id.Key] != null )
                                                              .ToArray();
            if( entriesToSerialize.Length == 0 )
            {
                return;
            }

            node.PushNode( "DefaultAmsSearchCriterias" );
            foreach( AmsID amsId in _GlobalAmsSearchCriterias.Keys )
            {
                node.PushNode( "AmsSearchCriteria" );

                amsId.Serialize( node, "Id" );
                node.PushNode( "DefaultAmsSearchCriteria" );
                _GlobalAmsSearchCriterias[amsId].Serialize( node );
                node.PopNode();

                node.PopNode();
            }

            node.PopNode();
        }

        private void SerializeCustomAmsSearchCriteria( IWritableNode node )
        {
            if( _PerPageAmsSearchCriterias.Count == 0 )
            {
                return;
            }

            // Both the empty-map check and this filtered count must pass before the
            // CustomAmsSearchCriterias node is opened.
            IList<CompoundAmsID> validPerPageAms = GetValidPerPageAmsCriteria();
            if( validPerPageAms.Count <= 0 )
            {
                return;
            }

            node.PushNode( "CustomAmsSearchCriterias" );
            foreach( CompoundAmsID pageAmsId in validPerPageAms )
            {
                node.PushNode( "AmsSearchCriteria" );
                node.PushNode( "Id" );
                pageAmsId.Serialize( node );
                node.PopNode();

                node.PushNode( "CustomAmsSearchCriteria" );
                _PerPageAmsSearchCriterias[pageAmsId].Serialize( node );
                node.PopNode();

                node.PopNode();
            }

            node.PopNode();
        }

        /// <summary>
        /// Handles one child node per call and returns false for names it does not know, so the
        /// caller can treat those nodes as unhandled. Two node names each reach the global-layer
        /// and per-page-layer handlers.
        /// </summary>
        public bool Deserialize( IReadableNode node )
        {
            switch( node.Name )
            {
                case "PageSearchCriterias":
                    DeserializeCustomSearchCriterias( node );
                    break;
                case "DefaultAmsSearchCriterias":
                    DeserializeDefaultAmsSearchCriterias( node );
                    break;
                case "CustomAmsSearchCriterias":
                    DeserializeCustomAmsSearchCriterias( node );
                    break;
                case "DefaultAmsLayers": // New since 4.8
                case "DefaultAmsDescriptions": // Rename in 7.4
                {
                    AmsLayerCollection descriptions = new AmsLayerCollection();
                    node.Deserialize( descriptions );
                    // Goes through SetGlobalAmsLayers, so global AMS criteria already read whose
                    // layer is absent are pruned.
                    SetGlobalAmsLayers( descriptions );
                }

                    break;
                case "AmsLayers": // New since 4.8
                case "AmsDescriptions": // Rename in 7.4
                    DeserializeAmsLayers( node );
                    break;
                case "DefaultSearchCriteria":
                    SearchCriteriaDescription criteria = new SearchCriteriaDescription();
                    node.Deserialize( criteria );
                    GlobalSearchCriteria = criteria;
                    // Reads the version from this node to decide whether wildcard conversion
                    // applies.
                    ConvertOldSearchCriterias( node, GlobalSearchCriteria );
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each Criteria child needs both an Id and a CustomCriteria; an entry missing either, or
        /// with an empty ID, is skipped.
        /// </summary>
        private void DeserializeCustomSearchCriterias( IReadableNode rootNode )
        {
            foreach( IReadableNode criteriaNode in rootNode.ReadNodes( "Criteria" ) )
            {
                PageID id = PageID.Empty;
                SearchCriteriaDescription pageCriteria = null;
                foreach( IReadableNode innerNode in criteriaNode.ReadNodes() )
                {
                    switch( innerNode.Name )
                    {
                        case "CustomCriteria":
                            pageCriteria = new SearchCriteriaDescription();
                            innerNode.Deserialize( pageCriteria );
                            break;
                        case "Id":
                            id = PageID.Deserialize( innerNode );
                            break;
                    }
                }

                if( id != PageID.Empty && pageCriteria != null )
                {
                    ConvertOldSearchCriterias( criteriaNode, pageCriteria );
                    _PerPageSearchCriterias[id] = pageCriteria;
                }
            }
        }

        /// <summary>
        /// Accepts both Layers and Descriptions children and three names for the inner layer
        /// collection. A child without a layer collection adds nothing.
        /// </summary>
        private void DeserializeAmsLayers( IReadableNode rootNode )
        {
            foreach( IReadableNode amsLayerNode in rootNode.ReadNodes() )
            {
                if( amsLayerNode.Name == "Layers" || amsLayerNode.Name == "Descriptions" )
                {
                    PageID pageId = PageID.Empty;
                    AmsLayerCollection pageAmsLayers = null;
                    foreach( IReadableNode innerNode in amsLayerNode.ReadNodes() )
                    {
                        switch( innerNode.Name )
                        {
                            case "AmsLayers": // New since 4.8
                            case "AmsDescriptions": // Rename in 7.4
                            case "AmsDescriptionCollection": // Not serialized since 4.8
                                AmsLayerCollection amsDescriptions = new AmsLayerCollection();
                                amsDescriptions.Deserialize( innerNode );
                                pageAmsLayers = amsDescriptions;
                                break;
                            case "Id":
                                pageId = PageID.Deserialize( innerNode );
                                break;
                        }
                    }

                    if( pageAmsLayers != null )
                    {
                        _PerPageAmsLayers[pageId] = pageAmsLayers;
                    }
                }
            }
        }

        /// <summary>
        /// Entries need a non-empty compound ID and criteria. Their link to page criteria is set
        /// later, in EndDeserialization.
        /// </summary>
        private void DeserializeCustomAmsSearchCriterias( IReadableNode rootNode )
        {
            foreach( IReadableNode amsSearchCriteriaNode in rootNode.ReadNodes( "AmsSearchCriteria" ) )
            {
                CompoundAmsID id = CompoundAmsID.Empty;
                AmsSearchCriteriaDescription amsCriteria = null;
                foreach( IReadableNode innerNode in amsSearchCriteriaNode.ReadNodes() )
                {
                    switch( innerNode.Name )
                    {
                        case "CustomAmsSearchCriteria":
                            amsCriteria = new AmsSearchCriteriaDescription();
                            innerNode.Deserialize( amsCriteria );
                            break;
                        case "Id":
                            id = CompoundAmsID.Deserialize( innerNode );
                            break;
                    }
                }

                if( id != CompoundAmsID.Empty && amsCriteria != null )
                {
                    _PerPageAmsSearchCriterias[id] = amsCriteria;
                }
            }
        }

        /// <summary>
        /// Like the per-page reader, but keyed by a single AMS ID and stored in the global map.
        /// </summary>
        private void DeserializeDefaultAmsSearchCriterias( IReadableNode rootNode )
        {
            foreach( IReadableNode amsSearchCriteriaNode in rootNode.ReadNodes( "AmsSearchCriteria" ) )
            {
                AmsID id = AmsID.Empty;
                AmsSearchCriteriaDescription amsCriteria = null;
                foreach( IReadableNode innerNode in amsSearchCriteriaNode.ReadNodes() )
                {
                    switch( innerNode.Name )
                    {
                        case "DefaultAmsSearchCriteria":
                            amsCriteria = new AmsSearchCriteriaDescription();
                            innerNode.Deserialize( amsCriteria );
                            break;
                        case "Id":
                            id = AmsID.Deserialize( innerNode );
                            break;
                    }
                }

                if( id != AmsID.Empty && amsCriteria != null )
                {
                    _GlobalAmsSearchCriterias[id] = amsCriteria;
                }
            }
        }

        /// <summary>
        /// Clears all maps and the global layers, but keeps GlobalSearchCriteria, which changes
        /// only if a DefaultSearchCriteria node is read.
        /// </summary>
        public void BeginDeserialization( Version version )
        {
            _PerPageSearchCriterias.Clear();
            _GlobalAmsLayers.Clear();
            _PerPageAmsLayers.Clear();
            _GlobalAmsSearchCriterias.Clear();
            _PerPageAmsSearchCriterias.Clear();
        }

        /// <summary>
        /// Runs after all nodes are read, so GlobalSearchCriteria and every page's criteria exist
        /// before AMS criteria are linked to them. Cleanup must come last because it removes
        /// entries the restore step left without page criteria.
        /// </summary>
        public void EndDeserialization( Version version )
        {
            RestoreGlobalAmsPageCriteriaReferences();
            RestorePerPageAmsPageCriteriaReferences();
            CleanupInconsistentPerPageAmsSearchCriteria();
        }

        /// <summary>
        /// Every global AMS criteria entry is pointed at the current GlobalSearchCriteria object,
        /// which deserialization may have just replaced.
        /// </summary>
        private void RestoreGlobalAmsPageCriteriaReferences()
        {
            foreach( AmsSearchCriteriaDescription description in _GlobalAmsSearchCriterias.Values )
            {
                description.PageCriteria = GlobalSearchCriteria;
            }
        }

        /// <summary>
        /// Links each per-page AMS criteria entry to its page's criteria object. Entries whose page
        /// has no criteria are only logged and keep their current PageCriteria.
        /// </summary>
        private void RestorePerPageAmsPageCriteriaReferences()
        {
            foreach( KeyValuePair<CompoundAmsID, AmsSearchCriteriaDescription> kvp in _PerPageAmsSearchCriterias )
            {
                PageID id = kvp.Key.PageID;
                AmsSearchCriteriaDescription amsCriteria = kvp.Value;
                if( _PerPageSearchCriterias.ContainsKey( id ) )
                {
                    amsCriteria.PageCriteria = _PerPageSearchCriterias[id];
                }
                else
                {
                    Log.Warn( "Could not restore ams search criteria. " + string.Format( "The page with id {0} doesn't exist. Omitting criteria.", id ) );
                }
            }
        }

        /// <summary>
        /// Removes per-page AMS criteria whose PageCriteria is still null after restoring. The keys
        /// are materialized before removal so the dictionary is not changed while it is being
        /// enumerated.
        /// </summary>
        private void CleanupInconsistentPerPageAmsSearchCriteria()
        {
            IEnumerable<CompoundAmsID> idsToRemove = _PerPageAmsSearchCriterias.Where( kvp => kvp.Value.PageCriteria == null )
                                                                               .Select( kvp => kvp.Key );
            RemovePerPageAmsSearchCriteria( idsToRemove.ToArray() );
        }

        #endregion
    }

    /// <summary>
    /// Describes a date range either as an interval type or as a count of days, hours or minutes.
    /// </summary>
    public class LastNDateInterval
    {
        #region Constructor

        public LastNDateInterval() {}

        #endregion

        #region Properties

        /// <summary>
        /// Setting a value in hours splits it into days, hours and minutes. Each later non-zero
        /// part overwrites the earlier one, so the smallest non-zero unit wins: 48 gives Days and
        /// 2, and 1.5 gives Minutes and 30. A null value, or one under a minute, leaves both
        /// properties unchanged.
        /// </summary>
        public double? Value
        {
            get
            {
                return default(double?);
            }
            set
            {
                if( value != null )
                {
                    TimeSpan t = TimeSpan.FromHours( value.Value );
                    if( t.Days > 0 )
                    {
                        LastNInterval = LastNDateIntervalType.Days;
                        LastN = t.Days;
                    }

                    if( t.Hours > 0 )
                    {
                        LastNInterval = LastNDateIntervalType.Hours;
                        LastN = t.Hours;
                    }

                    if( t.Minutes > 0 )
                    {
                        LastNInterval = LastNDateIntervalType.Minutes;
                        LastN = t.Minutes;
                    }
                }
            }
        }

        public DateIntervalType Interval
        {
            get; set;
        }

        public LastNDateIntervalType LastNInterval
        {
            get; set;
        }

        public int? LastN
        {
            get; set;
        }

        #endregion
    }

    /// <summary>
    /// Immutable pair of bounds; the constructor stores them as given, without checking their
    /// order.
    /// </summary>
    public class DateTimeInterval
    {
        #region Constructors

        public DateTimeInterval( DateTime from, DateTime to )
        {
            From = from;
            To = to;
        }

        #endregion

        #region Properties

        public DateTime From
        {
            get; private set;
        }

        public DateTime To
        {
            get; private set;
        }

        #endregion
    }

    /// <summary>
    /// Limits a search to the most recent measurements, written as a single Count integer element.
    /// </summary>
    public class LastNMeasurements : ISerializable
    {
        #region Constructors

        /// <summary>
        /// Reads the configured initial count each time an instance is created this way.
        /// </summary>
        public LastNMeasurements()
        {
            Count = QdbConfiguration.Configuration.InitialLastMeasurementSearchCriteria;
        }

        public LastNMeasurements( int count )
        {
            Count = count;
        }

        #endregion

        #region Properties

        public int Count
        {
            get; set;
        }

        #endregion

        #region Serialization

        #region ISerializable Members

        public void Serialize( IWritableNode node )
        {
            node.WriteIntegerElement( "Count", Count );
        }

        /// <summary>
        /// Accepts only a Count node and returns false for any other, leaving Count unchanged.
        /// </summary>
        public bool Deserialize( IReadableNode node )
        {
            if( node.Name == "Count" )
            {
                Count = node.ReadIntegerElement();
                return true;
            }

            return false;
        }

        #endregion

        #endregion
    }
}
