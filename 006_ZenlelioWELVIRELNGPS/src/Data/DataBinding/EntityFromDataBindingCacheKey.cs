/*
 * Builds a cache key for an entity resolved from a data binding source and its ambient binding
 * sources. At creation the key takes a snapshot of the source's page, data source, binding and
 * binding version. It holds the source itself only through a weak reference, so the key does not
 * keep the source alive. Equality and hashing work on the snapshot, and equality also compares the
 * live weak targets. CheckIsInvalid compares the snapshot with the source's current state and sets
 * a lasting invalid flag once the source is collected or any snapshotted value has changed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    public class EntityFromDataBindingCacheKey
    {
        #region Constructors

        private EntityFromDataBindingCacheKey( IDataBindingSource resultingDataBindingSource, IReadOnlyCollection<IDataBindingSource> ambientDataBindingSources )
        {
            if ( resultingDataBindingSource == null )
                throw new ArgumentNullException( nameof( resultingDataBindingSource ) );

            _WeakResultingDataBindingSource = new WeakReference<IDataBindingSource>( resultingDataBindingSource );
            // The hash is stored now because the target may be collected later; GetHashCode uses
            // this value, so the key's hash stays the same after the source is gone.
            _ResultingDataBindingSourceHash = resultingDataBindingSource.GetHashCode();
            _ResultingDataBindingSourcePageId = resultingDataBindingSource.PageID;
            _ResultingDataSource = resultingDataBindingSource.DataSource;
            _ResultingDataBinding = resultingDataBindingSource.DataBinding;
            _ResultingDataBindingVersion = _ResultingDataBinding.Version;
            // Each ambient source is reduced to its binding and that binding's version at this
            // moment, so a later version change gives an unequal key; a null collection becomes
            // the shared empty array.
            _AmbientDataBindings = ambientDataBindingSources?.Select( x => (x.DataBinding, x.DataBinding.Version) ).ToArray( ) ?? EmptyBindingSources;
        }

        #endregion

        #region Instance Methods

        private bool Equals( EntityFromDataBindingCacheKey other )
        {
            if ( !_ResultingDataBindingSourcePageId.Equals( other._ResultingDataBindingSourcePageId ) )
                return false;

            // Reading the weak targets here also marks either key invalid if its source was
            // collected; two keys whose sources are both collected both yield null, so this check
            // passes for them.
            if ( !Equals( GetResultingDataBindingSource( this ), GetResultingDataBindingSource( other ) ) )
                return false;

            if ( !_ResultingDataSource.Equals( other._ResultingDataSource ) )
                return false;

            if ( !Equals( _ResultingDataBinding, other._ResultingDataBinding ) )
                return false;

            if ( _ResultingDataBindingVersion != other._ResultingDataBindingVersion )
                return false;

            // The count check turns away lists of different length before the element-by-element
            // comparison below.
            if ( _AmbientDataBindings.Count != other._AmbientDataBindings.Count )
                return false;

            // Tuples are compared in order, so the same bindings in a different order make the
            // keys unequal.
            if ( !_AmbientDataBindings.SequenceEqual( other._AmbientDataBindings, EqualityComparer<(DataBinding, int)>.Default ) )
                return false;

            return true;
        }

        [ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
        private static IDataBindingSource GetResultingDataBindingSource( EntityFromDataBindingCacheKey key )
        {
            // A failed lookup marks the key invalid as a side effect, even when the call comes
            // from Equals.
            if ( !key._WeakResultingDataBindingSource.TryGetTarget( out var result ) )
                key._IsInvalid = true;

            return result;
        }

        #endregion

        #region Overrides

        public override bool Equals( object obj )
        {
            if ( ReferenceEquals( null, obj ) )
                return false;

            if ( ReferenceEquals( this, obj ) )
                return true;

            if ( obj.GetType( ) != GetType( ) )
                return false;

            return Equals( ( EntityFromDataBindingCacheKey ) obj );
        }

        public override int GetHashCode( )
        {
            var hashCode = _ResultingDataBindingSourcePageId.GetHashCode( );
            // Fields are folded by multiplying by 397 and XOR-ing; for example, a page hash of 1
            // and a source hash of 2 give (1 * 397) ^ 2 = 399.
            hashCode = ( hashCode * 397 ) ^ _ResultingDataBindingSourceHash;
            hashCode = ( hashCode * 397 ) ^ _ResultingDataBinding.GetHashCode( );
            hashCode = ( hashCode * 397 ) ^ _ResultingDataBindingVersion.GetHashCode( );
            hashCode = ( hashCode * 397 ) ^ _ResultingDataSource.GetHashCode( );

            // Ambient tuples are folded in list order, which matches the order-sensitive sequence
            // comparison in Equals.
            foreach ( var bindingSource in _AmbientDataBindings )
                hashCode = ( hashCode * 397 ) ^ bindingSource.GetHashCode();

            return hashCode;
        }

        #endregion

        #region Methods

        public static EntityFromDataBindingCacheKey Create( IDataBindingSource resultingDataBindingSource, IReadOnlyCollection<IDataBindingSource> ambientDataBindingSources ) =>
            new EntityFromDataBindingCacheKey( resultingDataBindingSource, ambientDataBindingSources );

        /// <summary>
        ///     Checks whether the cache key is valid.
        /// </summary>
        /// <remarks>
        /// This method needs to modify data, even if it may be called concurrently.
        /// </remarks>
        /// <returns>Whether the key is outdated.</returns>
        public bool CheckIsInvalid( )
        {
            // The flag is never reset, so once a key is invalid it stays invalid.
            if ( _IsInvalid )
                return true;

            if ( !_WeakResultingDataBindingSource.TryGetTarget( out var dataBindingSource ) )
            {
                _IsInvalid = true;
                return true;
            }

            // Assigns and returns in one step: a mismatch in data source, page, binding or binding
            // version against the live source marks the key invalid. Ambient bindings are not
            // checked here.
            return _IsInvalid =
                _ResultingDataSource != dataBindingSource.DataSource ||
                _ResultingDataBindingSourcePageId != dataBindingSource.PageID ||
                !Equals( _ResultingDataBinding, dataBindingSource.DataBinding ) ||
                _ResultingDataBindingVersion != dataBindingSource.DataBinding.Version;
        }

        #endregion

        #region Fields

        /// <summary>
        /// A single zero-length array shared by every key created without ambient sources.
        /// </summary>
        private static readonly (DataBinding dataBinding, int version)[] EmptyBindingSources = new(DataBinding, int)[ 0 ];
        
        private readonly WeakReference<IDataBindingSource> _WeakResultingDataBindingSource;
        private readonly DataSourceType _ResultingDataSource;
        private readonly DataBinding _ResultingDataBinding;
        private readonly int _ResultingDataBindingVersion;
        private readonly IReadOnlyCollection<(DataBinding dataBinding, int version)> _AmbientDataBindings;
        private readonly PageID? _ResultingDataBindingSourcePageId;
        private readonly int _ResultingDataBindingSourceHash;
        /// <summary>
        /// Not readonly, because Equals, GetResultingDataBindingSource and CheckIsInvalid all set
        /// it.
        /// </summary>
        private bool _IsInvalid;

        #endregion
    }
}
