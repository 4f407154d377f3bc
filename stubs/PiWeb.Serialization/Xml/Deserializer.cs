// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.Deserializer: reads XML written by Serializer
// and hands out its root element as an IReadableNode.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class Deserializer
	{
		/// <summary>
		/// Reads the XML document in <paramref name="stream"/> (from its current position) and returns its root node. The
		/// version of the data is the root's "Version" attribute where it has one.
		/// </summary>
		public static IReadableNode CreateXmlStreamDeserializer(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			using (var reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false, IgnoreComments = true, IgnoreProcessingInstructions = true, CheckCharacters = false }))
				return CreateRootNode(XDocument.Load(reader, LoadOptions.PreserveWhitespace));
		}

		/// <summary>
		/// Reads the XML document given as text and returns its root node.
		/// </summary>
		public static IReadableNode CreateXmlStreamDeserializer(string xml)
		{
			if (xml == null)
				throw new ArgumentNullException(nameof(xml));

			return CreateRootNode(XDocument.Parse(xml, LoadOptions.PreserveWhitespace));
		}

		/// <summary>
		/// Returns <paramref name="element"/> as a node, read with <paramref name="context"/>.
		/// </summary>
		internal static IReadableNode CreateNode(XElement element, DeserializationContext context)
		{
			return new XmlReadableNode(element, context);
		}

		private static IReadableNode CreateRootNode(XDocument document)
		{
			var root = document.Root ?? throw new XmlException("The document has no root element.");
			var context = new DeserializationContext();
			var versionText = (string)root.Attribute("Version");
			if (!string.IsNullOrEmpty(versionText) && Version.TryParse(versionText.Contains(".") ? versionText : versionText + ".0", out var version))
				context.SetVersion(version);

			return new XmlReadableNode(root, context);
		}
	}
}
