// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ResourceSerializableAttribute: names how a
// resource type is written (IWritableNode.WriteResource) and read (IReadableNode.ReadResource).
using System;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public sealed class ResourceSerializableAttribute : Attribute
	{
		/// <summary>
		/// The resource is written by the instance method <paramref name="serializeMethod"/> (taking an IWritableNode) and
		/// read by the static method <paramref name="deserializeMethod"/> (taking an IReadableNode) of <paramref name="type"/>.
		/// </summary>
		public ResourceSerializableAttribute(Type type, string serializeMethod, string deserializeMethod, string resourceName = null)
		{
			Type = type;
			SerializeMethod = serializeMethod;
			DeserializeMethod = deserializeMethod;
			ResourceName = resourceName;
		}

		/// <summary>
		/// The resource is written and read by an <see cref="IResourceSerializer{T}"/> of type <paramref name="serializerType"/>.
		/// </summary>
		public ResourceSerializableAttribute(Type type, Type serializerType)
		{
			Type = type;
			SerializerType = serializerType;
		}

		public Type Type { get; }

		public string SerializeMethod { get; }

		public string DeserializeMethod { get; }

		public string ResourceName { get; }

		public Type SerializerType { get; }
	}
}
