namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Describes an element calculates its value based on a system variable and the variable has changed for sure, e.g.
	/// new measurements arrived, variable set or unset.
	/// </summary>
	public interface IConnectableLabelElement : ILabelElement
	{
		/// <summary>
		/// Resets the calculated value of element to force calculation of value.
		/// </summary>
		void ResetCalculatedValue();

		/// <summary>
		/// Gets the value indicating whether the element contains a circular reference between variables.
		/// </summary>
		bool HasCircularReference { get; }
	}
}
