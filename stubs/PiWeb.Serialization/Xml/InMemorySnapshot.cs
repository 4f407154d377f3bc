// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.InMemorySnapshot: copies ISerializable objects
// by writing them to an XML tree in memory and reading that back.
using System;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class InMemorySnapshot
	{
		/// <summary>
		/// Returns a new object of the runtime type of <paramref name="source"/> holding its serialized state. The copy and
		/// the objects inside it are created through <paramref name="instanceResolver"/>, where given.
		/// </summary>
		public static T Clone<T>(this T source, IInstanceResolver instanceResolver = null) where T : ISerializable
		{
			if (source == null)
				return default(T);

			var type = source.GetType();
			var target = instanceResolver != null ? (T)instanceResolver.Resolve(type) : (T)Activator.CreateInstance(type, true);
			AssignValues(source, target, instanceResolver);
			return target;
		}

		/// <summary>
		/// Reads the serialized state of <paramref name="source"/> into <paramref name="target"/>.
		/// </summary>
		public static void AssignValues(this ISerializable source, ISerializable target, IInstanceResolver instanceResolver = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (target == null)
				throw new ArgumentNullException(nameof(target));

			using (var stream = new MemoryStream())
			{
				using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
				{
					serializer.PushNode("Snapshot");
					source.Serialize(serializer);
					serializer.PopNode();
				}

				stream.Position = 0;
				var node = Deserializer.CreateXmlStreamDeserializer(stream);
				node.Context.InstanceResolver = instanceResolver;
				node.Deserialize(target);
			}
		}
	}
}
