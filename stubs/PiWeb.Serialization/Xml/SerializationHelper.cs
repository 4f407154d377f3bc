// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.SerializationHelper: objects to and from XML
// through System.Xml.Serialization.
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class SerializationHelper
	{
		public static T GetObject<T>(this Stream stream, Type[] extraTypes = null)
		{
			return (T)CreateSerializer(typeof(T), extraTypes).Deserialize(stream);
		}

		public static T GetObject<T>(this string xml)
		{
			using (var reader = new StringReader(xml))
				return (T)XmlSerializerRepository.GetXmlSerializer(typeof(T)).Deserialize(reader);
		}

		public static string GetXML(this object value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			using (var writer = new StringWriter())
			{
				XmlSerializerRepository.GetXmlSerializer(value.GetType()).Serialize(writer, value);
				return writer.ToString();
			}
		}

		public static void WriteXML(Stream stream, object value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
				XmlSerializerRepository.GetXmlSerializer(value.GetType()).Serialize(writer, value);
		}

		/// <summary>
		/// Returns a deep copy of <paramref name="value"/>, made by writing it to XML and reading that back.
		/// </summary>
		public static T XmlClone<T>(this T value)
		{
			if (value == null)
				return default(T);

			var serializer = XmlSerializerRepository.GetXmlSerializer(value.GetType());
			using (var stream = new MemoryStream())
			{
				serializer.Serialize(stream, value);
				stream.Position = 0;
				return (T)serializer.Deserialize(stream);
			}
		}

		private static XmlSerializer CreateSerializer(Type type, Type[] extraTypes)
		{
			return extraTypes == null || extraTypes.Length == 0 ? XmlSerializerRepository.GetXmlSerializer(type) : new XmlSerializer(type, extraTypes);
		}
	}
}
