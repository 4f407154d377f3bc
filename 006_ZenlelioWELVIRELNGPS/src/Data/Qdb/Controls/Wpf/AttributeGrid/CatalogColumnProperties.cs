/*
 * Registers an attached string property named Filter, defaulting to null, that any
 * DependencyObject can carry, with typed static get and set accessors.
 */
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public static class CatalogColumnProperties
	{
		public static string GetFilter(DependencyObject obj)
		{
			return (string) obj.GetValue(FilterProperty);
		}

		public static void SetFilter(DependencyObject obj, string value)
		{
			obj.SetValue(FilterProperty, value);
		}

		public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(string), typeof(CatalogColumnProperties));
	}
}
