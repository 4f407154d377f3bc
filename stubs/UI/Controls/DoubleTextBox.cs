// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.DoubleTextBox: a text box for a number; the
// value is read from the text when the box loses the focus.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class DoubleTextBox : TextBox
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		public double? Value
		{
			get => (double?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DoubleTextBox)d).Text = ((double?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			if (string.IsNullOrWhiteSpace(Text))
				Value = null;
			else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
				Value = value;
			else
				Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
		}
	}
}
