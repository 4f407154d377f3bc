namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// Byte-backed, and CreateElementsOnly is zero and so is the default mode.
	/// </summary>
	public enum HandleDataTagMode : byte {
		CreateElementsOnly,
		PreferCreateElements,
		PreferChangeDataBinding,
		/// <summary>The element takes no data tags: its data binding can't be changed by dropping data on it.</summary>
		Disabled,
		/// <summary>Data dropped on the element binds the element itself, which stands as page and template for the data.</summary>
		ElementIsPageAndTemplate
	}
}
