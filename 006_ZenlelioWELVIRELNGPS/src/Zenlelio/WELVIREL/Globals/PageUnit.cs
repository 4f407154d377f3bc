/*
 * Byte-backed with no zero member. Report uses Mm for its default 210 by 297 paper size.
 */
namespace Zenlelio.WELVIREL.Globals {
  public enum PageUnit : byte {
		Inch = 4,
		Mm = 6
	}
}
