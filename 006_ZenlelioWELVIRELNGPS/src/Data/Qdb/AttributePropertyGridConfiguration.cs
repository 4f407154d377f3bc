/*
 * Holds a JSON-serialized layout of categories and entries for an attribute property grid, and
 * reconciles it with the attributes the configuration defines for an entity.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
   using Newtonsoft.Json;
   using System.Collections.Generic;
   using System.Linq;
   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
   using Zenlelio.WELVIREL.PiWeb.Common.Collections;

   public class AttributePropertyGridConfiguration
   {
      /// <summary>
      /// The new layout has one item per definition and no categories.
      /// </summary>
      public static AttributePropertyGridConfiguration FromConfiguration( Configuration configuration, Entity entity )
      {
         var definitions = configuration.GetDefinitions( entity );
         var table = new AttributePropertyGridConfiguration();
         table.Entries.AddRange( definitions.Select( d => new AttributePropertyGridItem( d.Key ) ) );
         return table;
      }

      public static string GetDefaultFilename( Entity entity )
      {
         // The name is the entity's ToString text followed by PropertyGridConfiguration.json.
         return string.Format( "{0}PropertyGridConfiguration.json", entity );
      }

      [JsonProperty( "categories" )]
      public List<AttributePropertyGridCategory> Categories { get; set; } = new List<AttributePropertyGridCategory>();

      [JsonProperty( "entries" )]
      public List<AttributePropertyGridEntry> Entries { get; set; } = new List<AttributePropertyGridEntry>();

      public void Check( Configuration configuration, Entity entity )
      {
         // ToDictionary throws if the configuration returns two definitions with the same key.
         var availableAttributes = configuration.GetDefinitions( entity ).ToDictionary( a => a.Key, a => a );
         Categories.ForEach( g => g.Check( availableAttributes ) );

         this.Entries.OfType<AttributePropertyGridGroup>().ForEach( g => g.Check( availableAttributes ) );

         // The ToList copy is needed because removing from Entries while enumerating it would
         // throw.
         this.Entries.OfType<AttributePropertyGridItem>().Where( item => !availableAttributes.ContainsKey( item.Key ) ).ToList().ForEach( r => this.Entries.Remove( r ) );
         // Keys left in availableAttributes after this step have no top-level item, and the next
         // line appends one for each.
         this.Entries.OfType<AttributePropertyGridItem>().ForEach( i => availableAttributes.Remove( i.Key ) );
         this.Entries.AddRange( availableAttributes.Keys.Select( k => new AttributePropertyGridItem( k ) ) );
      }
   }
}
