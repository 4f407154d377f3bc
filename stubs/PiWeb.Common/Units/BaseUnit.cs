// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Units.BaseUnit: a unit known by its identifier, which is
// also its abbreviation.
namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public class BaseUnit : IUnit
	{
		public BaseUnit(string identifier, string abbreviation = null)
		{
			Identifier = identifier;
			Abbreviation = abbreviation ?? identifier;
		}

		public string Identifier { get; }

		public string Abbreviation { get; }

		public override string ToString()
		{
			return Abbreviation;
		}
	}
}
