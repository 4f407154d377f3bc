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

		private bool _IsHovered;
		private Image _Icon;

		/// <summary>True when the border takes <see cref="HoverBorderColor"/> while the mouse is over the box.</summary>
		public bool EnableHovering { get; set; }

		public Color HoverBorderColor { get; set; } = SystemColors.ActiveCaption;

		/// <summary>True when the image is scaled to fit the box, keeping its aspect ratio.</summary>
		public bool FitImageToPictureBox
		{
			get => SizeMode == PictureBoxSizeMode.Zoom;
			set => SizeMode = value ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.Normal;
		}

		/// <summary>A small image drawn over the top left corner; null for none.</summary>
		public Image Icon
		{
			get => _Icon;
			set
			{
				_Icon = value;
				Invalidate();
			}
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			_IsHovered = true;
			if (EnableHovering)
				Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			_IsHovered = false;
			if (EnableHovering)
				Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			pe.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			base.OnPaint(pe);

			if (_Icon != null)
				pe.Graphics.DrawImage(_Icon, 1, 1, _Icon.Width, _Icon.Height);

			using (var pen = new Pen(EnableHovering && _IsHovered ? HoverBorderColor : _BorderColor))
				pe.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		}
	}
}
