namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Supports initialization of custom elements.
	/// </summary>
	public interface IConnectedElementsProvider
	{
		/// <summary>
		/// Collects element connections.
		/// </summary>
		/// <returns>An array containing all element references for connections.</returns>
		ElementConnection[] GetElementConnections();
	}
}
