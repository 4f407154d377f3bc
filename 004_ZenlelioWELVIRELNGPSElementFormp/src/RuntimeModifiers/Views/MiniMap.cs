using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Views
{
	/// <summary>
	/// The overview map of the detail view, which the view moves by dragging. Its layout and its
	/// selection rectangle are not part of the project, so the control is left plain and its
	/// rectangle is never dragged.
	/// </summary>
	public class MiniMap : UserControl
	{
		/// <summary>
		/// True while the selection rectangle inside the map is dragged; then the map itself stays put.
		/// </summary>
		public bool IsSelectionRectDragging { get; protected set; }
	}
}
