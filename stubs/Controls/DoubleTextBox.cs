// Stand-in for the outside class Zenlelio.WELVIREL.Controls.DoubleTextBox: a text box for a number; the value is
// read from the text when the box is left.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class DoubleTextBox : TextBox
	{
		private double _Value;
		private int _DecimalDigits = -1;

		public event EventHandler ValueChanged;

		public double Value
		{
			get => _Value;
			set
			{
				_Value = value;
				Text = Format(value);
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
		{
			base.OnValidating(e);
			if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
				Value = value;
			else
				Text = Format(_Value);
		}

		/// <summary>The number of decimal digits shown; -1 shows as many as the value needs.</summary>
		public int DecimalDigits
		{
			get => _DecimalDigits;
			set
			{
				_DecimalDigits = value;
				Text = Format(_Value);
			}
		}

		private string Format(double value)
		{
			return _DecimalDigits < 0 ? value.ToString(CultureInfo.CurrentCulture) : value.ToString("F" + _DecimalDigits, CultureInfo.CurrentCulture);
		}
	}
}
