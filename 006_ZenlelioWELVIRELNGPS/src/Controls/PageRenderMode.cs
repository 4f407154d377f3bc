namespace Zenlelio.WELVIREL.NGPS.Controls {
	public enum PageRenderMode {
		/// <summary>
		/// Normal is zero and is the default render mode.
		/// </summary>
		Normal,
		Design,
		Print,
		Thumbnail,
		// the modes the interactive elements (part 005) test for: magnifier, embedded page, interactive viewer
		Lupe,
		Embedded,
		Interactive
	}
}
