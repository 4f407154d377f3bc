// Stand-in for the connection library: writes and reads a database connection as a "DatabaseConnection" node.
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public static class DatabaseConnectionSerializer
	{
		public static void Serialize( IWritableNode node, DatabaseConnection connection )
		{
			if( connection == null )
				return;
			node.PushNode( "DatabaseConnection" );
			node.WriteStringElement( "Name", connection.Name ?? string.Empty );
			node.WriteStringElement( "DatabaseUrl", connection.DatabaseUrl ?? string.Empty );
			node.WriteEnumElement( "ClientAuthenticationMode", connection.ClientAuthenticationMode );
			if( connection.RootPart != null )
				node.WriteStringElement( "RootPart", PathHelper.PathInformation2RoundtripString( connection.RootPart ) );
			node.PopNode();
		}

		/// <summary>The connection of a "DatabaseConnection" node; null for no node.</summary>
		public static DatabaseConnection Deserialize( IReadableNode node )
		{
			if( node == null )
				return null;
			var connection = new DatabaseConnection();
			foreach( var child in node.ReadNodes() )
			{
				switch( child.Name )
				{
					case "Name":
						connection.Name = child.ReadStringElement();
						break;
					case "DatabaseUrl":
						connection.DatabaseUrl = child.ReadStringElement();
						break;
					case "ClientAuthenticationMode":
						connection.ClientAuthenticationMode = child.ReadEnumElement<ClientAuthenticationMode>();
						break;
					case "RootPart":
						connection.RootPart = PathHelper.RoundtripString2PathInformation( child.ReadStringElement() );
						break;
				}
			}
			return connection;
		}
	}
}
