namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes an object connected to a system variable.
	/// </summary>
	public interface ISystemVarConnectedElement
	{
		/// <summary>
		/// Gets the names of variables as they appear in expression. Usually it is a single name, and in this case, use
		/// it whenever you need this variable's name. In rare cases, an element might depend upon additional variables and
		/// make
		/// them "visible" during evaluation (eg. underlyning measurement variables for SpcChart dependent variable).
		/// </summary>
		string[] DependentVariables { get; }
	}
}
