/*
 * Message that carries a single Report, set once in the constructor and read-only afterwards.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public class DisplayDetailPageMessage : IMessage
	{
		public DisplayDetailPageMessage(Report detailPageReport)
		{
			DetailPageReport = detailPageReport;
		}

		public Report DetailPageReport { get; }
	}
}
