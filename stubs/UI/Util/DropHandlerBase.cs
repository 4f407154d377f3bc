// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.DropHandlerBase: a drop handler that lets the user
// reorder the items of a list by drag and drop; derived handlers do the move.
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public abstract class DropHandlerBase : IDropTarget
	{
		public virtual void DragOver(IDropInfo dropInfo)
		{
			if (!IsMoveInList(dropInfo))
				return;

			dropInfo.Effects = DragDropEffects.Move;
			dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
		}

		public virtual void Drop(IDropInfo dropInfo)
		{
			if (!IsMoveInList(dropInfo))
				return;

			var items = dropInfo.TargetCollection.Cast<object>().ToList();
			var dragged = dropInfo.DragInfo.SourceItems.Cast<object>().ToList();
			var oldIndex = items.IndexOf(dragged[0]);
			var newIndex = dropInfo.InsertIndex;

			// The insert index counts the dragged items too; behind them it moves back by their number.
			if (newIndex > oldIndex)
				newIndex -= dragged.Count;

			if (oldIndex >= 0 && newIndex != oldIndex)
				Move(oldIndex, newIndex, dragged.Count);
		}

		/// <summary>Moves <paramref name="count"/> items from <paramref name="oldIndex"/> to <paramref name="newIndex"/>.</summary>
		protected abstract void Move(int oldIndex, int newIndex, int count);

		private static bool IsMoveInList(IDropInfo dropInfo)
		{
			return dropInfo.DragInfo?.SourceItems != null
				&& dropInfo.TargetCollection != null
				&& dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection
				&& dropInfo.DragInfo.SourceItems.Cast<object>().Any();
		}
	}
}
