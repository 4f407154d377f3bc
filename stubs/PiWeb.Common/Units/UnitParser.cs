// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Units.UnitParser: reads units by their identifiers in a
// unit repository.
namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public class UnitParser : IUnitParser
	{
		private readonly UnitRepository _Repository;

		public UnitParser(UnitRepository repository)
		{
			_Repository = repository ?? UnitRepository.Default;
		}

		public bool TryParseUnit(string text, out IUnit unit)
		{
			return _Repository.TryGetUnit(text, out unit);
		}
	}
}
