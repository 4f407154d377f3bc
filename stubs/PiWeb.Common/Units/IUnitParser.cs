// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Units.IUnitParser: reads units from texts.
namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public interface IUnitParser
	{
		bool TryParseUnit(string text, out IUnit unit);
	}
}
