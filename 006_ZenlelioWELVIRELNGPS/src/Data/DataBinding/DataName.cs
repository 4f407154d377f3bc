using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
	/// <summary>
	/// Value type whose default has a null Entity, so it is empty, equal to Empty and hashes to 0.
	/// Equality and hashing look only at Path; IsConvertedTo52 is ignored, so a name read from
	/// either stored format compares equal to one built in memory from the same path.
	/// </summary>
	public struct DataName
	{
        /// <summary>
        /// Full qualified name for null.
        /// </summary>
        public static readonly DataName Empty;

	    public DataName( PathInformation path )
        {
            // The entity type comes from the path's own type.
            Entity = new SimpleInspectionPlanEntity( path, path.Type );
            IsConvertedTo52 = false;
        }

        public DataName( IInspectionPlanEntity entity )
        {
            Entity = new SimpleInspectionPlanEntity( entity );
            IsConvertedTo52 = false;
        }

        private DataName( IInspectionPlanEntity entity, bool isConvertedTo52 )
        {
            Entity = new SimpleInspectionPlanEntity( entity );
            IsConvertedTo52 = isConvertedTo52;
        }


        public PathInformation Path => Entity?.Path;

	    public SimpleInspectionPlanEntity Entity { get; }

	    /// <summary>
	    /// An empty name has an empty parent rather than an exception.
	    /// </summary>
	    public DataName ParentDataName => Path != null ? new DataName( Path.ParentPath ) : default( DataName );

        public bool IsConvertedTo52 { get; }


        public bool IsEmpty => Entity == null;


	    /// <summary>
	    ///     Converts the value of this instance to its equivalent string representation.
	    /// </summary>
	    /// <returns>The string representation of the current value.</returns>
	    public override string ToString( ) => Path?.ToString( ) ?? "";

	    /// <summary>
	    ///     Returns the hash code for this instance.
	    /// </summary>
	    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
	    public override int GetHashCode( ) => Path?.GetHashCode( ) ?? 0;


	    /// <summary>
	    ///     Returns a value indicating whether this instance is equal to a specified <see cref="object" />.
	    /// </summary>
	    /// <param name="obj">An object to compare to this instance.</param>
	    /// <returns>
	    ///     <c>true</c> if this instance is equal to the value of the parameter; otherwise, <c>false</c> if the value of
	    ///     the parameter is null <see cref="string.Empty" /> or not an instance of <see cref="DataName" />
	    /// </returns>
	    public override bool Equals( object obj )
	    {
            /* Official test and cast that belong together. No guarding required. */
            if ( obj is DataName name )
                return Equals( name );

	        return false;
	    }

        /// <summary>
        ///     Indicates whether the current DataName object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///     <c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals( DataName other ) => Path == other.Path;


	    public static bool operator ==( DataName dataName1, DataName dataName2 ) =>
            dataName1.Equals( dataName2 );


	    public static bool operator !=( DataName dataName1, DataName dataName2 ) =>
            !dataName1.Equals( dataName2 );


	    /// <summary>
	    /// An empty name writes nothing. Deserialize then finds no known child node and returns
	    /// Empty, so the round trip still gives an empty name.
	    /// </summary>
	    public void Serialize( IWritableNode node )
	    {
	        if ( Entity == null )
	            return;

            node.PushNode( "Entity" );
            Entity.Serialize( node );
            node.PopNode( );
	    }

	    public static DataName Deserialize( IReadableNode rootNode )
	    {
	        // The first recognised child decides the result, and unknown children are skipped.
	        foreach ( var node in rootNode.ReadNodes( ) )
	        {
	            switch ( node.Name )
	            {
	                // Older format: each child node is one path element. A "T" attribute of "P"
	                // makes it a part, and any other value makes it a characteristic.
	                // IsConvertedTo52 stays false here.
	                case "Nodes": /* Legacy */
	                    var path = new PathInformation( node.ReadNodes( )
	                                                        .Select( pathNode => new PathElement( pathNode.ReadStringAttribute( "T" ) == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic,
	                                                                                              pathNode.ReadStringElement( ) ) ) );
	                    return new DataName( new SimpleInspectionPlanEntity( path, path.Type ) );

	                case "Entity":
	                    // Names read from the "Entity" format are flagged IsConvertedTo52.
	                    return new DataName( SimpleInspectionPlanEntity.Deserialize( node ), true );
	            }
	        }

	        return Empty;
	    }
	}
}
