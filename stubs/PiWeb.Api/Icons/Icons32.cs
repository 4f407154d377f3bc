// Stand-in for the data-service client library's 32x32 icons: blank placeholders (the art is missing).
// In the global namespace, where most callers look for it (global::Icons32).
using System.Drawing;

public static class Icons32
{
	private static Bitmap Blank() => new Bitmap( 32, 32 );

	public static Bitmap cloud => Blank();

	public static Bitmap help => Blank();

	public static Bitmap picture => Blank();

	public static Bitmap picture_attach => Blank();

	public static Bitmap save => Blank();

	public static Bitmap server => Blank();
}
