// Stand-in for the outside controls Xceed.Wpf.Toolkit.DateTimeUpDown and DateTimePicker: an editor of a date and
// time; the stand-in keeps the value and shows it as text in the chosen format.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
	public class DateTimeUpDown : TextBox
	{
		#region dependency properties

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(nameof(Value), typeof(DateTime?), typeof(DateTimeUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

		public static readonly DependencyProperty FormatProperty =
			DependencyProperty.Register(nameof(Format), typeof(DateTimeFormat), typeof(DateTimeUpDown), new PropertyMetadata(DateTimeFormat.FullDateTime, OnDisplayChanged));

		public static readonly DependencyProperty FormatStringProperty =
			DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(DateTimeUpDown), new PropertyMetadata(null, OnDisplayChanged));

		public static readonly DependencyProperty CultureInfoProperty =
			DependencyProperty.Register(nameof(CultureInfo), typeof(CultureInfo), typeof(DateTimeUpDown), new PropertyMetadata(CultureInfo.CurrentCulture, OnDisplayChanged));

		public static readonly DependencyProperty KindProperty =
			DependencyProperty.Register(nameof(Kind), typeof(DateTimeKind), typeof(DateTimeUpDown), new PropertyMetadata(DateTimeKind.Unspecified));

		/// <summary>
		/// AllowSpin and ShowButtonSpinner are only stored in this stub: nothing reads them and
		/// there are no spin buttons, unlike the Xceed control, where they enable and show its
		/// spinner.
		/// </summary>
		public static readonly DependencyProperty AllowSpinProperty =
			DependencyProperty.Register(nameof(AllowSpin), typeof(bool), typeof(DateTimeUpDown), new PropertyMetadata(true));

		public static readonly DependencyProperty ShowButtonSpinnerProperty =
			DependencyProperty.Register(nameof(ShowButtonSpinner), typeof(bool), typeof(DateTimeUpDown), new PropertyMetadata(true));

		#endregion

		#region properties

		public DateTime? Value
		{
			get => (DateTime?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public DateTimeFormat Format
		{
			get => (DateTimeFormat)GetValue(FormatProperty);
			set => SetValue(FormatProperty, value);
		}

		public string FormatString
		{
			get => (string)GetValue(FormatStringProperty);
			set => SetValue(FormatStringProperty, value);
		}

		public CultureInfo CultureInfo
		{
			get => (CultureInfo)GetValue(CultureInfoProperty);
			set => SetValue(CultureInfoProperty, value);
		}

		public DateTimeKind Kind
		{
			get => (DateTimeKind)GetValue(KindProperty);
			set => SetValue(KindProperty, value);
		}

		public bool AllowSpin
		{
			get => (bool)GetValue(AllowSpinProperty);
			set => SetValue(AllowSpinProperty, value);
		}

		public bool ShowButtonSpinner
		{
			get => (bool)GetValue(ShowButtonSpinnerProperty);
			set => SetValue(ShowButtonSpinnerProperty, value);
		}

		#endregion

		#region methods

		private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (DateTimeUpDown)d;
			control.Text = control.Value?.ToString(control.GetFormat(), control.CultureInfo ?? CultureInfo.CurrentCulture) ?? string.Empty;
		}

		/// <summary>Reads the typed text back into the value when the control loses the focus.</summary>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			if (string.IsNullOrWhiteSpace(Text))
				Value = null;
			else if (DateTime.TryParse(Text, CultureInfo ?? CultureInfo.CurrentCulture, DateTimeStyles.None, out var value))
				Value = DateTime.SpecifyKind(value, Kind);
		}

		private string GetFormat()
		{
			if (Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString))
				return FormatString;

			return "F";
		}

		#endregion
	}

	/// <summary>
	/// Adds nothing to the up-down editor in this stub, unlike the Xceed DateTimePicker, which also
	/// opens a calendar drop-down.
	/// </summary>
	public class DateTimePicker : DateTimeUpDown
	{
	}
}
