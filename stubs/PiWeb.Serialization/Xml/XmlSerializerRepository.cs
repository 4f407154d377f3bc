// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.XmlSerializerRepository: one
// System.Xml.Serialization.XmlSerializer per type, created once.
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class XmlSerializerRepository
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

		public static XmlSerializer GetXmlSerializer(Type type)
		{
			return Serializers.GetOrAdd(type, t => new XmlSerializer(t));
		}
	}
}
