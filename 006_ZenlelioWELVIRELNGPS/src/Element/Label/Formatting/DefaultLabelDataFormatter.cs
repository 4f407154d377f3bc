/*
 * Acts as the formatter for values of type Other without changing them. Formatting always returns
 * null, and parsing returns the input string unchanged. Conditions and serialization come
 * unchanged from LabelDataFormatter.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting
{
[Browsable(true)]
public class DefaultLabelDataFormatter : LabelDataFormatter
{
    public override string Name => ResourceHelper.Get(typeof(LabelDataFormatter), "NoFormatter");

    public override SystemVarDataType SupportedType => SystemVarDataType.Other;

    public override string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        return null;
    }
        
    public override object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        // No conversion is done; a null input comes back as null.
        return value;
    }
}
}
