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
		UserDefined = 3,
		/// <summary>
		/// A configuration whose limits are known: it is used as it is, no chart is calculated.
		/// </summary>
		Known = 4,
		/// <summary>
		/// The shared configurations of the statistics settings: a default one and a custom one.
		/// </summary>
		GlobalDefault = 5,
		Custom = 6,
		/// <summary>
		/// The automatic 3-sigma configuration, when no shared one matches, and the same when some
		/// do.
		/// </summary>
		Default3Sigma = 7,
		Network = 8
	}
}
