using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum ChartConfigurationType {
		/// <summary>
		/// Values are explicit, so reordering members keeps their numbers.
		/// </summary>
		None = 0,
		Auto = 1,
		Default = 2,
		UserDefined = 3
	}
}
