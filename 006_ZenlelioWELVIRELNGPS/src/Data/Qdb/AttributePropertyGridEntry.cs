/*
 * Serves as the base type for property grid entries.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
   using Newtonsoft.Json;

   [JsonConverter( typeof( AttributePropertyGridEntryConverter ) )]
   public abstract class AttributePropertyGridEntry
   {
   }
}
