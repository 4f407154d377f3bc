// Stand-in for the outside interfaces GongSolutions.Wpf.DragDrop.IDropTarget and IDragSource: the handlers that a
// view model gives for dropping onto a control and for dragging from it.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
	public interface IDropTarget
	{
		/// <summary>Called while the drag moves over the target; sets the allowed effects of the drop info.</summary>
		void DragOver(IDropInfo dropInfo);

		void Drop(IDropInfo dropInfo);
	}

	public interface IDragSource
	{
		/// <summary>Sets the data and the allowed effects of the drag.</summary>
		void StartDrag(IDragInfo dragInfo);

		bool CanStartDrag(IDragInfo dragInfo);

		void Dropped(IDropInfo dropInfo);

		void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

		void DragCancelled();

		/// <summary>True when the exception is handled; false lets it propagate.</summary>
		bool TryCatchOccurredException(Exception exception);
	}
}
