// Stand-in for the outside inspection plan library: one attribute of an entity or a measurement, a key and its value.
using System;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public struct AttributeValue : IEquatable<AttributeValue>
	{
		public AttributeValue( ushort key, object value )
		{
			Key = key;
			Value = value;
		}

		public ushort Key { get; }

		public object Value { get; }

		public bool Equals( AttributeValue other ) => Key == other.Key && Equals( Value, other.Value );

		public override bool Equals( object obj ) => obj is AttributeValue other && Equals( other );

		public override int GetHashCode() => ( Key * 397 ) ^ ( Value?.GetHashCode() ?? 0 );

		public override string ToString() => Convert.ToString( Value );
	}
}
