/*
 * Keeps user bookmarks on inspection plan entries and persists the list as JSON in the user
 * settings directory. InspectionPlanBookmark also writes and reads itself through the node
 * serializer as a Bookmark element, while InspectionPlanBookmarkConfiguration loads the bookmark
 * list on first access, keeps that one instance for the process, and rewrites or removes the file
 * on Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class InspectionPlanBookmark : ISerializable
	{
		public string Title { get; set; }

		public PathInformation Path { get; set; }

		public string Uri { get; set; }

		public bool FetchCharacteristics { get; set; }

		public void Serialize( IWritableNode node )
		{
			// Each PushNode is matched by a PopNode, leaving the writer at its starting level:
			// Bookmark holds Title, Uri, FetchCharacteristics and a Path with one node per
			// element, carrying the entity type as an attribute and the value as text.
			node.PushNode( "Bookmark" );
			node.WriteStringElement( "Title", Title );
			node.WriteStringElement( "Uri", Uri );
			node.WriteBooleanElement( "FetchCharacteristics", FetchCharacteristics );
			node.PushNode( "Path" );
			foreach (var pathElement in Path)
			{
				node.PushNode( "node" );
				node.WriteEnumAttribute( "type", pathElement.Type );
				node.WriteString( pathElement.Value );
				node.PopNode();
			}

			node.PopNode();
			node.PopNode();
		}

		public bool Deserialize( IReadableNode node )
		{
			// Any other element name returns false and leaves the bookmark untouched; unknown
			// child elements are ignored, and missing ones keep their current values.
			if (node.Name != "Bookmark") return false;

			foreach (var child in node.ReadNodes())
			{
				switch (child.Name)
				{
					case "Title":
						Title = child.ReadStringElement();
						break;
					case "Uri":
						Uri = child.ReadStringElement();
						break;
					case "FetchCharacteristics":
						FetchCharacteristics = child.ReadBooleanElement();
						break;
					case "Path":
						var pathElements = child.ReadNodes().Select( pathNode => new PathElement( pathNode.ReadEnumAttribute<InspectionPlanEntity>( "type" ), pathNode.ReadStringElement() ) );
						Path = new PathInformation( pathElements );
						break;
				}
			}

			return true;
		}
	}


	public class InspectionPlanBookmarkConfiguration
	{
		public static readonly string Path = Directories.PiWebUserSettingsDir + "InspectionPlanBookmarks.json";

		private static InspectionPlanBookmarkConfiguration _Configuration;

		/// <summary>
		/// Loaded on first access and cached, so later changes to the file are not read again.
		/// </summary>
		public static InspectionPlanBookmarkConfiguration Configuration => _Configuration ??= Load();

		private static InspectionPlanBookmarkConfiguration Load()
		{
			// A missing file, or JSON that deserializes to null, gives an empty configuration.
			if (!File.Exists( Path )) return new InspectionPlanBookmarkConfiguration();

			var data = File.ReadAllBytes( Path );

			var json = Encoding.UTF8.GetString( data );
			return JsonConvert.DeserializeObject<InspectionPlanBookmarkConfiguration>( json ) ?? new InspectionPlanBookmarkConfiguration();
		}

		public void Save()
		{
			// With bookmarks the whole list is written as UTF-8 JSON; with none the file is
			// deleted, so the next load starts empty.
			if (InspectionPlanBookmarks.Any())
			{
				var json = JsonConvert.SerializeObject( this );
				var data = Encoding.UTF8.GetBytes( json );
				File.WriteAllBytes( Path, data );
			}
			else
			{
				if (File.Exists( Path )) File.Delete( Path );
			}
		}

		public List<InspectionPlanBookmark> InspectionPlanBookmarks { get; set; } = new List<InspectionPlanBookmark>();
	}
}
