/*
 * Formats double values as label text and parses text back to doubles in one of two modes chosen
 * by UseSettings. With UseSettings on, a UnitConverter built from the environment's unit and
 * precision handles the value: angle units go through degree-minute-second text, and lengths are
 * converted and printed at the decimal precision. With it off, the stored format string applies;
 * "SG" means radians shown as degrees, minutes and seconds, and parsing "P" strips the percent
 * symbol and divides by 100. A static format string, shared by every instance, is cached and
 * rebuilt only when the global decimal precision changes. FormatString and UseSettings are written
 * after the conditions of the base class.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting
{
[Browsable(true)]
public class FloatLabelDataFormatter : LabelDataFormatter
{
    /// <summary>
    /// Defaults to the standard "N" number format. It keeps its value while UseSettings is on, so
    /// switching the flag off restores it.
    /// </summary>
    private string _FormatString = "N";

    // Used to remember last precision on which _SettingsFormatString is build - regenerate if changed
    private static string _SettingsFormatString = string.Empty;
    /// <summary>
    /// Starts at -1 so that the first read of SettingsFormatString always builds the string. Both
    /// cache fields are static and shared by all instances.
    /// </summary>
    private static int _SettingsFormatPrecision = -1;

    public override string Name => ResourceHelper.Get(typeof(LabelDataFormatter), "FloatFormatter");

    public override SystemVarDataType SupportedType => SystemVarDataType.Double;

    [I18NName("Prop.NumberFormat", typeof(LabelDataFormatter))]
    [I18NDescription("NumberFormat", typeof(LabelDataFormatter))]
    [EditorProperty(PresenterType = typeof(NumberFormatPropertyViewModel))]
    public string FormatString
    {
        get
        {
            // While UseSettings is on, the getter returns the precision-derived string and ignores
            // _FormatString, but the setter still writes _FormatString.
            return UseSettings ? SettingsFormatString : _FormatString;
        }

        set
        {
            _FormatString = value;
        }
    }

    public bool UseSettings { get; set; } = false;

    private static string SettingsFormatString
    {
        get
        {
            // Rebuilds only when the global precision differs from the cached one. For example, a
            // change from 3 to 4 rebuilds on the next read, and later reads at 4 reuse the string.
            if (_SettingsFormatPrecision != GlobalSettings.Settings.DecimalPrecision)
            {
                _SettingsFormatString = DecimalPrecisionProvider.PrecisionToFormatString((ushort)GlobalSettings.Settings.DecimalPrecision, true);
                _SettingsFormatPrecision = GlobalSettings.Settings.DecimalPrecision;
            }
            return _SettingsFormatString;
        }
    }

    /// <summary>
    /// Returns null for anything that is not a boxed double; a boxed int or float does not qualify.
    /// </summary>
    public override string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        double dblValue;
        if (!(value is double))
            return null;

        dblValue = (double)value;

        if (UseSettings)
        {
            // Uses the environment's precision when env and its DecimalPrecision are set, and
            // otherwise the global setting, narrowed to UInt16.
            var converter = new UnitConverter(env?.Unit, (UInt16)(env?.DecimalPrecision ?? GlobalSettings.Settings.DecimalPrecision));

            if (converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDecimalDegree ||
                converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond ||
                converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsRadian)
            {
                // Any of the three angle units is formatted by the converter as an angle, and the
                // value is not converted as a length.
                return converter.FormatValueAsAngle(dblValue, false, provider);
            }
            // Lengths are converted to the target unit first and then rounded to the precision by
            // FormatToPrecision.
            dblValue = converter.ConvertLengthValue(dblValue);
            return FormatToPrecision(dblValue, provider, env);
        }

        // This check is an exact, case-sensitive match, while ParseValue accepts "SG" in any case.
        if (FormatString == "SG")
        {
            return FormatRadianToDegreeMinuteSecond(dblValue);
        }

        // An invalid format string throws FormatException here, which TryFormat turns into null.
        return dblValue.ToString(FormatString, provider);
    }

    public override object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        if (UseSettings)
        {
            var converter = new UnitConverter(env?.Unit, (UInt16)(env?.DecimalPrecision ?? GlobalSettings.Settings.DecimalPrecision));

            if (converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDecimalDegree ||
                converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsDegreeMinuteSecond ||
                converter.TypeOfSourceUnit == TypeOfMeasureUnit.AngleAsRadian)
            {
                // The angle text is parsed into radians directly, without passing through the
                // converter.
                return ParseDegreeToDegreeMinuteSecond(value, provider);
            }
            var dblValue = Double.Parse(value, provider);
            // Reverses the length conversion done in FormatValue, so the parsed number returns to
            // the source unit.
            return converter.ConvertLengthValueBack(dblValue);
        }

        if (string.Equals(FormatString, "SG", StringComparison.OrdinalIgnoreCase))
        {
            return ParseDegreeToDegreeMinuteSecond(value, provider);
        }

        if (string.Equals(FormatString, "P", StringComparison.OrdinalIgnoreCase))
        {
            // The culture's percent symbol is removed before parsing. For example, "12.5 %"
            // becomes "12.5 ", which parses as 12.5 and is multiplied by 0.01 to give 0.125, the
            // inverse of the "P" output.
            var percentValue = value.Replace(NumberFormatInfo.GetInstance(provider).PercentSymbol, "");
            return Double.Parse(percentValue, provider) * 0.01;
        }

        return Double.Parse(value, provider);
    }


    public override bool Equals(object obj)
    {
        var other = obj as FloatLabelDataFormatter;
        // Compares the stored _FormatString, not the getter, so the global precision never affects
        // equality.
        return other != null && other._FormatString == _FormatString && other.UseSettings == UseSettings && base.Equals(other);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() ^ (_FormatString.GetHashCode()) ^ (UseSettings.GetHashCode());
    }

    public static string FormatRadianToDegreeMinuteSecond(double radianValue)
    {
        // Converts to degrees before splitting. For example, π/2 becomes 90 degrees, shown as 90°
        // 0' 0".
        return FormatDecimalDegreeToDegreeMinuteSecond(radianValue * 180.0 / Math.PI);
    }

    private static string FormatToPrecision(double value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        // A precision set on the environment takes priority; otherwise the cached global format
        // string is used.
        string formatString = (env == null || env.DecimalPrecision == null) ? SettingsFormatString : DecimalPrecisionProvider.PrecisionToFormatString((UInt16)env.DecimalPrecision);
        return value.ToString(formatString, provider);
    }

    private static string FormatDecimalDegreeToDegreeMinuteSecond(double value)
    {
        // Rounding to whole seconds first lets the carry flow into minutes and degrees: 10.5
        // degrees gives 37800 s, so d=10, m=30, s=0. Because C# division truncates toward zero, a
        // negative angle shows the sign on every part, for example -10° -30' 0".
        int seconds = (int) Math.Round(value * 3600.0);
        int d = seconds / 3600;
        int m = (seconds / 60) % 60;
        int s = seconds % 60;

        return new StringBuilder().Append(d).Append("° ").Append(m).Append("\' ").Append(s).Append("\"").ToString();
    }

    private static double ParseDegreeToDegreeMinuteSecond(string value, IFormatProvider provider)
    {
        var result = 0.0;

        // The lookbehind splits after each °, ' or " while keeping the mark on its piece. For
        // example, 10° 30' 0" gives "10°", " 30'", " 0\"" and an empty tail.
        var tokens = Regex.Split(value, @"(?<=[°'""])");
        var parsed = false;
        foreach (var token in tokens)
        {
            if (token.Length == 0)
            {
                continue;
            }

            // Each piece is scaled by its last character. Pieces that do not end in a mark add
            // nothing.
            switch (token[token.Length - 1])
            {
                case '\'':
                    result += double.Parse(
                                  token.Trim(new char[] { '\'', ' ' }),
                                  NumberStyles.Float,
                                  provider
                              ) / 60.0;
                    parsed = true;
                    break;
                case '"':
                    result += double.Parse(
                                  token.Trim('"', ' '),
                                  NumberStyles.Float,
                                  provider
                              ) / 3600.0;
                    parsed = true;
                    break;
                case '°':
                    result += double.Parse(
                                  token.Trim('°', ' '),
                                  NumberStyles.Float,
                                  provider
                              );
                    parsed = true;
                    break;
            }
        }
        // Text without any mark is read as plain decimal degrees, so "90" gives π/2.
        if (!parsed)
        {
            result = double.Parse(value, NumberStyles.Float, provider);
        }

        // The sum is in degrees. For example, 10 + 30/60 + 0/3600 = 10.5 becomes about 0.18326
        // radians.
        return result * Math.PI / 180.0;
    }


    public override void Serialize(IWritableNode node)
    {
        base.Serialize(node);
        node.WriteStringElement("FormatString", FormatString);
        node.WriteBooleanElement("UseSettings", UseSettings);
    }

    /// <summary>
    /// FormatString is written to the backing field directly, so UseSettings can be read before or
    /// after it in any order.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
        if (base.Deserialize(node)) return true;
        switch (node.Name)
        {
            case "FormatString":
                _FormatString = node.ReadStringElement();
                return true;
            case "UseSettings":
                UseSettings = node.ReadBooleanElement();
                return true;
            default:
                return false;
        }
    }
}
}
