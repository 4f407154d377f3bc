namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Defines how an element is connected to the source element.
	/// </summary>
	public enum ConnectionType
	{
		/// <summary>
		/// Connection is established using a unique id of the source element.
		/// </summary>
		ByID,

		/// <summary>
		/// Connection is established using the element name.
		/// </summary>
		/// <remarks>
		/// When using connections by name, it needs to be assured that an element name is indeed unique.
		/// </remarks>
		ByName
	}
}
