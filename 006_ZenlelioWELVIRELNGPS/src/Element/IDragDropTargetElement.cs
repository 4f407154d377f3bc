/*
 * Element that checks, describes and handles objects dropped onto it.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
	public interface IDragDropTargetElement
	{
		bool IsDropSupported(object draggedObject);

		string DragDropTooltip { get; }

		void HandleDataObjects(object draggedObject);
	}
}
