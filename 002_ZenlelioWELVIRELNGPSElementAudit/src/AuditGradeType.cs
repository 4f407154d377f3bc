using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different grade types for audits.
	/// </summary>
	[TypeConverter( typeof( LocalizableEnumConverter ) )]
	public enum AuditGradeType : int
	{
		/// <summary>
		/// The explicit numeric values are what gets stored, so existing members must keep their
		/// numbers.
		/// </summary>
		Quantitative = 0,

		Qualitative = 1,

		AverageDeviation = 2,
	}
}
