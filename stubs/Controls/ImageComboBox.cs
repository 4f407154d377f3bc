// Stand-in for the outside classes Zenlelio.WELVIREL.Controls.ImageComboBox and ImageComboBoxItem: a combo box
// whose items carry a value and an image index; SelectedValue is the value of the selected item.
using System.Drawing;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class ImageComboBox : ComboBox
	{
		public ImageComboBox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		/// <summary>The images that the items refer to by index.</summary>
		public ImageList ImageList { get; set; }

		/// <summary>The value of the selected item; setting it selects the first item with that value.</summary>
		public new object SelectedValue
		{
			get => (SelectedItem as ImageComboBoxItem)?.Value;
			set
			{
				for (var i = 0; i < Items.Count; i++)
				{
					if (Items[i] is ImageComboBoxItem item && Equals(item.Value, value))
					{
						SelectedIndex = i;
						return;
					}
				}

				SelectedIndex = -1;
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0)
			{
				var item = Items[e.Index];
				var x = e.Bounds.Left;
				if (item is ImageComboBoxItem imageItem && ImageList != null && imageItem.ImageIndex >= 0 && imageItem.ImageIndex < ImageList.Images.Count)
				{
					ImageList.Draw(e.Graphics, x, e.Bounds.Top, imageItem.ImageIndex);
					x += ImageList.ImageSize.Width + 2;
				}

				TextRenderer.DrawText(e.Graphics, item?.ToString() ?? string.Empty, e.Font ?? Font, new Point(x, e.Bounds.Top), e.ForeColor);
			}

			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}

	public class ImageComboBoxItem
	{
		public ImageComboBoxItem(string text, object value, int imageIndex = -1)
		{
			Text = text;
			Value = value;
			ImageIndex = imageIndex;
		}

		public string Text { get; }

		public object Value { get; }

		public int ImageIndex { get; }

		public override string ToString() => Text;
	}
}
