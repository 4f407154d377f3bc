/*
 * Builds a one-line readable text for an attribute condition: the attribute's configured name (or
 * a K-prefixed key), the localized operation text and, when catalogs are supplied and yield text,
 * the condition value.
 */
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System;
using System.Text;
using Operation = Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Operation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
   public static class AttributeConditionDescriptionExtensions
   {
      public static string ConvertToString( this AttributeConditionDescription conditionDescription, Configuration configuration, CatalogCollection catalogs )
      {
         if( conditionDescription == null )
         {
            throw new ArgumentNullException( "conditionDescription" );
         }
         if( configuration == null )
         {
            throw new ArgumentNullException( "configuration" );
         }
         var builder = new StringBuilder();
         // Nothing checks Definition for null, so a condition without a definition throws here,
         // not with an argument exception.
         builder.Append( GetAttributeDescription( configuration, conditionDescription.Definition.Key ) ).Append( " " );
         var operation = OperationExtensions.ConvertToOperation( conditionDescription.Operation, conditionDescription.SpecialOperation );
         builder.Append( new LocalizableEnumConverter( typeof( Operation ) ).ConvertToString( operation ) );
         // Without catalogs the value part is left out and the text ends after the operation.
         if( catalogs == null )
         {
            return builder.ToString();
         }
         var valueString = conditionDescription.ValueToString( catalogs, configuration.CatalogAttributes );
         // An empty value string adds nothing, so the text never ends with a space.
         if( string.IsNullOrEmpty( valueString ) )
         {
            return builder.ToString();
         }
         builder.Append( " " ).Append( valueString );
         return builder.ToString();
      }

      /// <summary>
      /// Falls back to the raw key when the configuration has no name for it, so key 17 with no
      /// name gives "K17".
      /// </summary>
      private static string GetAttributeDescription( Configuration configuration, ushort key )
      {
         var attributeName = configuration.GetName( key );
         if( !string.IsNullOrEmpty( attributeName ) )
         {
            return attributeName;
         }
         return string.Format( "K{0}", key );
      }
   }
}
