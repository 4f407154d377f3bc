/*
 * Localized choice to inherit the page's AMS configuration, overwrite it, or ignore it.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum AmsConfigMode {
		InheritFromPage,
		Overwrite,
		Ignore
	}
}
