/*
 * Icons at 16, 24 and 32 pixels, each as a GDI bitmap and as a WPF image source.
 */
using System.Drawing;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.Globals {
	public interface ISizedIcons {
		Bitmap Icon16 { get; }
		Bitmap Icon24 { get; }
		Bitmap Icon32 { get; }

		ImageSource IconWpf16 { get; }
		ImageSource IconWpf24 { get; }
		ImageSource IconWpf32 { get; }
	}
}
