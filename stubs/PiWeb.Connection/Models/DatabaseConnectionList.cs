// Stand-in for the connection library: an observable list of database connections, read from a connection list file.
// File format: <Connections><Connection name="..." url="..." authentication="None" /></Connections>
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public class DatabaseConnectionList : ObservableCollection<DatabaseConnection>
	{
		public DatabaseConnectionList()
		{ }

		public DatabaseConnectionList( IEnumerable<DatabaseConnection> connections )
			: base( connections ?? Enumerable.Empty<DatabaseConnection>() )
		{ }

		/// <summary>Replaces <paramref name="oldConnection"/> by <paramref name="newConnection"/> at its place; adds it if the old one is not in the list.</summary>
		public void Replace( DatabaseConnection oldConnection, DatabaseConnection newConnection )
		{
			var index = IndexOf( oldConnection );
			if( index < 0 )
				Add( newConnection );
			else
				this[ index ] = newConnection;
		}

		/// <summary>Moves the connection at <paramref name="oldIndex"/> to <paramref name="newIndex"/>.</summary>
		public void Replace( int oldIndex, int newIndex ) => Move( oldIndex, newIndex );

		public static DatabaseConnectionList Load( string file )
		{
			var root = XDocument.Load( file ).Root;
			return new DatabaseConnectionList( root?.Elements( "Connection" ).Select( e => new DatabaseConnection
			{
				Name = (string)e.Attribute( "name" ),
				DatabaseUrl = (string)e.Attribute( "url" ),
				ClientAuthenticationMode = e.Attribute( "authentication" ) == null ? ClientAuthenticationMode.None : (ClientAuthenticationMode)Enum.Parse( typeof( ClientAuthenticationMode ), (string)e.Attribute( "authentication" ), true )
			} ) );
		}

		/// <summary>Writes the list to <paramref name="file"/> in the format that <see cref="Load"/> reads.</summary>
		public void Save( string file )
		{
			new XDocument( new XElement( "Connections", this.Select( c => new XElement( "Connection",
				new XAttribute( "name", c.Name ?? string.Empty ),
				new XAttribute( "url", c.DatabaseUrl ?? string.Empty ),
				new XAttribute( "authentication", c.ClientAuthenticationMode ) ) ) ) ).Save( file );
		}
	}
}
