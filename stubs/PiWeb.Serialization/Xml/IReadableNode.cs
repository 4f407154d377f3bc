// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IReadableNode: one node of a tree read back
// (see Deserializer). Element reads return the text of this node, attribute reads the named attribute of it.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface IReadableNode
	{
		string Name { get; }

		/// <summary>
		/// The version of the data being read, shared by all nodes of the tree.
		/// </summary>
		Version Version { get; }

		DeserializationContext Context { get; }

		/// <summary>
		/// <see langword="true"/> when the node has neither text nor child nodes.
		/// </summary>
		bool IsEmpty { get; }

		IEnumerable<IReadableNode> ReadNodes();

		IEnumerable<IReadableNode> ReadNodes(string name);

		bool HasAttribute(string name);

		string ReadStringAttribute(string name);

		bool ReadBooleanAttribute(string name);

		int ReadIntegerAttribute(string name);

		double ReadDoubleAttribute(string name);

		Guid ReadGuidAttribute(string name);

		T ReadEnumAttribute<T>(string name) where T : struct;

		string ReadStringElement();

		/// <summary>
		/// Reads the text of the node as written by <see cref="IWritableNode.WriteValueElement"/>.
		/// </summary>
		string ReadValueElement();

		bool ReadBooleanElement();

		int ReadIntegerElement();

		double ReadDoubleElement();

		decimal ReadDecimalElement();

		DateTime ReadDateTimeElement();

		Guid ReadGuidElement();

		T ReadEnumElement<T>() where T : struct;

		T ReadEnumerationElement<T>();

		T ReadSerializableElement<T>() where T : ISerializableValue, new();

		/// <summary>
		/// Reads the texts of all child nodes.
		/// </summary>
		string[] ReadStringElementList();

		int[] ReadIntegerElementList();

		Guid[] ReadGuidElementList();

		/// <summary>
		/// Returns the type name stored in attribute <paramref name="name"/>, or <see langword="null"/>.
		/// </summary>
		string ReadTypeString(string name);

		/// <summary>
		/// Returns the type stored in attribute <paramref name="name"/>, or <see langword="null"/> when there is none or it is unknown.
		/// </summary>
		Type ReadTypeInfo(string name);

		/// <summary>
		/// Creates an object of the type written by <see cref="IWritableNode.WriteTypeInfo(object)"/>; <see langword="null"/>
		/// when the type is missing or cannot be created.
		/// </summary>
		object CreateObjectFromTypeInfo();

		T ReadResource<T>();

		/// <summary>
		/// Hands every child node to <paramref name="obj"/> (see <see cref="DeserializerExtensions.Deserialize(IReadableNode, ISerializable)"/>).
		/// </summary>
		void Deserialize(ISerializable obj);

		RawDataEntry ReadRawData();

		T ReadRawData<T>(Func<RawDataEntry, T> factory);
	}
}
