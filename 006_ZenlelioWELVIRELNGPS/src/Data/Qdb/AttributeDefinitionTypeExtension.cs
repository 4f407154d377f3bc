/*
 * Maps an attribute definition to AttributeDefinitionType: catalog definitions become Catalog,
 * plain definitions follow their AttributeType, and any other definition class or type throws
 * ArgumentException.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
   public static class AttributeDefinitionTypeExtension
   {
      public static AttributeDefinitionType GetDefinitionType( this AbstractAttributeDefinition attributeDefinition )
      {
         // Catalog definitions are tested first, so their result never depends on an
         // AttributeType.
         if( attributeDefinition is CatalogAttributeDefinition )
         {
            return AttributeDefinitionType.Catalog;
         }
         var definition = attributeDefinition as AttributeDefinition;
         if( definition == null )
         {
            // A null definition is not handled here, so GetType throws NullReferenceException.
            throw new ArgumentException( "Unsupported attribute definition type: " + attributeDefinition.GetType() );
         }
         switch( definition.Type )
         {
            case AttributeType.AlphaNumeric:
               return AttributeDefinitionType.AlphaNumeric;
            case AttributeType.Integer:
               return AttributeDefinitionType.Integer;
            case AttributeType.Float:
               return AttributeDefinitionType.Float;
            case AttributeType.Date:
               return AttributeDefinitionType.Date;
            default:
               throw new ArgumentException( "Unsupported attribute definition type: " + definition.Type );
         }
      }
   }
}
