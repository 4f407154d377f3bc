// Stand-in for the outside class GongSolutions.Wpf.DragDrop.DragDrop: attached properties that make an items control a
// drag source and a drop target, with handlers given by the view model.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
	/// <summary>
	/// Unlike the GongSolutions library, which hooks mouse and drag events when IsDragSource or
	/// IsDropTarget is set, this stub only stores the settings: it starts no drag, calls no
	/// handler, and IsDropTarget only sets AllowDrop.
	/// </summary>
	public static class DragDrop
	{
		public static readonly DependencyProperty IsDragSourceProperty =
			DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

		public static readonly DependencyProperty IsDropTargetProperty =
			DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

		public static readonly DependencyProperty DragHandlerProperty =
			DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop), new PropertyMetadata(null));

		public static readonly DependencyProperty DropHandlerProperty =
			DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

		public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

		public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

		public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

		public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

		public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

		public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

		public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

		public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

		private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is UIElement element)
				element.AllowDrop = (bool)e.NewValue;
		}
	}
}
