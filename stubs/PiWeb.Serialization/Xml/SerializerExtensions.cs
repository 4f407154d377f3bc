// Part of the serialization stand-in: writes an ISerializable into the current node.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class SerializerExtensions
	{
		public static void Serialize(this IWritableNode node, ISerializable obj)
		{
			obj?.Serialize(node);
		}
	}
}
