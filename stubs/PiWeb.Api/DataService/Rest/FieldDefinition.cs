// Stand-in for the data-service client library: the fields (besides attributes) that search conditions can test.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum FieldType
	{
		Attribute,
		Int,
		Real,
		Datetime,

		/// <summary>Other names the callers use: an attribute field holds text.</summary>
		AlphaNumeric = Attribute,
		DateTime = Datetime,
		String = Attribute,
		Integer = Int,
		Double = Real
	}

	public sealed class FieldDefinition : IEquatable<FieldDefinition>
	{
		public FieldDefinition( string fieldName, FieldType fieldType )
		{
			FieldName = fieldName;
			FieldType = fieldType;
		}

		public string FieldName { get; }

		public FieldType FieldType { get; }

		public bool Equals( FieldDefinition other ) => other is not null && FieldName == other.FieldName && FieldType == other.FieldType;

		public override bool Equals( object obj ) => Equals( obj as FieldDefinition );

		public override int GetHashCode() => ( FieldName?.GetHashCode() ?? 0 ) ^ (int)FieldType;

		public override string ToString() => FieldName;
	}
}
