/*
 * Base class for label formatters. It keeps an ordered list of conditions that restyle a label and
 * declares the parse and format pair that subclasses implement. TryFormat and TryParse wrap that
 * pair and turn common conversion exceptions into null. ApplyStyle starts from the label's current
 * font and background, and every matching condition, in list order, overwrites only the properties
 * it targets, so later conditions win. Serialization writes a "Conditions" node only when
 * conditions exist. Subclasses call the base Serialize and Deserialize first and then handle their
 * own elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Formatting
{
[EditorProperty(PresenterType = typeof(LabelDataFormatterPropertyViewModel), EntryType = EditorPropertyEntryType.Head, RefreshEditorOnChange = true)]
[ResourceSerializable(typeof(LabelDataFormatter), typeof(LabelDataFormatterSerializer))]
#pragma warning disable 660, 661
public abstract class LabelDataFormatter : IDisplayTextFormater, ISerializable
#pragma warning restore 660, 661
{
    /// <summary>
    /// Never handed out directly. The Conditions getter returns a copy, and the setter replaces the
    /// contents.
    /// </summary>
    private readonly List<LabelDataCondition> _Conditions = new List<LabelDataCondition>();
    public abstract string Name { get; }
    public abstract SystemVarDataType SupportedType { get; }
    public bool AppliesStyle => _Conditions.Count > 0;
    /// <summary>
    /// One condition that needs repainting is enough to make the whole formatter update on paint.
    /// </summary>
    public bool UpdateOnPaint => _Conditions.Any(c => c.UpdateOnPaint);

    public LabelDataCondition[] Conditions
    {
        get
        {
            // Returns a new array, so changing the result does not change the formatter.
            return _Conditions.ToArray();
        }

        set
        {
            // Assigning null clears all conditions instead of throwing.
            _Conditions.Clear();
            if (value != null)
                _Conditions.AddRange(value);
        }
    }

    protected LabelDataFormatter()
    {
    }

    public abstract object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env);
    public abstract string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env);
    public ConditionTargetFormat ApplyStyle(object value, ILabelElement label, FormatInformations culture)
    {
        // With no conditions the result is null, not a copy of the label's current style.
        if (!AppliesStyle)
            return null;

        //caution: cast removes readonly
        var resultFormat = new ConditionTargetFormat
        {
            ResultingFont = label.Font,
            ResultingBackground = label.BackgroundBrush,
            ResultingBackgroundStyle = label.BackgroundStyle as PictureBackgroundStyle ?? new PictureBackgroundStyle()
        };

        // The label must be an Element. Any other implementation throws InvalidCastException here,
        // outside the per-condition catch.
        Element element = (Element) label;
        //overwrite previous conditions
        foreach (var condition in _Conditions)
            ApplyStyleForCondition(condition, value, culture, element, resultFormat);

        return resultFormat;
    }

    /// <summary>
    /// A condition is skipped without error when the value can't be converted to its type, when it
    /// doesn't match, or when it throws one of the caught exception types. Changes made by earlier
    /// conditions stay.
    /// </summary>
    private static void ApplyStyleForCondition(LabelDataCondition condition, object value, FormatInformations culture,
        Element label, ConditionTargetFormat resultFormat)
    {
        try
        {
            object convertedValue;
            if (!TypeTools.TryConvertValue(value, condition.SupportedType, culture, out convertedValue) || !condition.Matches(label, convertedValue))
                return;

            // Only properties named in the condition's target are copied. For example, if A sets
            // Font and then B sets Font and BackgroundBrush, the result has B's font and brush.
            if (condition.TargetFormat.Properties.Contains("BackgroundBrush"))
                resultFormat.ResultingBackground = condition.TargetFormat.ResultingBackground;

            if (condition.TargetFormat.Properties.Contains("Font"))
                resultFormat.ResultingFont = condition.TargetFormat.ResultingFont;

            if (condition.TargetFormat.Properties.Contains("BackgroundStyle"))
                resultFormat.ResultingBackgroundStyle = condition.TargetFormat.ResultingBackgroundStyle;

            // Records which properties any matching condition has overridden; in the example above
            // the set is Font and BackgroundBrush.
            resultFormat.Properties.UnionWith(condition.TargetFormat.Properties);
        }
        catch (InvalidCastException)
        {
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
    }

    public override string ToString()
    {
        return Name;
    }

    public override int GetHashCode()
    {
        // Uses only the condition count, which equal formatters always share; subclasses XOR in
        // their own fields.
        return (_Conditions?.Count ?? 0);
    }

    public override bool Equals(object obj)
    {
        var other = obj as LabelDataFormatter;
        // The exact runtime type must match, so formatters of different subclasses are never
        // equal, even with the same conditions.
        if (other == null || other.GetType() != GetType() || _Conditions.Count != other._Conditions.Count)
        {
            return false;
        }
        for (var pos = 0; pos < _Conditions.Count; pos++)
        {
            if (!_Conditions[pos].Equals(other._Conditions[pos]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns null on the four caught exception types; any other exception propagates to the
    /// caller.
    /// </summary>
    public string TryFormat(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        string result = null;
        try
        {
            result = FormatValue(value, provider, env);
        }
        catch (InvalidCastException)
        {
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
        return result;
    }

    /// <summary>
    /// ArgumentException also covers ArgumentNullException from Double.Parse(null) and the
    /// ArgumentOutOfRangeException thrown for an unknown calendar week, so both give null.
    /// </summary>
    public object TryParse(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
    {
        object result = null;
        try
        {
            result = ParseValue(value, provider, env);
        }
        catch (InvalidCastException)
        {
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
        return result;
    }

    public virtual void Serialize(IWritableNode node)
    {
        // No node is written for an empty list, so a formatter without conditions only writes the
        // elements of its subclass.
        if (_Conditions.Count == 0)
            return;

        node.PushNode("Conditions");
        foreach (var condition in _Conditions)
        {
            node.PushNode("LabelDataCondition");
            // The type info lets Deserialize recreate the concrete condition class.
            node.WriteTypeInfo(condition);
            condition.Serialize(node);
            node.PopNode();
        }
        node.PopNode();
    }

    public virtual bool Deserialize(IReadableNode node)
    {
        if (node.Name != "Conditions")
            return false;

        // Conditions that are read are appended to any already present in the list.
        foreach (var childNode in node.ReadNodes())
        {
            var condition = (LabelDataCondition)childNode.CreateObjectFromTypeInfo();
            childNode.Deserialize(condition);
            _Conditions.Add(condition);
        }

        return true;
    }
}
}
