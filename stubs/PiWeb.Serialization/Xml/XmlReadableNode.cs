// Part of the serialization stand-in: the IReadableNode over one element of an XML document (see Deserializer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	internal sealed class XmlReadableNode : IReadableNode
	{
		#region members

		private readonly XElement _Element;

		#endregion

		#region constructors

		public XmlReadableNode(XElement element, DeserializationContext context)
		{
			_Element = element ?? throw new ArgumentNullException(nameof(element));
			Context = context ?? new DeserializationContext();
		}

		#endregion

		#region properties

		public string Name => XmlConvert.DecodeName(_Element.Name.LocalName);

		public Version Version => Context.Version;

		public DeserializationContext Context { get; }

		public bool IsEmpty => !_Element.HasElements && Text.Length == 0;

		/// <summary>
		/// The text directly inside the element, without the text of child elements; layout white space between child
		/// elements does not count.
		/// </summary>
		private string Text
		{
			get
			{
				var text = string.Concat(_Element.Nodes().OfType<XText>().Select(t => t.Value));
				return _Element.HasElements && string.IsNullOrWhiteSpace(text) ? string.Empty : text;
			}
		}

		#endregion

		#region methods

		public IEnumerable<IReadableNode> ReadNodes()
		{
			return _Element.Elements().Select(e => (IReadableNode)new XmlReadableNode(e, Context));
		}

		public IEnumerable<IReadableNode> ReadNodes(string name)
		{
			return _Element.Elements(XmlConvert.EncodeLocalName(name)).Select(e => (IReadableNode)new XmlReadableNode(e, Context));
		}

		public bool HasAttribute(string name)
		{
			return _Element.Attribute(XmlConvert.EncodeLocalName(name)) != null;
		}

		public string ReadStringAttribute(string name)
		{
			return (string)_Element.Attribute(XmlConvert.EncodeLocalName(name));
		}

		public bool ReadBooleanAttribute(string name)
		{
			var text = ReadStringAttribute(name);
			return text != null && XmlConvert.ToBoolean(text.Trim());
		}

		public int ReadIntegerAttribute(string name)
		{
			var text = ReadStringAttribute(name);
			return text != null ? XmlConvert.ToInt32(text.Trim()) : 0;
		}

		public double ReadDoubleAttribute(string name)
		{
			var text = ReadStringAttribute(name);
			return text != null ? XmlConvert.ToDouble(text.Trim()) : 0.0;
		}

		public Guid ReadGuidAttribute(string name)
		{
			var text = ReadStringAttribute(name);
			return text != null ? XmlConvert.ToGuid(text.Trim()) : Guid.Empty;
		}

		public T ReadEnumAttribute<T>(string name) where T : struct
		{
			var text = ReadStringAttribute(name);
			return text != null ? (T)Enum.Parse(typeof(T), text.Trim(), true) : default(T);
		}

		public string ReadStringElement()
		{
			return Text;
		}

		public string ReadValueElement()
		{
			return Text;
		}

		public bool ReadBooleanElement()
		{
			return XmlConvert.ToBoolean(Text.Trim());
		}

		public int ReadIntegerElement()
		{
			return XmlConvert.ToInt32(Text.Trim());
		}

		public double ReadDoubleElement()
		{
			return XmlConvert.ToDouble(Text.Trim());
		}

		public decimal ReadDecimalElement()
		{
			return XmlConvert.ToDecimal(Text.Trim());
		}

		public DateTime ReadDateTimeElement()
		{
			return XmlConvert.ToDateTime(Text.Trim(), XmlDateTimeSerializationMode.RoundtripKind);
		}

		public Guid ReadGuidElement()
		{
			return XmlConvert.ToGuid(Text.Trim());
		}

		public T ReadEnumElement<T>() where T : struct
		{
			return (T)Enum.Parse(typeof(T), Text.Trim(), true);
		}

		public T ReadEnumerationElement<T>()
		{
			return (T)ValueText.Parse(typeof(T), Text);
		}

		public T ReadSerializableElement<T>() where T : ISerializableValue, new()
		{
			var value = new T();
			value.ParseInvariantString(Text);
			return value;
		}

		public string[] ReadStringElementList()
		{
			return ReadNodes().Select(n => n.ReadStringElement()).ToArray();
		}

		public int[] ReadIntegerElementList()
		{
			return ReadNodes().Select(n => n.ReadIntegerElement()).ToArray();
		}

		public Guid[] ReadGuidElementList()
		{
			return ReadNodes().Select(n => n.ReadGuidElement()).ToArray();
		}

		public string ReadTypeString(string name)
		{
			return ReadStringAttribute(name);
		}

		public Type ReadTypeInfo(string name)
		{
			return String2Type.StringToType(ReadTypeString(name));
		}

		public object CreateObjectFromTypeInfo()
		{
			var type = ReadTypeInfo(Serializer.TypeAttribute);
			if (type == null)
				return null;

			try
			{
				return Context.InstanceResolver != null ? Context.InstanceResolver.Resolve(type) : Activator.CreateInstance(type, true);
			}
			catch (Exception)
			{
				// A type that cannot be created is reported as missing; the caller skips it.
				return null;
			}
		}

		public T ReadResource<T>()
		{
			return (T)ResourceSerialization.Read(this, typeof(T));
		}

		public void Deserialize(ISerializable obj)
		{
			DeserializerExtensions.Deserialize(this, obj);
		}

		public RawDataEntry ReadRawData()
		{
			var element = _Element.Element(Serializer.RawDataNode);
			if (element == null)
				return null;

			var md5Text = (string)element.Attribute("MD5");
			return new RawDataEntry(
				(string)element.Attribute("Name"),
				new ChunkedMemoryBuffer(Convert.FromBase64String(element.Value)),
				md5Text != null ? XmlConvert.ToGuid(md5Text) : (Guid?)null);
		}

		public T ReadRawData<T>(Func<RawDataEntry, T> factory)
		{
			var entry = ReadRawData();
			return entry != null ? factory(entry) : default(T);
		}

		public override string ToString()
		{
			return _Element.ToString(SaveOptions.DisableFormatting);
		}

		#endregion
	}
}
