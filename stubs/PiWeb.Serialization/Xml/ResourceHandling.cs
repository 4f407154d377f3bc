// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ResourceHandling: how a serializer stores
// resources. This stand-in always writes them into the node itself.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public enum ResourceHandling
	{
		Default
	}
}
