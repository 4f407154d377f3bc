using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
	/// <summary>
	/// Status flags, order is important, higher value means higher precedence
	/// </summary>
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum PageStatusFlag {
		/// <summary>
		/// Unlike DataBindingStatusFlag there is no Info member, so Error is 3 here.
		/// </summary>
		None = 0,
		Ok = 1,
		Warning = 2,
		Error = 3
	}
}
