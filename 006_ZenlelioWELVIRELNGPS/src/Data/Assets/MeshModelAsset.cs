/*
 * Enumerations for asset repository modes, where mesh models come from, and how they are updated:
 * by Guid or regex mask.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Assets {
	public enum AssetRepositoryMode {
		Report,
		RawData,
		Elements,
		Page
	}

	public enum MeshModelAssetSource {
		Report,
		RawData,
		Element
	}

	public enum MeshModelUpdateMode {
		None,
		Guid,
		RegexMask
	}
}
