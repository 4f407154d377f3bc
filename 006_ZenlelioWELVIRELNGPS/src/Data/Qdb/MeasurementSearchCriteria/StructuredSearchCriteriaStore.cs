using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    /// <summary>
    /// Stores the global search criterion and the search criteria of the single pages.
    /// </summary>
    /// <seealso cref="SearchCriterion" />
    /// <seealso cref="IExtendedSerializable" />
    internal sealed class StructuredSearchCriteriaStore : ISearchCriteriaStore, IExtendedSerializable
    {
        #region Fields

        /// <summary>
        /// Decides which page IDs are master pages and which are valid; every per-page read and
        /// write goes through it.
        /// </summary>
        private readonly ISearchCriteriaValidator _SearchCriteriaValidator;
        /// <summary>
        /// Holds only the pages that got their own criterion; pages without an entry fall back to a
        /// clone of the global criterion on first access.
        /// </summary>
        private readonly IDictionary<PageID, SearchCriterion> _PerPageSearchCriteria = new Dictionary<PageID, SearchCriterion>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredSearchCriteriaStore" /> class.
        /// </summary>
        public StructuredSearchCriteriaStore( SearchCriterion globalCriterion, ISearchCriteriaValidator searchCriteriaValidator, IDictionary<PageID, SearchCriterion> perPageSearchCriteria = null )
        {
            _SearchCriteriaValidator = searchCriteriaValidator ?? throw new ArgumentNullException( "searchCriteriaValidator" );

            GlobalSearchCriterion = globalCriterion ?? throw new ArgumentNullException( "globalCriterion" );
            if( perPageSearchCriteria is not null )
            {
                // The caller's dictionary is copied, so later changes to it do not reach this
                // store.
                _PerPageSearchCriteria = new Dictionary<PageID, SearchCriterion>( perPageSearchCriteria );
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredSearchCriteriaStore" /> class.
        /// </summary>
        private StructuredSearchCriteriaStore( ISearchCriteriaValidator searchCriteriaValidator )
            : this( new SearchCriterion( new SearchCriteriaDescription(), null ), searchCriteriaValidator )
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the global criterion.
        /// </summary>
        public SearchCriterion GlobalSearchCriterion { get; set; }

        /// <summary>
        /// Gets the per page criteria search.
        /// </summary>
        public IReadOnlyDictionary<PageID, SearchCriterion> PerPageSearchCriteria
        {
            get
            {
                // A new read-only wrapper is made on each call; it still reflects the live
                // dictionary, so later per-page changes show through an earlier returned instance.
                return new ReadOnlyDictionary<PageID, SearchCriterion>( _PerPageSearchCriteria );
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the search criterion for a specific page.
        /// </summary>
        public SearchCriterion GetOrCreateSearchCriterion( PageID pageID )
        {
            // A master page never gets a stored criterion; each call returns a fresh empty one, so
            // changes made to it are lost.
            if( _SearchCriteriaValidator.IsMasterPageID( pageID ) )
            {
                return new SearchCriterion( new SearchCriteriaDescription(), null );
            }

            // Validation comes after the master-page check, so master page IDs never reach the
            // validator.
            _SearchCriteriaValidator.ValidatePageID( pageID );

            if( !_PerPageSearchCriteria.ContainsKey( pageID ) )
            {
                // The first access for a page clones the current global criterion; later changes
                // to the global criterion do not reach pages that already have an entry.
                _PerPageSearchCriteria[pageID] = GlobalSearchCriterion.Clone();
            }

            return _PerPageSearchCriteria[pageID];
        }

        /// <summary>
        /// Sets the search criterion for a specific page.
        /// </summary>
        public void SetSearchCriterion( PageID pageID, SearchCriterion searchCriterion )
        {
            // Master-page criteria are ignored without error, matching GetOrCreateSearchCriterion,
            // which never stores them.
            if( _SearchCriteriaValidator.IsMasterPageID( pageID ) )
            {
                return;
            }

            _SearchCriteriaValidator.ValidatePageID( pageID );
            _PerPageSearchCriteria[pageID] = searchCriterion ?? throw new ArgumentNullException( "searchCriterion" );
        }

        public void ClearPerPageSearchCriteria()
        {
            _PerPageSearchCriteria.Clear();
        }


        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public StructuredSearchCriteriaStore Clone()
        {
            // The private constructor starts from an empty global criterion, which AssignValues
            // then overwrites with this instance's values.
            var clone = new StructuredSearchCriteriaStore( _SearchCriteriaValidator );

            this.AssignValues( clone );

            return clone;
        }

        ISearchCriteriaStore ISearchCriteriaStore.Clone()
        {
            return Clone();
        }
        #endregion

        #region ISerializable

        /// <summary>
        /// Serializes the data so that it can be loaded at a later time.
        /// </summary>
        /// <param name="node" />
        public void Serialize( IWritableNode node )
        {
            node.PushNode( "GlobalSearchCriterion" );
            GlobalSearchCriterion.Serialize( node );
            node.PopNode();

            node.PushNode( "PageSearchCriteria" );
            foreach( var pair in _PerPageSearchCriteria )
            {
                var pageID = pair.Key;
                var searchCriterion = pair.Value;

                // Entries whose page ID is no longer valid are dropped on save instead of being
                // written.
                if( !_SearchCriteriaValidator.IsValidPageID( pageID ) )
                {
                    continue;
                }

                node.PushNode( "Criterion" );
                node.WriteStringAttribute( "PageId", pageID.ToInvariantString() );
                searchCriterion.Serialize( node );
                node.PopNode();
            }
            node.PopNode();
        }

        /// <summary>
        /// Call this when deserialization of the object begins.
        /// </summary>
        public void BeginDeserialization( Version version )
        {
            // Per-page entries are cleared first so loading replaces the stored pages rather than
            // merging with them.
            _PerPageSearchCriteria.Clear();
        }

        public void EndDeserialization( Version version )
        {

        }

        /// <summary>
        /// De-serializes the structure.
        /// </summary>
        /// <param name="node">The current element.</param>
        /// <returns><c>True</c> if this element was identified.</returns>
        public bool Deserialize( IReadableNode node )
        {
            switch( node.Name )
            {
                case "GlobalSearchCriterion":
                    var globalCriterion = new SearchCriterion( new SearchCriteriaDescription(), null );
                    node.Deserialize( globalCriterion );
                    GlobalSearchCriterion = globalCriterion;
                    break;

                case "PageSearchCriteria":
                    foreach( var pageCriterionNode in node.ReadNodes( "Criterion" ) )
                    {
                        var pageID = PageID.Parse( pageCriterionNode.ReadStringAttribute( "PageId" ) );
                        var searchCriterion = new SearchCriterion( new SearchCriteriaDescription(), null );
                        pageCriterionNode.Deserialize( searchCriterion );
                        // Goes through SetSearchCriterion, so master page IDs in the file are
                        // skipped and invalid IDs are handled by the validator.
                        SetSearchCriterion( pageID, searchCriterion );
                    }
                    break;

                default:
                    // Unlike the other Deserialize methods here, an unknown element throws instead
                    // of returning false.
                    throw new InvalidOperationException( $"Unknown xml item: {node.Name}" );
            }

            return true;
        }

        #endregion ISerializable
    }
}
