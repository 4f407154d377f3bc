// Stand-in for the data-service client library: comparison operators of search conditions.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum Operation
	{
		Equal,
		NotEqual,
		GreaterThan,
		LessThan,
		GreaterThanOrEqual,
		LessThanOrEqual,
		In,
		NotIn,
		Like,
		/// <summary>No operator chosen yet (an empty condition row).</summary>
		None,

		// Other names of the same operators, as older callers use them.
		Unequal = NotEqual,
		Greater = GreaterThan,
		GreaterOrEqual = GreaterThanOrEqual,
		Less = LessThan,
		LessOrEqual = LessThanOrEqual,
		Contains = In,
		NotContains = NotIn,
		SmallerValue = LessThan,
		GreaterValue = GreaterThanOrEqual,
		sme = LessThan,
		lme = GreaterThanOrEqual,
		eq = Equal
	}

	/// <summary>Operators that take no operand.</summary>
	public enum SpecialOperation
	{
		None,
		IsEmpty,
		IsNotEmpty,
		EmptyOrNull = IsEmpty,
		NotEmptyOrNotNull = IsNotEmpty
	}
}
