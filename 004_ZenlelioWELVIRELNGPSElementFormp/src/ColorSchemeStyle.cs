/*
 * None, the default, or a colour scheme chosen per segment, characteristic or formplot data.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ColorSchemeStyle
	{
		None,
		PerSegment,
		PerCharacteristic,
		PerFormplotData
  }
}
