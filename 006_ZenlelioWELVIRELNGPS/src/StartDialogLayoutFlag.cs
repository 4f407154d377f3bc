/*
 * Localized start dialog layouts. The values are 1 and 2, so zero is not a named member.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum StartDialogLayoutFlag {
		LargeIcon = 1,
		Tile = 2
	}
}
