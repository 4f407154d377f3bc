// Part of the stand-in for the outside property grid library: a connector that knows the connector of the objects
// holding its property, so changes made in place can be passed up.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector
{
	internal interface IChainedConnector
	{
		IPropertyConnector Parent { get; }

		/// <summary>Called when a connector below this one changed its values in place.</summary>
		void OnChildChanged();
	}
}
