/*
 * Lists the audit function grouping options; with FunctionGroup, the trend tooltip shows a table
 * of per-group averages.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit;

using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

[ReviewTargetVersion("4.0.0.0")]
[TypeConverter(typeof(LocalizableEnumConverter))]
public enum AuditFunctionGroupingType
{
    None,
    FunctionGroup,
    Part
}
