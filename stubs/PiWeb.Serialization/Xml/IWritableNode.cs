// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IWritableNode: writes a tree of named
// nodes with attributes and values (see Serializer).
using System;
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface IWritableNode
	{
		/// <summary>
		/// Opens a child node; the following writes go into it until <see cref="PopNode"/>.
		/// </summary>
		void PushNode(string name);

		/// <summary>
		/// Closes the node opened last.
		/// </summary>
		void PopNode();

		/// <summary>
		/// Opens a child node that carries <paramref name="version"/> as its "Version" attribute.
		/// </summary>
		void WriteStartElementWithVersion(string name, Version version);

		/// <summary>
		/// Writes <paramref name="value"/> as the text of the current node.
		/// </summary>
		void WriteString(string value);

		void WriteStringElement(string name, string value);

		void WriteBooleanElement(string name, bool value);

		void WriteIntegerElement(string name, long value);

		void WriteDoubleElement(string name, double value);

		void WriteDecimalElement(string name, decimal value);

		void WriteDateTimeElement(string name, DateTime value);

		void WriteGuidElement(string name, Guid value);

		void WriteEnumElement<T>(string name, T value) where T : struct;

		void WriteEnumerationElement<T>(string name, T value);

		void WriteSerializableElement<T>(string name, T value) where T : ISerializableValue;

		/// <summary>
		/// Writes a child node whose text is <paramref name="value"/>, already formatted by the caller.
		/// </summary>
		void WriteValueElement(string name, string value);

		void WriteStringAttribute(string name, string value);

		void WriteBooleanAttribute(string name, bool value);

		void WriteIntegerAttribute(string name, long value);

		void WriteDoubleAttribute(string name, double value);

		void WriteGuidAttribute(string name, Guid value);

		void WriteEnumAttribute<T>(string name, T value) where T : struct;

		/// <summary>
		/// Records the runtime type of <paramref name="value"/> in the "Type" attribute of the current node.
		/// </summary>
		void WriteTypeInfo(object value);

		/// <summary>
		/// Records <paramref name="type"/> in the "Type" attribute of the current node.
		/// </summary>
		void WriteTypeInfo(Type type);

		/// <summary>
		/// Writes <paramref name="resource"/> into the current node as its type's <see cref="ResourceSerializableAttribute"/> says.
		/// </summary>
		void WriteResource<T>(T resource);

		/// <summary>
		/// Stores <paramref name="data"/> as raw data called <paramref name="name"/> in the current node.
		/// </summary>
		void WriteRawData(string name, byte[] data);

		/// <summary>
		/// Stores the bytes that <paramref name="writeData"/> writes for <paramref name="value"/> as raw data called
		/// <paramref name="name"/> in the current node, with its MD5 hash and length where the caller knows them.
		/// </summary>
		void WriteRawData<T>(T value, string name, bool shared, Action<Stream, T> writeData, bool compress, Guid? md5 = null, bool md5IsValid = false, int length = -1);
	}
}
