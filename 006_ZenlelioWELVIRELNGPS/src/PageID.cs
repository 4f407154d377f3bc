/*
 * Wraps a LinkID as a page identifier and hands creation, parsing, equality, hashing and XML
 * serialization to it, so two PageIDs are equal exactly when their LinkIDs are.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
	public struct PageID
	{
		public static PageID Empty = new PageID( LinkID.Empty );

		readonly LinkID _ID;

		PageID( LinkID id )
		{
			this._ID = id;
		}

		public static PageID Create()
		{
			return new PageID( LinkID.Create() );
		}

		public static PageID Parse( string id )
		{
			return new PageID( LinkID.Parse( id ) );
		}

		public string ToInvariantString()
		{
			return this._ID.ToString();
		}

		public override bool Equals( object obj )
		{
			if ( obj is PageID )
			{
				var sID = (PageID)obj;
				return sID._ID.Equals( this._ID );
			}

			return false;
		}

		/// <summary>
		/// This typed overload avoids the boxing of the object overload and gives the same result
		/// for a PageID argument.
		/// </summary>
		public bool Equals( PageID obj )
		{
			return obj._ID.Equals( this._ID );
		}

		public override int GetHashCode()
		{
			return this._ID.GetHashCode();
		}

		/// <summary>
		/// Adds a "[Page] #" prefix for display, while ToInvariantString returns only the LinkID
		/// text.
		/// </summary>
		public override string ToString()
		{
			return "[Page] #" + this._ID.ToString();
		}

		public static bool operator ==( PageID id1, PageID id2 )
		{
			return id1._ID == id2._ID;
		}

		public static bool operator !=( PageID id1, PageID id2 )
		{
			return id1._ID != id2._ID;
		}

		public void Serialize( IWritableNode node, string name )
		{
			this._ID.Serialize( node, name );
		}

		public static PageID Deserialize( IReadableNode node )
		{
			return new PageID( LinkID.Deserialize( node ) );
		}
	}
}
