using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes an object with pointing to writable system variable.
	/// </summary>
	public interface IWritableSystemVarConnectedElement : ISystemVarConnectedElement
	{
		/// <summary>
		/// Gets the name of <see cref="IWritableSystemVar" /> as it appears in expression. Usually it is a single name,
		/// and in these cases, use it whenever you need this variable's name. In rare cases, an element might depend
		/// upon additional variables and make
		/// them <see cref="ISystemVarConnectedElement.DependentVariables" /> available for evaluation (eg. underlying
		/// measurement variables for SpcChart dependent variable).
		/// </summary>
		string PrimaryVariable { get; set; }
	}
}
