/*
 * Lists the comparison operators for conditions: equality, ordering, set membership, Like,
 * emptiness checks, and Before and After; a type converter attribute attaches
 * LocalizableEnumConverter to the enum.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System.ComponentModel;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// Operations as string comparisons
    /// </summary>
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum Operation
    {
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        In,
        NotIn,
        Like,
        IsEmpty,
        IsNotEmpty,
        Before,
        After
    }
}
