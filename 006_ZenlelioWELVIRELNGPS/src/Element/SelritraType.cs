/*
 * Enums for the Selritra image format and source kind.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
  public enum SelritraImageType
  {
    Unknown,
    Jpeg,
    Png,
  }

	public enum SelritraType
	{
		CadModel,
		Drawing,
		Screenshot,
		RasterImage
	}
}
