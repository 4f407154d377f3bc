namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// Byte-backed, and CreateElementsOnly is zero and so is the default mode.
	/// </summary>
	public enum HandleDataTagMode : byte {
		CreateElementsOnly,
		PreferCreateElements,
		PreferChangeDataBinding
	}
}
