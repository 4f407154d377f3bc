using System;

using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Value wrapper around a LinkID that identifies an element. Equality, hashing and
	/// serialization all delegate to that id.
	/// </summary>
	public struct ElementID
	{
		/// <summary>
		/// Static field, not readonly, like PageID.Empty.
		/// </summary>
		public static ElementID Empty = new ElementID( LinkID.Empty );

		readonly LinkID _ID;

		ElementID( LinkID id )
		{
			this._ID = id;
		}

		public static ElementID Create()
		{
			return new ElementID( LinkID.Create() );
		}

		public override bool Equals( object obj )
		{
			if ( obj is ElementID )
			{
				var id = (ElementID)obj;
				return id._ID.Equals( this._ID );
			}

			return false;
		}

		public bool Equals( ElementID obj )
		{
			return obj._ID.Equals( this._ID );
		}

		public override int GetHashCode()
		{
			return this._ID.GetHashCode();
		}

		/// <summary>
		/// Debug form with a prefix.
		/// </summary>
		public override string ToString()
		{
			return "[Element] #" + this._ID.ToString();
		}

		public static bool operator ==( ElementID id1, ElementID id2 )
		{
			return id1._ID == id2._ID;
		}

		public static bool operator !=( ElementID id1, ElementID id2 )
		{
			return id1._ID != id2._ID;
		}

		public void Serialize( IWritableNode node, string name )
		{
			this._ID.Serialize( node, name );
		}

		public static ElementID Deserialize( IReadableNode node )
		{
			return new ElementID( LinkID.Deserialize( node ) );
		}
	}
}
