/*
 * Message with no data; receivers tell it apart only by its type.
 */
#region

using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

#endregion

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public class CloseViewerMessage : IMessage
	{
	}
}
