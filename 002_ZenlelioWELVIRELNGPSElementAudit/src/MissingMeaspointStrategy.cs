using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different strategies for handling missing measurement points in audits.
	/// </summary>
	[TypeConverter( typeof( LocalizableEnumConverter ) )]
	public enum MissingMeaspointStrategy : int
	{
		/// <summary>
		/// Missing measurement points are ignored.
		/// </summary>
		Ignore = 0,

		/// <summary>
		/// Missing measurement points are counted as Out of Tolerance (OOT).
		/// </summary>
		CountsAsOOT = 1
	}
}
