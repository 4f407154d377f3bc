// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.DeserializerExtensions: reads ISerializable
// objects from the child nodes of a node.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class DeserializerExtensions
	{
		/// <summary>
		/// Hands every child node of <paramref name="node"/> to <paramref name="obj"/>; an <see cref="IExtendedSerializable"/>
		/// is told before and after, with the version of the data.
		/// </summary>
		public static void Deserialize(this IReadableNode node, ISerializable obj)
		{
			if (node == null)
				throw new ArgumentNullException(nameof(node));
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));

			var extended = obj as IExtendedSerializable;
			extended?.BeginDeserialization(node.Version);

			foreach (var child in node.ReadNodes())
				obj.Deserialize(child);

			extended?.EndDeserialization(node.Version);
		}

		/// <summary>
		/// Creates a <typeparamref name="T"/> (through the instance resolver of the read, where set) and reads it from the
		/// child nodes of <paramref name="node"/>.
		/// </summary>
		public static T Deserialize<T>(this IReadableNode node) where T : ISerializable
		{
			var resolver = node.Context.InstanceResolver;
			var obj = resolver != null ? (T)resolver.Resolve(typeof(T)) : (T)Activator.CreateInstance(typeof(T), true);
			node.Deserialize(obj);
			return obj;
		}
	}
}
