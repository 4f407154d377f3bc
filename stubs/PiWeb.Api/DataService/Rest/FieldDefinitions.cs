// Stand-in for the data-service client library: the fields (besides attributes) that search conditions can test, per
// entity. Measurements have the ones the stand-in's query answers: the creation and modification time and the uuids.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class FieldDefinitions
	{
		public static readonly FieldDefinition LastModified = new FieldDefinition( "LastModified", FieldType.Datetime );

		public static readonly FieldDefinition Created = new FieldDefinition( "Created", FieldType.Datetime );

		public static readonly FieldDefinition Uuid = new FieldDefinition( "Uuid", FieldType.Attribute );

		public static readonly FieldDefinition PartUuid = new FieldDefinition( "PartUuid", FieldType.Attribute );

		/// <summary>The fields of <paramref name="entity"/>, each with the entity it belongs to; none for other entities than measurements.</summary>
		public static IDictionary<FieldDefinition, Entity> GetAvailableDefinitions( Entity entity )
		{
			var result = new Dictionary<FieldDefinition, Entity>();
			if( entity == Entity.Measurement )
			{
				foreach( var field in new[] { LastModified, Created, Uuid, PartUuid } )
					result.Add( field, Entity.Measurement );
			}
			return result;
		}
	}
}
