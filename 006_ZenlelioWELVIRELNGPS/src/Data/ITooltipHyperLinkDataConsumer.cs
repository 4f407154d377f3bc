namespace Zenlelio.WELVIREL.NGPS.Data {
	/// <summary>
	/// This interface is used to fill the tooltip hyperlink in the page status box.
	/// </summary>
	public interface ITooltipHyperLinkDataConsumer {
		/// <summary>
		/// Gets or sets the hyper link tooltip data. The further handling is done by PageStatusDataProvider.
		/// </summary>
		TooltipHyperLinkData HyperLinkData { get; set; }
	}
}
