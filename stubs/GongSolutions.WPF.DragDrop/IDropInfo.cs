// Stand-in for the outside interface GongSolutions.Wpf.DragDrop.IDropInfo: where a drag is about to drop, and what
// the drop target answers.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
	public interface IDropInfo
	{
		/// <summary>The dragged data.</summary>
		object Data { get; }

		/// <summary>The drag, or null when the data comes from outside the program.</summary>
		IDragInfo DragInfo { get; }

		/// <summary>The item under the mouse, or null.</summary>
		object TargetItem { get; }

		/// <summary>The container of the item under the mouse.</summary>
		UIElement VisualTargetItem { get; }

		/// <summary>The collection that the data would be dropped into.</summary>
		IEnumerable TargetCollection { get; }

		/// <summary>The index at which the data would be inserted.</summary>
		int InsertIndex { get; }

		RelativeInsertPosition InsertPosition { get; }

		/// <summary>The effects the drop target allows; None refuses the drop.</summary>
		DragDropEffects Effects { get; set; }

		/// <summary>The type of adorner that shows the drop position.</summary>
		Type DropTargetAdorner { get; set; }

		/// <summary>True when the drop target leaves the drop to the default handling.</summary>
		bool NotHandled { get; set; }
	}
}
