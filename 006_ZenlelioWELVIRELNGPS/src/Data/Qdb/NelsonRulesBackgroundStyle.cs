using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
  /// <summary>
  /// This Representation will colorize all Labels if one or more NelsonRules signal a violation.
  /// The user can decide which NelsonRules shall be checked for Violation.
  /// </summary>
  [Browsable(true)]
  public sealed class NelsonRulesBackgroundStyle :
    BackgroundStyle<NelsonRulesBackgroundStyle, NelsonRulesElementBackgroundStyle>
  {
    private static readonly NelsonRuleType[] AllRules = Enum.GetValues(typeof(NelsonRuleType)).
      Cast<NelsonRuleType>().ToArray();

    private static readonly BrushStyle DefaultBackground = new BrushStyle(Colors.Green, 1d);
    private static readonly BrushStyle DefaultViolationBackground = new BrushStyle(Colors.Red, 1d);
    /// <summary>
    /// A new style checks every rule until the user deselects some.
    /// </summary>
    private ISet<NelsonRuleType> _Rules = new HashSet<NelsonRuleType>(AllRules);
    private BrushStyle _Background = DefaultBackground;
    private BrushStyle _ViolationBackground = DefaultViolationBackground;
		
    /// <summary>
    /// Update Request Measurement Data Type
    /// </summary>
    public override MeasurementDataType UpdateRequestMeasurementDataType => MeasurementDataType.MeasurementValues;

    /// <inheritdoc />
    public override string Name => ResourceHelper.Get(typeof(NelsonRulesBackgroundStyle), nameof(Name));

    /// <summary>
    /// Background Color to Use if no NelsonRule signals a Violation
    /// </summary>
    [Style(false)]
    [I18NName(propertyName: "Prop.Background", completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NDescription(propertyName: nameof(Background), completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NCategory(propertyName: "Appearance", completeTypeName: typeof(WellKnownCategories))]
    [EditorProperty(Position = 1)]
    public Element.BrushStyle Background
    {
      get => _Background;
      set
      {
        if (Equals(value, _Background))
        {
          return;
        }

        // A null value falls back to the default color, so the property never holds null.
        _Background = value ?? DefaultBackground;
        OnChanged(nameof(Background));
      }
    }

    /// <summary>
    /// Background Color to Use if one or more NelsonRules signal a Violation
    /// </summary>
    [Style(false)]
    [I18NName(propertyName: "Prop.ViolationBackground", completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NDescription(propertyName: nameof(ViolationBackground), completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NCategory(propertyName: "Appearance", completeTypeName: typeof(WellKnownCategories))]
    [EditorProperty(Position = 2)]
    public Element.BrushStyle ViolationBackground
    {
      get => _ViolationBackground;
      set
      {
        if (Equals(value, _ViolationBackground))
        {
          return;
        }

        // A null value falls back to the default violation color.
        _ViolationBackground = value ?? DefaultViolationBackground;
        OnChanged(nameof(ViolationBackground));
      }
    }

    /// <summary>
    /// NelsonRules to check for violation. Only violated rules constitute a color change.
    /// </summary>
    [I18NName(propertyName: "Prop.Rules", completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NDescription(propertyName: nameof(Rules), completeTypeName: typeof(NelsonRulesBackgroundStyle))]
    [I18NCategory(propertyName: "General", completeTypeName: typeof(WellKnownCategories))]
    [EditorProperty(Position = 1, PresenterType = typeof(NelsonRulesPropertyViewModel))]
    public NelsonRuleType[] Rules
    {
      // Returns a copy, so callers cannot change the stored set through the array.
      get => _Rules.ToArray();
      set
      {
        // A null assignment clears the selection, and raises a change only if rules were selected
        // before.
        if (value == null && _Rules.Count > 0)
        {
          _Rules = new HashSet<NelsonRuleType>();
          OnChanged(nameof(Rules));
        }
        else if (value != null && !_Rules.SetEquals(value))
        {
          _Rules = new HashSet<NelsonRuleType>(value);
          OnChanged(nameof(Rules));
        }
      }
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      return obj is NelsonRulesBackgroundStyle nelson &&
             Equals(_Background, nelson._Background) &&
             Equals(_ViolationBackground, nelson._ViolationBackground) &&
             _Rules.SetEquals(nelson._Rules);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // Combines only the normal background and the rule count, so styles that Equals treats as
      // equal always hash alike.
      return (_Background?.GetHashCode() ?? 0) ^ _Rules.Count;
    }

    /// <inheritdoc />
    public override void Serialize(IWritableNode node)
    {
      // A background equal to its default is not written; on reading, the missing node leaves
      // the default from BeginDeserialization in place.
      if (_Background != null && !_Background.Equals(DefaultBackground))
      {
        node.PushNode("BackgroundRes");
        node.WriteResource(resource: _Background);
        node.PopNode();
      }

      // The violation color is written only when it differs from its default; on reading, the
      // missing node leaves the default from BeginDeserialization in place.
      if (_ViolationBackground != null && !_ViolationBackground.Equals(DefaultViolationBackground))
      {
        node.PushNode("ViolationBackgroundRes");
        node.WriteResource(resource: _ViolationBackground);
        node.PopNode();
      }

      // Rules are joined with ", ", so parsing has to cope with the space that follows each comma.
      node.WriteStringElement("Rules", string.Join(", ", _Rules.Select(r => r.ToString())));
    }

    /// <inheritdoc />
    public override bool Deserialize(IReadableNode node)
    {
      switch (node.Name)
      {
        case "BackgroundRes":
          _Background = node.ReadResource<BrushStyle>();
          return true;
        case "ViolationBackgroundRes":
          _ViolationBackground = node.ReadResource<BrushStyle>();
          return true;
        case "Rules":
          // Intersects with the set reset in BeginDeserialization, so only names in the saved list
          // stay selected; an empty element reads back as an empty selection.
          _Rules.IntersectWith(node.ReadStringElement().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Zenlelio.WELVIREL.PiWeb.Common.Enum.EnumParser<NelsonRuleType>.
            Parse));
          return true;
        default:
          return false;
      }
    }

    /// <inheritdoc />
    public override void BeginDeserialization(Version version)
    {
      base.BeginDeserialization(version);
      // Resets every field to its constructor default, so nodes missing from the saved layout keep
      // the defaults and not values left from an earlier load.
      _Background = DefaultBackground;
      _ViolationBackground = DefaultViolationBackground;
      _Rules = new HashSet<NelsonRuleType>(AllRules);
    }
  }
}
