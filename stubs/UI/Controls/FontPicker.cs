// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.FontPicker: lets the user choose a font family.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class FontPicker : ComboBox
	{
		public FontPicker()
		{
			ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToArray();
			DisplayMemberPath = nameof(FontFamily.Source);
		}
	}
}
