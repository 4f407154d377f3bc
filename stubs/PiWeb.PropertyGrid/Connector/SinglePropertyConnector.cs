// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector.SinglePropertyConnector<TValue, TOwner>:
// connects to the named property of one object.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	public class SinglePropertyConnector<TValue, TOwner> : ReflectionPropertyConnector<TValue>
	{
		public SinglePropertyConnector(TOwner owner, string propertyName)
			: base(new ObjectWrapperPropertyConnector<TOwner>(owner), (owner?.GetType() ?? typeof(TOwner)).GetProperty(propertyName))
		{
		}
	}
}
