// Stand-in for the outside enum GongSolutions.Wpf.DragDrop.RelativeInsertPosition: where the mouse is relative to the target item.
using System;

namespace GongSolutions.Wpf.DragDrop
{
	[Flags]
	public enum RelativeInsertPosition
	{
		None = 0,
		BeforeTargetItem = 1,
		AfterTargetItem = 2,
		TargetItemCenter = 4
	}
}
