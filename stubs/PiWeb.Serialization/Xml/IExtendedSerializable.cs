// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Serialization.Xml.IExtendedSerializable: an ISerializable that
// is told before and after its child nodes are read.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public interface IExtendedSerializable : ISerializable
	{
		void BeginDeserialization(Version version);

		void EndDeserialization(Version version);
	}
}
