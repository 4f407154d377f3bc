/*
 * Builds and holds the named system variables that report expressions can read, and answers
 * lookups for them by name and parameter count. The constructor fills one private
 * SystemVarCollection through SetupSystemInformation, and every public lookup and enumeration then
 * forwards to that collection. Page-dependent variables are lambdas that pull the page from the
 * calling context at evaluation time through CallWithPage, so they return fixed defaults when no
 * page is present. Culture, version and product values are captured as constants once, at
 * construction. Value and Values read other label elements by name, recalculate them when needed
 * and convert each result to that label's formatter type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.ActiveDirectory;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Implements ISystemVarCollection over a fixed set of variables bound to a single Report,
	/// whose pages, data provider and SystemInformation the registered callbacks read when an
	/// expression is evaluated.
	/// </summary>
	public class ReportSystemVars : ISystemVarCollection
	{
		/// <summary>
		/// Public so other code can refer to the two label-reference variables by the same strings
		/// that are used to register them further down.
		/// </summary>
		public const string ValueVarName = "Value";
		public const string ValuesVarName = "Values";

		/// <summary>
		/// Read inside the registered lambdas at evaluation time, so page counts and page lists
		/// reflect the report as it is when an expression runs, not when the variable was created.
		/// </summary>
		private readonly Report _Report;
		/// <summary>
		/// Single backing store for every variable; this class adds to it only during construction
		/// and empties it only in Clear.
		/// </summary>
		private readonly SystemVarCollection _SystemVariables = new SystemVarCollection();
		/// <summary>
		/// Used only to record failed formatter conversions in ConvertValueToFormatterType.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger("ReportSystemVars");

		public ReportSystemVars(Report report)
		{
			_Report = report;
			// Registration happens here and nowhere else in this class, so a collection emptied by
			// Clear is not filled again.
			SetupSystemInformation();
		}

		/// <summary>
		/// Registers every variable in a fixed order; entries that share a name are told apart by
		/// their parameter count, as with the two Localization.WeekOfYear entries.
		/// </summary>
		private void SetupSystemInformation()
		{
			var globalCategory = BasicSystemVarCategories.Global;

			var reportInformationCategory = new SystemVarCategory(
				"ReportInformation",
				ResourceHelper.Get<QdbResources>("ReportInformationCategory"),
				2);

			var pageStatusCategory = new SystemVarCategory(
				"PageStatus",
				ResourceHelper.Get<QdbResources>("PageStatusCategory"),
				1);

			//internal system variables
			_SystemVariables.Add(new PropertySystemVar("GetProperty", globalCategory, ResourceHelper.Get(GetType(), "Var.GetProperty"))
			{
				// GetProperty is flagged Internal and, unlike the page variables below, gets no
				// CategoryGroup.
				Internal = true
			});
			//end of internal system variables

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"CurrentPage",
				(v, c) =>
					CallWithPage(c, (p) => p.PageIndex + 1, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentPage"))
			{
				// CurrentPage above turns the zero-based PageIndex into a one-based number, so the
				// first page reads 1; without a page in the context it yields 0.
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});


			// Fills a localized format resource with the one-based page number and the report's
			// current page count, e.g. PageIndex 2 in a five-page report passes 3 and 5; without a
			// page the result is an empty string.
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"PageXOfYPages",
				(v, c) =>
					CallWithPage(c, (p) => ResourceHelper.Format<ReportSystemVars>("Var.PageXOfYPages.Format", p.PageIndex + 1, _Report.Pages.Count), ""),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageXOfYPages"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});


			// Returns null rather than an empty string when the context carries no page.
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"CurrentPageDescription",
				(v, c) =>
					CallWithPage(c, (p) => p.GetLocalizedPageDescription(), null),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentPageDescription"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});


			// Reports GetInternalPageIndex as is and, unlike CurrentPage, adds no offset.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"CurrentPageIndex",
				(v, c) =>
					CallWithPage(c, (p) => p.GetInternalPageIndex(), 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentPageIndex"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			_SystemVariables.Add(new ParameterSystemVar<string>(
				"CurrentPageGroup",
				(v, c) =>
					CallWithPage(c, (p) => p.GetLocalizedPageGroupDescription(), null),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentPageGroup"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			// Gives the position of the current page among pages that share its localized
			// description, as an invariant-culture string.
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"NumberingOfPagesWithSameDescription",
				(v, c) =>
					CallWithPage(c, (p) =>
					{
						string pageDescription = p.GetLocalizedPageDescription();
						// Counts matching pages that come before the current one and adds 1; for
						// descriptions A, B, A, A with the third page current, TakeWhile stops at
						// it, one earlier page matches, and the result is "2".
						return (1 + _Report.Pages.TakeWhile((page) => !Object.Equals(page, p)).Count((page) => String.Equals(page.GetLocalizedPageDescription(), pageDescription)))
							.ToString(CultureInfo.InvariantCulture);
					}, ""),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.NumberingOfPagesWithSameDescription"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			_SystemVariables.Add(new ParameterSystemVar<string>(
				"NumberOfPagesWithCurrentDescription",
				(v, c) =>
					CallWithPage(c, (p) =>
					{
						string pageDescription = p.GetLocalizedPageDescription();
						// Counts over all pages, the current one included; with descriptions A, B,
						// A, A and any A page current the result is "3", so paired with the
						// numbering variable it yields "2 of 3".
						return _Report.Pages.Count((page) => String.Equals(page.GetLocalizedPageDescription(), pageDescription))
							.ToString(CultureInfo.InvariantCulture);
					}, ""),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.NumberOfPagesWithCurrentDescription"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			// Two kinds of empty: a page without a keyword list gives "", while a missing page
			// gives null.
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"CurrentPageKeywordList",
				(v, c) =>
					CallWithPage(c, (p) => p.KeywordList?.ToString() ?? "", null),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentPageKeywordList"))
			{
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			// Needs no page in the context; it counts the report's pages when evaluated.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"TotalPages",
				(v, c) => _Report.Pages.Count,
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.TotalPages"))
			{
				SubCategory = reportInformationCategory
			});


			// Depends only on the Active Directory helper, not on the report or the context.
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"CurrentUser",
				(v, c) => ActiveDirectoryHelper.LongUserName.Value,
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.CurrentUser")));

			// AuthenticatedUser is registered only when the IsCmm feature switch is false;
			// otherwise this collection holds no variable of that name and lookups for it find
			// nothing here.
			if (!PiWebFeatureSwitch.IsCmm)
			{
				_SystemVariables.Add(new ParameterSystemVar<string>(
					"AuthenticatedUser",
					(v, c) => _Report.DataProvider.AuthenticatedUser,
					globalCategory,
					ResourceHelper.Get(GetType(), "Var.AuthenticatedUser")));
			}

			// Takes one string key and resolves it through GetAdditionalPageInformation.
			_SystemVariables.Add(new ParameterSystemVar<string, string>(
				"Page.AdditionalInformation",
				ResourceHelper.Get<ReportSystemVars>("AdditionalInformation.ParameterDescription"),
				GetAdditionalPageInformation,
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.Page.AdditionalInformation"))
			{
				SubCategory = reportInformationCategory
			});

			// The version text is computed once from the static Report.SaveVersion when this
			// collection is built.
			_SystemVariables.Add(new SimpleSystemVar(
				"ProgramVersion",
				SystemVarDataType.String,
				Report.SaveVersion.ToString(),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.ProgramVersion")));

			_SystemVariables.Add(new SimpleSystemVar(
				"ProgramProduct",
				SystemVarDataType.String,
				"PiWeb",
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.ProgramProduct")));

			// Every variable enumerated from a new ReportAttributesSystemVars is added as is,
			// after the fixed entries above and before the page status group.
			foreach (SystemVar var in new ReportAttributesSystemVars())
				_SystemVariables.Add(var);


			// page status variables
			_SystemVariables.Add(new ParameterSystemVar<string>(
				"PageStatus.Flag",
				(v, c) =>
					CallWithPage(c, (p) =>
						new LocalizableEnumConverter(typeof(PageStatusFlag)).ConvertToString(p.PageStatus.Flag), null),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.Flag"))
			{
				// PageStatus.Flag above converts the page's status flag enum to its localized text
				// through LocalizableEnumConverter; without a page it yields null.
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority6000,
			});

			// The count variables in this group return a PageStatus counter unchanged and 0 when
			// no page is present, so a missing page cannot be told apart from a true zero.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.Ok",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicCountOK, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.Ok"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000,
			});

			// Each Pc variable multiplies the stored fraction by 100, so a stored 0.25 reads as
			// 25.0; without a page it yields 0.0.
			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.OkPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicPercentOK * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.OkPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			// The Parent variants read the parent counters of the same PageStatus, with the same
			// defaults and group values as their plain counterparts.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ParentOk",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicCountOK, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentOk"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ParentOkPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicPercentOK * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentOkPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.Warning",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicCountWarning, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.Warning"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.WarningPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicPercentWarning * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.WarningPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ParentWarning",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicCountWarning, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentWarning"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ParentWarningPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicPercentWarning * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentWarningPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.Error",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicCountError, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.Error"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ErrorPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicPercentError * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ErrorPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ParentError",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicCountError, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentError"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ParentErrorPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ParentCharacteristicPercentError * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ParentErrorPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority4000
			});

			// All and UnmeasuredCharacteristics follow the same count pattern and CategoryGroup as
			// the OK, warning and error counts.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.All",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicCountAll, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.All"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.UnmeasuredCharacteristics",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.CharacteristicCountUnmeasured, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.UnmeasuredCharacteristics"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority5000
			});

			// The Value variants read value counters rather than characteristic counters and use
			// lower CategoryGroup values (3000 for counts, 2000 for percentages) than the
			// characteristic group's 5000 and 4000.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ValueOk",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValueCountOK, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueOk"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ValueOkPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValuePercentOK * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueOkPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority2000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ValueWarning",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValueCountWarning, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueWarning"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ValueWarningPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValuePercentWarning * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueWarningPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority2000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ValueError",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValueCountError, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueError"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});

			_SystemVariables.Add(new ParameterSystemVar<double?>(
				"PageStatus.ValueErrorPc",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValuePercentError * 100.0, 0.0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueErrorPc"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority2000
			});

			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"PageStatus.ValueAll",
				(v, c) =>
					CallWithPage(c, (p) => p.PageStatus.ValueCountAll, 0),
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.PageStatus.ValueAll"))
			{
				SubCategory = pageStatusCategory,
				CategoryGroup = SystemVarOrderAttribute.Priority3000
			});
			// end page status variables
			
			_SystemVariables.Add(new ParameterSystemVar<object, string>(
				ValueVarName,
				ResourceHelper.Get<ReportSystemVars>("Value.ParamDescriptionValue"),
				ReferenceValue,
				BasicSystemVarCategories.Global,
				ResourceHelper.Get(GetType(), "Var.Value")) { CategoryGroup = SystemVarOrderAttribute.Priority1000 });

			// Value above and Values here share one parameter description and CategoryGroup; Value
			// resolves one label to a single value, while Values resolves every label with that
			// name to an array.
			_SystemVariables.Add(new ParameterSystemVar<object, string>(
				ValuesVarName,
				ResourceHelper.Get<ReportSystemVars>("Value.ParamDescriptionValue"),
				ReferenceValues,
				BasicSystemVarCategories.Global,
				ResourceHelper.Get(GetType(), "Var.Values")) { CategoryGroup = SystemVarOrderAttribute.Priority1000 });

			// Passes its single string argument straight to ActiveDirectoryHelper.
			_SystemVariables.Add(new ParameterSystemVar<string, string>(
				"ResolveActiveDirectoryName",
				ResourceHelper.Get<ReportSystemVars>("ResolveActiveDirectoryName.Name"),
				ResolveActiveDirectoryName,
				globalCategory,
				ResourceHelper.Get(GetType(), "Var.ResolveActiveDirectoryName")));

			#region Localization
			// The culture values below come from CurrentUICulture once, at construction; a later
			// change of the thread's UI culture does not alter these SimpleSystemVar entries.
			CultureInfo ci = CultureInfo.CurrentUICulture;
			SystemVarCategory locCat = ReportingSystemVarCategories.Localization;

			var locVarDescriptionParameter = new ParameterSystemVar<string, string>(
				"Localization.Variable.Description",
				ResourceHelper.Get(GetType(), "Var.Localization_Variable_Description_ParamDescription"),
				GetVariableDescription,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Variable_Description_Description"));
			// The parameter's default is string.Empty, which GetVariableDescription treats like a
			// missing name and answers with null.
			locVarDescriptionParameter.ParameterInfos[0].SetDefaultValue(string.Empty);
			_SystemVariables.Add(locVarDescriptionParameter);

			var locVarCategoryParameter = new ParameterSystemVar<string, string>(
				"Localization.Variable.Category",
				ResourceHelper.Get(GetType(), "Var.Localization_Variable_Category_ParamDescription"),
				GetVariableCategory,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Variable_Category_Description"));
			// Same empty default as the description variable; GetVariableCategory then returns
			// null.
			locVarCategoryParameter.ParameterInfos[0].SetDefaultValue(string.Empty);
			_SystemVariables.Add(locVarCategoryParameter);

			var locHyperrefDescriptionParameter = new ParameterSystemVar<string>(
				"Localization.Hyperlink.Description",
				(v, c) =>
				{
					// Null when the context has no element or the element has no hyperlinks;
					// otherwise the descriptions are joined, so links described as "Spec" and
					// "Drawing" give "Spec, Drawing".
					if (CallingContextHelper.ExtractElement(c) == null || CallingContextHelper.ExtractElement(c).HyperRef.Length == 0)
						return null;
					else
						return String.Join(", ", CallingContextHelper.ExtractElement(c).HyperRef.Select(href => href.Description));
				},
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Hyperlink_Description_Description"));
			_SystemVariables.Add(locHyperrefDescriptionParameter);

			// Flagged Internal; the resource name argument goes straight to
			// ReportLocalization.GetLocalizationResource.
			var locResourceParameter = new ParameterSystemVar<string, string>(
				"Localization.Resource",
				ResourceHelper.Get(GetType(), "Var.Localization_Resource_ParamDescription"),
				(variable, context, resourceName) => ReportLocalization.GetLocalizationResource(resourceName),
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Resource_Description")) { Internal = true };
			// Empty default, so a call without an argument passes string.Empty to the resource
			// lookup.
			locResourceParameter.ParameterInfos[0].SetDefaultValue(string.Empty);
			_SystemVariables.Add(locResourceParameter);

			// This entry takes no parameter and uses the current local time; the next one, with
			// the same name, takes a datetime, and a lookup by name and parameter count picks
			// between them.
			_SystemVariables.Add(new ParameterSystemVar<int?>(
				"Localization.WeekOfYear",
				(v, c) => DateTimeTools.GetWeekOfYear(System.DateTime.Now),
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_WeekOfYear")));

			// A null argument also falls back to the current time inside GetWeekOfYear.
			_SystemVariables.Add(new ParameterSystemVar<int?, System.DateTime?>(
				"Localization.WeekOfYear",
				"datetime",
				GetWeekOfYear,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_WeekOfYear")));

			// Read from the UI culture's DateTimeFormat, captured once like the culture entries
			// below.
			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.NativeCalendarName",
				SystemVarDataType.String,
				ci.DateTimeFormat.NativeCalendarName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_NativeCalendarName")));


			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.Name",
				SystemVarDataType.String,
				ci.Name,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_Name")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.DisplayName",
				SystemVarDataType.String,
				ci.DisplayName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_DisplayName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.EnglishName",
				SystemVarDataType.String,
				ci.EnglishName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_EnglishName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.IetfLanguageTag",
				SystemVarDataType.String,
				ci.IetfLanguageTag,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_IetfLanguageTag")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.LCID",
				SystemVarDataType.String,
				ci.LCID,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_LCID")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.NativeName",
				SystemVarDataType.String,
				ci.NativeName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_NativeName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.ThreeLetterISOLanguageName",
				SystemVarDataType.String,
				ci.ThreeLetterISOLanguageName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_ThreeLetterISOLanguageName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.ThreeLetterWindowsLanguageName",
				SystemVarDataType.String,
				ci.ThreeLetterWindowsLanguageName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_ThreeLetterWindowsLanguageName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.Culture.TwoLetterISOLanguageName",
				SystemVarDataType.String,
				ci.TwoLetterISOLanguageName,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_Culture_TwoLetterISOLanguageName")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.CurrencySymbol",
				SystemVarDataType.String,
				ci.NumberFormat.CurrencySymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_CurrencySymbol")));
			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.PercentSymbol",
				SystemVarDataType.String,
				ci.NumberFormat.PercentSymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_PercentSymbol")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.PerMilleSymbol",
				SystemVarDataType.String,
				ci.NumberFormat.PerMilleSymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_PerMilleSymbol")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.NaNSymbol",
				SystemVarDataType.String,
				ci.NumberFormat.NaNSymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_NaNSymbol")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.PositiveInfinitySymbol",
				SystemVarDataType.String,
				ci.NumberFormat.PositiveInfinitySymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_PositiveInfinitySymbol")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.NegativeInfinitySymbol",
				SystemVarDataType.String,
				ci.NumberFormat.NegativeInfinitySymbol,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_NegativeInfinitySymbol")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.PositiveSign",
				SystemVarDataType.String,
				ci.NumberFormat.PositiveSign,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_PositiveSign")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.NegativeSign",
				SystemVarDataType.String,
				ci.NumberFormat.NegativeSign,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_NegativeSign")));

			// Registered as an Integer, taken from the UI culture's TextInfo.
			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.ANSICodePage",
				SystemVarDataType.Integer,
				ci.TextInfo.ANSICodePage,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_ANSICodePage")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.IsRightToLeft",
				SystemVarDataType.Integer,
				ci.TextInfo.IsRightToLeft,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_IsRightToLeft")));

			_SystemVariables.Add(new SimpleSystemVar(
				"Localization.ListSeparator",
				SystemVarDataType.String,
				ci.TextInfo.ListSeparator,
				locCat,
				ResourceHelper.Get(GetType(), "Var.Localization_ListSeparator")));
			#endregion
		}

		/// <summary>
		/// Removes every variable, including those added from ReportAttributesSystemVars; nothing
		/// in this class registers them again, so later lookups on this instance find nothing.
		/// </summary>
		public void Clear()
		{
			_SystemVariables.Clear();
		}

		/// <summary>
		/// Runs the handler only when the context yields a page, so handlers may use the page
		/// without null checks; otherwise the caller's default is returned unchanged.
		/// </summary>
		private static T CallWithPage<T>(CallingContext context, Func<Page, T> handler, T defaultIfPageIsNull)
		{
			// The context itself is dereferenced without a check, so it must not be null.
			Page p = context.ExtractPage();

			if (p != null)
				return handler(p);
			else
				return defaultIfPageIsNull;
		}

		/// <summary>
		/// Looks up one label by name starting from the element in the calling context; an unknown
		/// name yields null.
		/// </summary>
		private static object? ReferenceValue(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Value.ParamDescriptionValue", typeof(ReportSystemVars))]
			string value)
		{
			ILabelElement referencedElement = context.ExtractElement().FindLabelByName(value);
			if (referencedElement == null)
				return null;

			// For this expression calculation we have to get an updated value
			if (!referencedElement.IsValueCalculated)
				referencedElement.UpdateValue();

			// Conversion happens after the update above, so it always works on the freshly
			// calculated value.
			return ConvertValueToFormatterType(referencedElement);
		}

		/// <summary>
		/// Returns one converted entry per label that FindLabelsByName finds, in the order it
		/// returns them, and an empty array when none match.
		/// </summary>
		private static object ReferenceValues(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Value.ParamDescriptionValue", typeof(ReportSystemVars))]
			string value)
		{
			ILabelElement[] referencedElements = context.ExtractElement().FindLabelsByName(value);

			// Every label is brought up to date before any conversion starts, so the whole array
			// reflects the same calculation pass.
			foreach (ILabelElement element in referencedElements)
			{
				// For this expression calculation we have to get an updated value
				if (!element.IsValueCalculated)
					element.UpdateValue();
			}
			return referencedElements.Select(ConvertValueToFormatterType).ToArray();
		}

		/// <summary>
		/// Without a formatter the raw CalculatedValue is returned; with one, the value is
		/// converted to the formatter's SupportedType.
		/// </summary>
		private static object? ConvertValueToFormatterType(ILabelElement referencedElement)
		{
			object? value = referencedElement.CalculatedValue;
			if (referencedElement.Formatter != null)
			{
				// Conversion uses CurrentCulture, not the UI culture that the Localization
				// variables read.
				FormatInformations? formatInformations = new FormatInformations(CultureInfo.CurrentCulture, referencedElement.Formatter);

				try
				{
					// On success the converted value replaces the raw one; on failure the
					// assignment never happens and the raw value is kept.
					value = TypeTools.ConvertValue(referencedElement.CalculatedValue, referencedElement.Formatter.SupportedType, formatInformations);
				}
				catch (Exception e)
				{
					// A failed conversion is logged at info level with the label name, the raw
					// value and the target type, and does not abort the expression.
					Log.Info(string.Format("Failed to convert referenced value {0} = [{1}] to formatter data type {2}.", referencedElement.Name, referencedElement.CalculatedValue, TypeTools.GetDisplayType(referencedElement.Formatter.SupportedType)), e);
				}
			}
			return value;
		}

		/// <summary>
		/// A null date falls back to the current local time before the week is computed.
		/// </summary>
		private static int? GetWeekOfYear(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Var.Localization_WeekOfYear_ParamName", typeof(ReportSystemVars))]
			DateTime? date)
		{
			return DateTimeTools.GetWeekOfYear(date ?? System.DateTime.Now);
		}

		/// <summary>
		/// Resolves the name through the report's SystemInformation and returns the category name
		/// of the match; an empty name or an unknown variable gives null.
		/// </summary>
		private string GetVariableCategory(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Var.Localization_Variable_Category_ParamName", typeof(ReportSystemVars))]
			string variableName)
		{
			if (string.IsNullOrEmpty(variableName) == false)
			{
				SystemVar systemVar = _Report.SystemInformation.GetAnyVariable(variableName);
				if (systemVar != null)
					return systemVar.Category.Name;
			}

			return null;
		}

		/// <summary>
		/// Works like GetVariableCategory but returns the matched variable's Title.
		/// </summary>
		private string GetVariableDescription(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("Var.Localization_Variable_Description_ParamName", typeof(ReportSystemVars))]
			string variableName)
		{
			if (string.IsNullOrEmpty(variableName) == false)
			{
				SystemVar systemVar = _Report.SystemInformation.GetAnyVariable(variableName);
				if (systemVar != null)
					return systemVar.Title;
			}

			return null;
		}

		/// <summary>
		/// Adds nothing of its own; the whole resolution is done by ActiveDirectoryHelper.
		/// </summary>
		private static string ResolveActiveDirectoryName(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("ResolveActiveDirectoryName.ParameterName", typeof(ReportSystemVars))]
			string value)
		{
			return ActiveDirectoryHelper.ResolveActiveDirectoryName(value);
		}

		/// <summary>
		/// Null when the context carries no additional page information; otherwise the value stored
		/// under the given key.
		/// </summary>
		private static string? GetAdditionalPageInformation(
			SystemVar variable,
			CallingContext context,
			[I18NDescription("AdditionalInformation.ParameterName", typeof(ReportSystemVars))]
			string key)
		{
			return context.ExtractAdditionalPageInformation()?.GetValue(key);
		}


		/// <summary>
		/// Forwards to the backing collection, which decides which variables count as defaults.
		/// </summary>
		public IEnumerable<SystemVar> DefaultVariables
		{
			get { return _SystemVariables.DefaultVariables; }
		}

		/// <summary>
		/// Returns a collection of system variables with the specified name, or empty list if no variables with specified name found
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public IList<SystemVar> GetVariables(string name)
		{
			return _SystemVariables.GetVariables(name);
		}

		/// <summary>
		/// Forwards the name to the backing collection unchanged.
		/// </summary>
		public SystemVar GetAnyVariable(string name)
		{
			return _SystemVariables.GetAnyVariable(name);
		}

		/// <summary>
		/// Returns a specific system variable or null if no variable with specified name and param count found
		/// </summary>
		/// <param name="name"></param>
		/// <param name="paramCount"></param>
		/// <returns></returns>
		public SystemVar GetVariable(string name, int paramCount)
		{
			return _SystemVariables.GetVariable(name, paramCount);
		}

		/// <summary>
		/// Both enumerators walk the same backing collection, so generic and non-generic iteration
		/// see the same variables in the same order.
		/// </summary>
		public IEnumerator<SystemVar> GetEnumerator()
		{
			return _SystemVariables.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _SystemVariables.GetEnumerator();
		}
	}
}
