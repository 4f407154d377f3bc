/*
 * Chooses the reference for deviations: the nominal value or the middle of the tolerance.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum DeviationReferenceValue
    {
        NominalValue,
        MiddleOfTolerance
    }
}
