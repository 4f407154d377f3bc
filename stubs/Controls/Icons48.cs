// Stand-in for the outside resource class Icons48 (global namespace): the 48 pixel icons of the dialogs; blank
// placeholders, since the icon art is not part of this program.
using System.Drawing;

public static class Icons48
{
	public static Bitmap find => Blank();

	public static Bitmap security_lock => Blank();

	private static Bitmap Blank() => new Bitmap(48, 48);
}
