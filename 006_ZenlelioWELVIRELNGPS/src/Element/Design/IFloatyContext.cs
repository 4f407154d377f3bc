using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
	/// <summary>
	/// Describes a context holding the elements of a floating operation.
	/// </summary>
	public interface IFloatyContext
	{
		/// <summary>
		/// Invoked after performing an undoable action.
		/// </summary>
		event PostActionEventHandler PostAction;

		/// <summary>
		/// Invoked before performing an undoable action.
		/// </summary>
		event PreActionEventHandler PreAction;

		/// <summary>
		/// Gets or sets the elements of the context.
		/// </summary>
		Element[] Elements { get; set; }
	}
}
