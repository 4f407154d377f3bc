/*
 * Registers system variables that let expressions read attributes of the report being evaluated.
 * Each evaluator gets the report attributes from the evaluation's calling context through
 * CallingContextHelper.ExtractReportAttributes, so no value is cached between evaluations. TR sits
 * in the localization category. The other variables are global and share one ReportInformation
 * subcategory. Without report attributes, variables that read a property directly evaluate to
 * null, while TR yields an empty string.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS;

public class ReportAttributesSystemVars : SystemVarCollection
{
    public ReportAttributesSystemVars()
    {
        // TR takes a string key argument and is evaluated by GetLocalizableReportInformation; the
        // ParameterDescription resource describes that argument and the Var.TR resource describes
        // the variable.
        Add(new ParameterSystemVar<string,string>("TR", ResourceHelper.Get<ReportSystemVars>("TR.ParameterDescription"), GetLocalizableReportInformation, ReportingSystemVarCategories.Localization,ResourceHelper.Get(typeof(ReportSystemVars), "Var.TR")));
            
        // The variables below all share this one category instance as their SubCategory; its order
        // is one above Documents, so Documents at 5 would give 6.
        SystemVarCategory reportInformation = new(
            "ReportInformation",
            ResourceHelper.Get<QdbResources>("ReportInformationCategory"),
            BasicSystemVarCategories.Documents.Order + 1);

        // The lambda ignores the variable argument v and reads only the context c, so a context
        // without report attributes yields null instead of throwing.
        Add(new ParameterSystemVar<string>(
            "ReportDescription",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.GetLocalizedReportDescription(),
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.ReportDescription"))
            {
                SubCategory = reportInformation
            }
        );

        // ReportName and ReportDirectory derive from the same FileName that ReportPath returns,
        // passed through PathLibrary; without report attributes PathLibrary receives null.
        Add(new ParameterSystemVar<string>(
            "ReportName",
            (v, c) => Zenlelio.WELVIREL.Globals.SystemExpressions.Lib.PathLibrary.GetFileNameWithoutExtension(CallingContextHelper.ExtractReportAttributes(c)?.FileName),
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.ReportName"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<string>(
            "ReportDisplayName",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.GetLocalizedReportDisplayName(),
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.ReportDisplayName"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<string>(
            "ReportPath",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.FileName,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.ReportPath"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<string>(
            "ReportDirectory",
            (v, c) => Zenlelio.WELVIREL.Globals.SystemExpressions.Lib.PathLibrary.GetDirectoryName(CallingContextHelper.ExtractReportAttributes(c)?.FileName),
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.ReportDirectory"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<string>(
            "Creator",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.Creator,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.Creator"))
            {
                SubCategory = reportInformation
            }
        );

        // Created and LastModified are typed DateTime? because the null-conditional access yields
        // null when the context carries no report attributes.
        Add(new ParameterSystemVar<DateTime?>(
            "Created",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.Created,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.Created"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<DateTime?>(
            "LastModified",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.LastModified,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.LastModified"))
            {
                SubCategory = reportInformation
            }
        );

        Add(new ParameterSystemVar<string>(
            "LastModifiedBy",
            (v, c) => CallingContextHelper.ExtractReportAttributes(c)?.LastModifiedBy,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.LastModifiedBy"))
            {
                SubCategory = reportInformation
            }
        );

        // Like TR, this variable takes a key argument, but it stays in the Global category under
        // the report information subcategory.
        Add(new ParameterSystemVar<string,string>(
            "Report.AdditionalInformation",
            ResourceHelper.Get<ReportSystemVars>("AdditionalInformation.ParameterDescription"),
            GetAdditionalReportInformation,
            BasicSystemVarCategories.Global,
            ResourceHelper.Get(typeof(ReportSystemVars), "Var.Report.AdditionalInformation"))
            {
                SubCategory = reportInformation
            }
        );
    }

    /// <summary>
    /// Resolves a TR key against the current report's localizable strings; the I18NDescription
    /// attribute names the resource that labels the key parameter.
    /// </summary>
    private static string GetLocalizableReportInformation(SystemVar variable, Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.CallingContext context, [PiWeb.Common.Attributes.I18NDescription("TR.ParameterName", typeof(ReportSystemVars))] string key)
    {
        var reportAttributes = CallingContextHelper.ExtractReportAttributes(context);
        // A null or empty key, or a context without report attributes, short-circuits to an empty
        // string, so GetLocalizableString is only called with a non-empty key.
        if (string.IsNullOrEmpty(key) || reportAttributes == null)
        {
            return string.Empty;
        }

        return reportAttributes.GetLocalizableString(key);
    }

    /// <summary>
    /// Unlike the TR evaluator, this passes any key, even an empty one, straight to
    /// GetAdditionalInformation, and it returns null, not an empty string, when no report
    /// attributes are found.
    /// </summary>
    private static string? GetAdditionalReportInformation(SystemVar variable, Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.CallingContext context, [PiWeb.Common.Attributes.I18NDescription("AdditionalInformation.ParameterName", typeof(ReportSystemVars))] string key)
    {
        return CallingContextHelper.ExtractReportAttributes(context)?.GetAdditionalInformation(key);
    }
}
