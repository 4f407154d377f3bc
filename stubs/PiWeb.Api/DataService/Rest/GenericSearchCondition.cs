// Stand-in for the data-service client library: search condition trees for measurement queries.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public abstract class GenericSearchCondition
	{ }

	public sealed class GenericSearchAnd : GenericSearchCondition
	{
		public GenericSearchAnd()
		{ }

		public GenericSearchAnd( IEnumerable<GenericSearchCondition> conditions )
		{
			Conditions = conditions == null ? new GenericSearchCondition[ 0 ] : new List<GenericSearchCondition>( conditions ).ToArray();
		}

		public GenericSearchCondition[] Conditions { get; set; }
	}

	public sealed class GenericSearchNot : GenericSearchCondition
	{
		public GenericSearchNot()
		{ }

		public GenericSearchNot( GenericSearchCondition condition )
		{
			Condition = condition;
		}

		public GenericSearchCondition Condition { get; set; }
	}

	public abstract class GenericSearchValueCondition : GenericSearchCondition
	{
		public Operation Operation { get; set; }

		/// <summary>The operand in the service's invariant text form; several values of In/NotIn are separated by commas.</summary>
		public string Value { get; set; }
	}

	public sealed class GenericSearchAttributeCondition : GenericSearchValueCondition
	{
		public ushort Attribute { get; set; }
	}

	public sealed class GenericSearchFieldCondition : GenericSearchValueCondition
	{
		public string FieldName { get; set; }
	}
}
