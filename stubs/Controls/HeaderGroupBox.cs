// Stand-in for the outside class Zenlelio.WELVIREL.Controls.HeaderGroupBox: a group box whose caption is drawn as a
// header line across its top instead of a frame.
using System.Drawing;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class HeaderGroupBox : GroupBox
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			var textSize = TextRenderer.MeasureText(e.Graphics, Text, Font);
			TextRenderer.DrawText(e.Graphics, Text, Font, Point.Empty, ForeColor);

			var y = textSize.Height / 2;
			var x = string.IsNullOrEmpty(Text) ? 0 : textSize.Width + 2;
			if (x < Width)
				e.Graphics.DrawLine(SystemPens.ControlDark, x, y, Width, y);
		}
	}
}
