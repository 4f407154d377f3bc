// Stand-in for the outside class Zenlelio.WELVIREL.Controls.HighQualityPictureBox: a picture box that scales its
// image with high quality interpolation and draws a border in a color of its own.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class HighQualityPictureBox : PictureBox
	{
		private Color _BorderColor = SystemColors.ActiveBorder;

		public Color BorderColor
		{
			get => _BorderColor;
			set
			{
				_BorderColor = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			pe.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			base.OnPaint(pe);

			using (var pen = new Pen(_BorderColor))
				pe.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}
	}
}
