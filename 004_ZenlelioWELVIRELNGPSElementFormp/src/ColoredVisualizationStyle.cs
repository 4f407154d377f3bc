/*
 * None, the default, or one of five places the colouring is applied to.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ColoredVisualizationStyle
	{
		None,
		OnPeak,
		OnPeakColorGradient,
		OnPlotDatapoints,
		OnNominalLine,
		OnConnectionLine
	}
}
