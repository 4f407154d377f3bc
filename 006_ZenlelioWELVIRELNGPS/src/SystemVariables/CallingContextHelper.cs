/*
 * Pulls report-related objects out of a CallingContext by casting its UserData to
 * PiWebSystemVarUserData. Each helper tolerates nulls: a null context, or user data of another
 * type, yields null instead of an exception. The measurement helper prefers measurement data
 * already attached to the user data, and otherwise builds it from the system-variable data
 * provider that the user data's definition resolves through the given instance resolver.
 */
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public static class CallingContextHelper
	{
		public static ISystemVarDataProvider ExtractSystemVarDataProvider(IInstanceResolver instanceResolver, CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return ExtractSystemVarDataProviderInternal(instanceResolver, userData);
		}

		private static ISystemVarDataProvider ExtractSystemVarDataProviderInternal(IInstanceResolver instanceResolver, PiWebSystemVarUserData userData)
		{
			var definition = userData?.GetSystemVarDataProvider();
			// The definition becomes a provider only through the instance resolver; a missing
			// definition gives null.
			return definition?.GetProvider(instanceResolver);
		}

		public static Element.Element ExtractElement(this CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return userData?.Element;
		}

		public static Page ExtractPage(this CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return userData?.Page;
		}

		public static Report ExtractReport(CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return userData?.Report;
		}

		public static ReportAttributes ExtractReportAttributes(CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return userData?.ReportAttributes;
		}

		public static AdditionalPageInformation ExtractAdditionalPageInformation(this CallingContext context)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			return userData?.AdditionalPageInformation;
		}

		public static MeasurementDataUserData ExtractMeasurementDataUserData(IInstanceResolver instanceResolver, CallingContext context, int? measurementIndex = null)
		{
			var userData = context?.UserData as PiWebSystemVarUserData;
			if (userData == null)
				return null;

			// Returns the attached measurement data when present, in which case measurementIndex
			// is not used.
			if (userData.MeasurementDataUserData != null)
				return userData.MeasurementDataUserData;

			var dataProvider = ExtractSystemVarDataProviderInternal(instanceResolver, userData);
			if (dataProvider == null)
				return null;

			// Builds a new object on each call without storing it on the user data; entities are
			// requested without falling back to page entities.
			return new MeasurementDataUserData(dataProvider.GetEntities(false), dataProvider.GetMeasurements(measurementIndex));
		}
	}
}
