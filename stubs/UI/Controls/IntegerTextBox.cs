// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.IntegerTextBox: a text box for a whole
// number; the value is read from the text when the box loses the focus.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class IntegerTextBox : TextBox
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(nameof(Value), typeof(int?), typeof(IntegerTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		public int? Value
		{
			get => (int?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntegerTextBox)d).Text = ((int?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			if (string.IsNullOrWhiteSpace(Text))
				Value = null;
			else if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var value))
				Value = value;
			else
				Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
		}
	}
}
