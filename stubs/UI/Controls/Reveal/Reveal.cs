// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.Reveal.Reveal: shows or hides its content.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.Reveal
{
	public class Reveal : ContentControl
	{
		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(Reveal), new PropertyMetadata(true, OnIsExpandedChanged));

		public bool IsExpanded
		{
			get => (bool)GetValue(IsExpandedProperty);
			set => SetValue(IsExpandedProperty, value);
		}

		private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Reveal)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
