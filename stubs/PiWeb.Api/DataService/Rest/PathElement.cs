// Stand-in for the data-service client library: one element (part or characteristic name) of an inspection plan path.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class PathElement : IEquatable<PathElement>
	{
		public PathElement( InspectionPlanEntity type, string value )
		{
			Type = type;
			Value = value ?? string.Empty;
		}

		public InspectionPlanEntity Type { get; }

		public string Value { get; }

		public static PathElement Part( string value ) => new PathElement( InspectionPlanEntity.Part, value );

		public static PathElement Char( string value ) => new PathElement( InspectionPlanEntity.Characteristic, value );

		public bool Equals( PathElement other ) => other is not null && Type == other.Type && string.Equals( Value, other.Value, StringComparison.Ordinal );

		public override bool Equals( object obj ) => Equals( obj as PathElement );

		public override int GetHashCode() => ( Value.GetHashCode() * 397 ) ^ (int)Type;

		public static bool operator ==( PathElement a, PathElement b ) => a is null ? b is null : a.Equals( b );

		public static bool operator !=( PathElement a, PathElement b ) => !( a == b );

		public override string ToString() => Value;
	}
}
