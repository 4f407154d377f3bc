// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Serializer: an IWritableNode that builds an XML
// document and writes it to a stream when it is disposed. Nodes become elements; values become element text or attributes,
// formatted culture independent (XmlConvert).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public class Serializer : IWritableNode, IDisposable
	{
		#region members

		internal const string TypeAttribute = "Type";
		internal const string RawDataNode = "RawData";

		private readonly Stream _Stream;
		private readonly Encoding _Encoding;
		private readonly bool _CloseStream;
		private readonly XDocument _Document = new XDocument();
		private readonly Stack<XElement> _Nodes = new Stack<XElement>();
		private bool _Disposed;

		#endregion

		#region constructors

		protected Serializer(Stream stream, Encoding encoding, ResourceHandling resourceHandling, bool closeStream)
		{
			_Stream = stream ?? throw new ArgumentNullException(nameof(stream));
			_Encoding = encoding ?? new UTF8Encoding(false);
			ResourceHandling = resourceHandling;
			_CloseStream = closeStream;
		}

		#endregion

		#region properties

		public ResourceHandling ResourceHandling { get; }

		private XElement Current
		{
			get
			{
				if (_Nodes.Count == 0)
					throw new InvalidOperationException("No node is open; call PushNode first.");

				return _Nodes.Peek();
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Creates a serializer that writes the document to <paramref name="stream"/> when it is disposed. The stream stays
		/// open unless <paramref name="closeStream"/> is set.
		/// </summary>
		public static Serializer CreateXmlStreamSerializer(Stream stream, Encoding encoding = null, ResourceHandling resourceHandling = ResourceHandling.Default, bool closeStream = false)
		{
			return new Serializer(stream, encoding, resourceHandling, closeStream);
		}

		public void PushNode(string name)
		{
			var element = new XElement(XmlConvert.EncodeLocalName(name));
			if (_Nodes.Count == 0)
			{
				if (_Document.Root != null)
					throw new InvalidOperationException("The document already has a root node.");

				_Document.Add(element);
			}
			else
			{
				_Nodes.Peek().Add(element);
			}

			_Nodes.Push(element);
		}

		public void PopNode()
		{
			if (_Nodes.Count == 0)
				throw new InvalidOperationException("There is no open node to close.");

			_Nodes.Pop();
		}

		public void WriteStartElementWithVersion(string name, Version version)
		{
			PushNode(name);
			WriteStringAttribute("Version", version?.ToString());
		}

		public void WriteString(string value)
		{
			Current.Add(new XText(value ?? string.Empty));
		}

		public void WriteStringElement(string name, string value)
		{
			WriteValueElement(name, value);
		}

		public void WriteBooleanElement(string name, bool value)
		{
			WriteValueElement(name, XmlConvert.ToString(value));
		}

		public void WriteIntegerElement(string name, long value)
		{
			WriteValueElement(name, XmlConvert.ToString(value));
		}

		public void WriteDoubleElement(string name, double value)
		{
			WriteValueElement(name, XmlConvert.ToString(value));
		}

		public void WriteDecimalElement(string name, decimal value)
		{
			WriteValueElement(name, XmlConvert.ToString(value));
		}

		public void WriteDateTimeElement(string name, DateTime value)
		{
			WriteValueElement(name, XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
		}

		public void WriteGuidElement(string name, Guid value)
		{
			WriteValueElement(name, XmlConvert.ToString(value));
		}

		public void WriteEnumElement<T>(string name, T value) where T : struct
		{
			WriteValueElement(name, value.ToString());
		}

		public void WriteEnumerationElement<T>(string name, T value)
		{
			WriteValueElement(name, ValueText.Format(value));
		}

		public void WriteSerializableElement<T>(string name, T value) where T : ISerializableValue
		{
			WriteValueElement(name, value?.ToInvariantString());
		}

		public void WriteValueElement(string name, string value)
		{
			Current.Add(new XElement(XmlConvert.EncodeLocalName(name), value ?? string.Empty));
		}

		public void WriteStringAttribute(string name, string value)
		{
			// A null value writes no attribute, so reading it back gives null again.
			Current.SetAttributeValue(XmlConvert.EncodeLocalName(name), value);
		}

		public void WriteBooleanAttribute(string name, bool value)
		{
			WriteStringAttribute(name, XmlConvert.ToString(value));
		}

		public void WriteIntegerAttribute(string name, long value)
		{
			WriteStringAttribute(name, XmlConvert.ToString(value));
		}

		public void WriteDoubleAttribute(string name, double value)
		{
			WriteStringAttribute(name, XmlConvert.ToString(value));
		}

		public void WriteGuidAttribute(string name, Guid value)
		{
			WriteStringAttribute(name, XmlConvert.ToString(value));
		}

		public void WriteEnumAttribute<T>(string name, T value) where T : struct
		{
			WriteStringAttribute(name, value.ToString());
		}

		public void WriteTypeInfo(object value)
		{
			if (value != null)
				WriteTypeInfo(value.GetType());
		}

		public void WriteTypeInfo(Type type)
		{
			if (type != null)
				WriteStringAttribute(TypeAttribute, String2Type.TypeToString(type));
		}

		public void WriteResource<T>(T resource)
		{
			ResourceSerialization.Write(this, resource, typeof(T));
		}

		public void WriteRawData(string name, byte[] data)
		{
			WriteRawData(data, name, false, (stream, bytes) => stream.Write(bytes, 0, bytes.Length), false);
		}

		public void WriteRawData<T>(T value, string name, bool shared, Action<Stream, T> writeData, bool compress, Guid? md5 = null, bool md5IsValid = false, int length = -1)
		{
			if (writeData == null)
				throw new ArgumentNullException(nameof(writeData));

			byte[] data;
			using (var stream = new MemoryStream())
			{
				if (value != null)
					writeData(stream, value);
				data = stream.ToArray();
			}

			var element = new XElement(RawDataNode, Convert.ToBase64String(data));
			element.SetAttributeValue("Name", name);
			if (md5.HasValue && md5IsValid)
				element.SetAttributeValue("MD5", XmlConvert.ToString(md5.Value));
			Current.Add(element);
		}

		public void Dispose()
		{
			if (_Disposed)
				return;

			_Disposed = true;
			_Nodes.Clear();

			// No indentation and entitized line breaks, so that every text reads back exactly as it was written.
			var settings = new XmlWriterSettings { Encoding = _Encoding, CloseOutput = _CloseStream, NewLineHandling = NewLineHandling.Entitize, CheckCharacters = false };
			using (var writer = XmlWriter.Create(_Stream, settings))
				_Document.Save(writer);

			if (!_CloseStream)
				_Stream.Flush();
		}

		#endregion
	}
}
