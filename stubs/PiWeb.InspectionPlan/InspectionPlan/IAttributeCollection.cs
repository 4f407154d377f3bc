// Stand-in for the outside inspection plan library: read access to the attributes of an entity or a measurement.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public interface IAttributeCollection
	{
		IEnumerable<AttributeValue> Attributes { get; }

		object GetValue( ushort key );

		AttributeValue? GetAttribute( ushort key );

		int? GetInteger( ushort key );

		double? GetDouble( ushort key );

		string GetString( ushort key );

		DateTime? GetDate( ushort key );
	}
}
