/*
 * Localized licensing options, numbered from zero in declaration order. Inserting or reordering
 * entries changes the numeric values of later members.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.Features {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum LicensingOption {
		WELVIREL_PiWeb_Planner2,
		WELVIREL_PiWeb_Reporter2,
		WELVIREL_PiWeb_Monitor2,
		WELVIREL_PiWeb_ServerSbs,
		WELVIREL_PiWeb_ServerEnterprise,
		WELVIREL_PiWeb_EvlelixAuditnoten,
		WELVIREL_PiWeb_Reporting,
		WELVIREL_PiWeb_ReportingPlus
	}
}
