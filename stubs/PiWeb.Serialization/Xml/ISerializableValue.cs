// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializableValue: a value that is stored
// as one culture independent string.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface ISerializableValue
	{
		string ToInvariantString();

		void ParseInvariantString(string value);
	}
}
