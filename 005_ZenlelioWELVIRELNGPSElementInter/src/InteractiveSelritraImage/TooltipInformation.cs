/*
 * Describes what one characteristic tooltip shows: an optional value, the inspection plan entity
 * and an optional measurement. Static helpers build the labelled tooltip values. Each label is
 * looked up in localized resources under the name of a private enum member.
 */
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  /// <summary>
  /// Information to show on single characteristic tooltip.
  /// </summary>
  public sealed class TooltipInformation
  {
    /// <summary>
    /// Delegates with a null value, so the tooltip carries only the entity and, if given, the
    /// measurement.
    /// </summary>
    public TooltipInformation( IInspectionPlanEntity entity, MeasurementDataItem measurement = null ) : this( (ITooltipValue) null, entity, measurement )
    {
    }

    public TooltipInformation( ITooltipValue value, IInspectionPlanEntity entity, MeasurementDataItem measurement = null )
    {
      Value = value;
      Entity = entity;
      Measurement = measurement;
    }

    public ITooltipValue Value { get; }

    public MeasurementDataItem Measurement { get; }

    public IInspectionPlanEntity Entity { get; }
  }

  internal static class TooltipInformationValue
  {
    internal static ITooltipValue MeanValue( double? value, int? decimals )
    {
      // Only the mean value carries a number. Its value and decimal count may be null, and the
      // extended numeric formatter formats it; the other helpers return text-only values.
      return new NumericTooltipValue( GetText( TooltipInformationValueType.MeanValue ), value, decimals, new ExtendedNumericTooltipValueFormatter() );
    }

    internal static ITooltipValue MinimumValue()
    {
      return new LiteralTooltipValue( GetText( TooltipInformationValueType.MinimumValue ) );
    }

    internal static ITooltipValue MaximumValue()
    {
      return new LiteralTooltipValue( GetText( TooltipInformationValueType.MaximumValue ) );
    }

    internal static ITooltipValue MaximumToleranceUsage()
    {
      return new LiteralTooltipValue( GetText( TooltipInformationValueType.MaximumToleranceUsage ) );
    }

    /// <summary>
    /// The enum member's name is the resource key, so MeanValue looks up "MeanValue". Renaming a
    /// member changes which resource string is found.
    /// </summary>
    private static string GetText( TooltipInformationValueType type )
    {
      return ResourceHelper.Get<TooltipInformation>( type.ToString() );
    }

    private enum TooltipInformationValueType
    {
      MeanValue,
      MinimumValue,
      MaximumValue,
      MaximumToleranceUsage
    }
  }
}
