// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable: an object that writes itself
// to a node and reads itself back one child node at a time.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface ISerializable
	{
		/// <summary>
		/// Writes the state of the object into <paramref name="node"/>.
		/// </summary>
		void Serialize(IWritableNode node);

		/// <summary>
		/// Reads one child node; returns <see langword="false"/> when the node is unknown to the object.
		/// </summary>
		bool Deserialize(IReadableNode node);
	}
}
