/*
 * Formats DateTime values as label text and parses label text back into DateTime values, driven by
 * the DateFormat string. It uses a date format info taken from the thread's current culture when
 * the instance is created. The special value "CW" shows the calendar week through a localized
 * resource and, on parsing, reads a trailing number as a week of the current year. Any other
 * non-empty value is passed to DateTime.ToString, and an empty value falls back to the culture's
 * default rendering. DateFormat is stored as its own element after the conditions handled by
 * LabelDataFormatter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting
{
[Browsable(true)]
public class DateLabelDataFormatter : LabelDataFormatter
{
    public override SystemVarDataType SupportedType => SystemVarDataType.DateTime;

    public override string Name => ResourceHelper.Get(typeof(LabelDataFormatter), "DateFormatter");

    /// <summary>
    /// Read once per instance, so a later change of CurrentCulture does not affect an existing
    /// formatter. Equals compares this object by reference.
    /// </summary>
    private DateTimeFormatInfo FormatInfo { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat;

    /// <summary>
    /// Defaults to the standard "G" pattern (general date, long time); "CW" is not a .NET format
    /// and is handled separately below.
    /// </summary>
    [I18NName("Prop.DateFormat", typeof(LabelDataFormatter))]
    [I18NDescription("DateFormat", typeof(LabelDataFormatter))]
    [EditorProperty(PresenterType = typeof(DateFormatPropertyViewModel))]
    public string DateFormat { get; set; } = "G";
        
        
    /// <summary>
    /// Returns null for anything that is not a boxed DateTime, including null.
    /// </summary>
    public override string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        if (value is System.DateTime)
        {
            System.DateTime dateTimeValue = (System.DateTime) value;
            try
            {
                // An empty DateFormat falls through to ToString with only the format info, which
                // gives the culture's default pattern.
                if (DateFormat.Length > 0)
                {
                    if (DateFormat == "CW")
                    {
                        // The week number from DateTimeTools is inserted into the "CalendarWeek"
                        // resource text; the year is not part of the output.
                        return ResourceHelper.Format<LabelDataFormatter>("CalendarWeek", DateTimeTools.GetWeekOfYear(dateTimeValue));
                    }
                    else
                    {
                        return dateTimeValue.ToString(DateFormat, FormatInfo);
                    }
                    
                }
                else
                    return dateTimeValue.ToString(FormatInfo);
            }
            catch (FormatException)
            {
                // Do nothing. Any invalid values are covered through empty return below
            }
        }

        // This null covers both a value of the wrong type and a format string rejected with
        // FormatException.
        return null;
    }

    /// <summary>
    /// A null input yields null; other parse failures throw, and TryParse in the base class turns
    /// them into null.
    /// </summary>
    public override object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        if (value == null) return null;
        if (DateFormat.Length > 0)
        {
            if (DateFormat == "CW")
            {
                var nr = value.GetTrailingNumber(provider);
                // The week is always resolved in the year taken from the clock at parse time, so
                // the same text maps to different dates in different years; a week whose first day
                // the helper places outside this year is rejected.
                var firstDayOfWeek = DateTimeTools.FirstDateOfWeekISO8601(System.DateTime.Now.Year, nr);
                if (firstDayOfWeek.Year != System.DateTime.Now.Year)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return firstDayOfWeek;    
            }
            else
            {
                    
                return System.DateTime.Parse(value, FormatInfo);
            }
        }
            return DateTime.Parse(value, FormatInfo);
    }
        
        
    public override bool Equals(object obj)
    {
        var other = obj as DateLabelDataFormatter;
        // FormatInfo is compared by reference, so two formatters created under different cultures
        // are unequal even when DateFormat matches.
        return other != null && other.DateFormat == DateFormat && (other.FormatInfo == FormatInfo) && base.Equals(other);
    }

    public override int GetHashCode()
    {
        // Combines the same fields that Equals compares, so equal formatters produce equal hashes.
        return base.GetHashCode() ^ (DateFormat.GetHashCode()) ^ (FormatInfo.GetHashCode());
    }

    public override void Serialize(IWritableNode node)
    {
        base.Serialize(node);
        node.WriteStringElement("DateFormat", DateFormat);
    }

    /// <summary>
    /// The base class gets the first chance to claim the node ("Conditions"); returning false tells
    /// the caller the element is not handled here.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
        if (base.Deserialize(node)) return true;
        switch (node.Name)
        {
            case "DateFormat":
                DateFormat = node.ReadStringElement();
                return true;
            default:
                return false;
        }
    }
}
}
