using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	/// <summary>
	/// Represents the different export types available for audit grades in Excel format.
	/// </summary>
	[TypeConverter( typeof( LocalizableEnumConverter ) )]
	public enum AuditGradesExcelExportType : int
	{
		/// <summary>
		/// The numeric values are fixed so that stored export settings keep mapping to the same
		/// layout.
		/// </summary>
		SingleValues = 0,

		SingleValuesSeries = 1,

		PatchworkBody = 2,

		PatchWorkAttachementParts = 3,

		/// <summary>
		/// New export types go after this member, with the next free number.
		/// </summary>
		PatchworkAttachementPartsWithPreMonth = 4
	}
}
