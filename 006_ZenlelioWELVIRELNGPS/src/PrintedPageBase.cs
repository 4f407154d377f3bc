using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Base of the views that show a printed page. Views hand the moves and size changes that the
	/// user makes with the mouse to the elements' modification helpers as plain vectors in
	/// <see cref="ModificationUnit"/>.
	/// </summary>
	public abstract class PrintedPageBase
	{
		/// <summary>
		/// The unit of the deltas of modifications: millimetres, the unit in which elements keep
		/// their location and size.
		/// </summary>
		public const PageUnit ModificationUnit = PageUnit.Mm;
	}
}
