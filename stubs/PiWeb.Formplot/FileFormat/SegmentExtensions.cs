// Stand-in for the outside extension methods on form plot segments.
namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public static class SegmentExtensions
	{
		/// <summary>
		/// The display name of the segment's type. No translations ship with this stand-in, so it is the type's name.
		/// </summary>
		public static string GetLocalizedSegmentType( this Segment segment ) => segment?.SegmentType.ToString() ?? "";
	}
}
