/*
 * Message with no data; receivers tell it apart only by its type.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public class DisplayPageFilterMessage : IMessage
	{
	}
}
