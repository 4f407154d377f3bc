// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Units.IUnit: a unit of measure.
namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public interface IUnit
	{
		/// <summary>
		/// The name under which the unit is known to a unit repository.
		/// </summary>
		string Identifier { get; }

		/// <summary>
		/// The short text shown after values.
		/// </summary>
		string Abbreviation { get; }
	}
}
