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
		Like
	}

	/// <summary>Operators that take no operand.</summary>
	public enum SpecialOperation
	{
		None,
		IsEmpty,
		IsNotEmpty
	}
}
