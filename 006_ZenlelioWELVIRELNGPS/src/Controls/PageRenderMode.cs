namespace Zenlelio.WELVIREL.NGPS.Controls {
	public enum PageRenderMode {
		/// <summary>
		/// Normal is zero and is the default render mode.
		/// </summary>
		Normal,
		Design,
		Print,
		Thumbnail
	}
}
