// Stand-in for the outside interface GongSolutions.Wpf.DragDrop.IDragInfo: what a drag carries.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
	public interface IDragInfo
	{
		/// <summary>The data that is dragged; the drag source may replace it.</summary>
		object Data { get; set; }

		/// <summary>The effects the drag source allows.</summary>
		DragDropEffects Effects { get; set; }

		/// <summary>The item the drag started on.</summary>
		object SourceItem { get; }

		/// <summary>The items the drag started with.</summary>
		IEnumerable SourceItems { get; }

		/// <summary>The collection the items come from.</summary>
		IEnumerable SourceCollection { get; }
	}
}
