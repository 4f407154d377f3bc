// Stand-in for the outside inspection plan library: search conditions on a named field of one value kind (yes/no,
// date, number, state, text, any), which write themselves as an element named after their class
// (for the search criteria of the Qdb data provider).
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public abstract class FieldValueConditionDescription : ConditionDescription, ISerializable
	{
		/// <summary>The name of the field that the condition tests.</summary>
		public string Field { get; set; }

		public override string SearchKey => Field;

		public override bool HasDefinition() => !string.IsNullOrEmpty( Field );

		public void Serialize( IWritableNode node )
		{
			node.PushNode( GetType().Name );
			if( Field != null )
				node.WriteStringElement( nameof( Field ), Field );
			node.WriteEnumElement( nameof( Operation ), Operation );
			node.WriteEnumElement( nameof( SpecialOperation ), SpecialOperation );
			if( Value != null )
				node.WriteStringElement( nameof( Value ), Value );
			node.PopNode();
		}

		public bool Deserialize( IReadableNode node )
		{
			switch( node.Name )
			{
				case nameof( Field ):
					Field = node.ReadStringElement();
					return true;
				case nameof( Operation ):
					Operation = node.ReadEnumElement<Operation>();
					return true;
				case nameof( SpecialOperation ):
					SpecialOperation = node.ReadEnumElement<SpecialOperation>();
					return true;
				case nameof( Value ):
					Value = node.ReadStringElement();
					return true;
				default:
					return false;
			}
		}
	}

	public sealed class BoolConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.Int;
	}

	public sealed class DateConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.Datetime;
	}

	public sealed class NumberConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.Real;
	}

	public sealed class MultiStateConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.Int;
	}

	public sealed class StringConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.AlphaNumeric;
	}

	public sealed class GenericConditionDescription : FieldValueConditionDescription
	{
		public override FieldType FieldType => FieldType.AlphaNumeric;
	}

	public static class ConditionDescriptionSerialization
	{
		/// <summary>Writes a condition that can write itself (see <see cref="FieldValueConditionDescription"/>); other conditions are written by their owners.</summary>
		public static void Serialize( this ConditionDescription condition, IWritableNode node )
		{
			if( condition is not ISerializable serializable )
				throw new NotSupportedException( $"The condition '{condition?.GetType().Name}' cannot write itself." );
			serializable.Serialize( node );
		}
	}
}
