// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IResourceSerializer: writes and reads a
// resource object (see ResourceSerializableAttribute).
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface IResourceSerializer<T>
	{
		void Serialize(IWritableNode node, T value);

		T Deserialize(IReadableNode node);
	}
}
