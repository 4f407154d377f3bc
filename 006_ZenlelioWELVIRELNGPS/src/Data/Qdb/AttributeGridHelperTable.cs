/*
 * Keeps paired lookups from attribute key to grid DataColumn and to attribute definition, each
 * reachable by numeric key or by the key's decimal text.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
   using System.Collections.Generic;
   using System.Data;
   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

   public class AttributeGridHelperTable
   {
      /// <summary>
      /// The string-keyed maps mirror the ushort-keyed ones, so key 1001 is also stored as "1001";
      /// text such as "01001" finds nothing.
      /// </summary>
      private readonly Dictionary<ushort, DataColumn> _ColumnsByKey = new Dictionary<ushort, DataColumn>();
      private readonly Dictionary<string, DataColumn> _ColumnsByName = new Dictionary<string, DataColumn>();
      private readonly Dictionary<ushort, AbstractAttributeDefinition> _AttributesByKey = new Dictionary<ushort, AbstractAttributeDefinition>();
      private readonly Dictionary<string, AbstractAttributeDefinition> _AttributesByName = new Dictionary<string, AbstractAttributeDefinition>();

      /// <summary>
      /// Yields one column per distinct key, in dictionary order, which may differ from insertion
      /// order.
      /// </summary>
      public IEnumerable<DataColumn> Columns
      {
         get
         {
            return _ColumnsByKey.Values;
         }
      }

      /// <summary>
      /// Adding an existing key replaces its column and definition in all four maps rather than
      /// throwing.
      /// </summary>
      public void Add( DataColumn column, AbstractAttributeDefinition att )
      {
         _AttributesByKey[att.Key] = att;
         _AttributesByName[att.Key.ToString()] = att;
         _ColumnsByKey[att.Key] = column;
         _ColumnsByName[att.Key.ToString()] = column;
      }

      public void Clear()
      {
         _ColumnsByKey.Clear();
         _ColumnsByName.Clear();
         _AttributesByKey.Clear();
         _AttributesByName.Clear();
      }

      public bool Contains( ushort attributeKey )
      {
         return _ColumnsByKey.ContainsKey( attributeKey );
      }

      public bool Contains( string attributeKey )
      {
         return _ColumnsByName.ContainsKey( attributeKey );
      }

      /// <summary>
      /// Returns null when the key was never added.
      /// </summary>
      public DataColumn GetColumn( ushort key )
      {
         DataColumn column;
         _ColumnsByKey.TryGetValue( key, out column );
         return column;
      }

      public DataColumn GetColumn( string key )
      {
         DataColumn column;
         _ColumnsByName.TryGetValue( key, out column );
         return column;
      }

      public AbstractAttributeDefinition GetAttribute( ushort key )
      {
         AbstractAttributeDefinition attribute;
         _AttributesByKey.TryGetValue( key, out attribute );
         return attribute;
      }

      public AbstractAttributeDefinition GetAttribute( string key )
      {
         AbstractAttributeDefinition attribute;
         _AttributesByName.TryGetValue( key, out attribute );
         return attribute;
      }
   }
}
