using System.Drawing;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    /// <summary>
    /// Creates a LinkLabel with an Image
    /// </summary>
    public sealed class ImageLinkLabel : LinkLabel
    {
        /// <summary> Initializes new instance of the <see cref="ImageLinkLabel"/> class </summary>
        public ImageLinkLabel()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleRight;
        }

        /// <summary> Gets or sets a <see cref="Image"/> and forces the textbox to recalculate its size </summary>
        public new Image Image
        {
            get => base.Image;
            set
            {
                base.Image = value;
                // Switching AutoSize off and on makes the label recompute its size for the new
                // image. Assigning the image alone would keep the old size.
                if (AutoSize)
                {
                    AutoSize = false;
                    AutoSize = true;
                }
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var preferredSize = base.GetPreferredSize(proposedSize);
            if (Image != null)
                preferredSize = new Size(preferredSize.Width + 7 + Image.Width, Image.Height);
            return preferredSize;
        }
    }
}
