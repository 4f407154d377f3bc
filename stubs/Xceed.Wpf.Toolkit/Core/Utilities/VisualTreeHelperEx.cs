// Stand-in for the outside class Xceed.Wpf.Toolkit.Core.Utilities.VisualTreeHelperEx: searches of the visual tree.
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Core.Utilities
{
	public static class VisualTreeHelperEx
	{
		/// <summary>The element itself or its nearest ancestor of type <typeparamref name="T"/>, or null.</summary>
		public static T FindAncestorByType<T>(DependencyObject element) where T : DependencyObject
		{
			while (element != null)
			{
				if (element is T found)
					return found;

				element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
					? VisualTreeHelper.GetParent(element)
					: LogicalTreeHelper.GetParent(element);
			}

			return null;
		}
	}
}
