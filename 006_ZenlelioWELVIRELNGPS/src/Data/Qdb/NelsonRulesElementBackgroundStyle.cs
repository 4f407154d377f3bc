/*
 * Paints a label element's geometry with one of two brushes from the NelsonRulesBackgroundStyle
 * definition, depending on whether the selected Nelson rules find a violation in the element's
 * bound data. Update runs the check through the three injected services and caches the outcome in
 * _RulesViolated. Render only reads that flag, so Update must run first for the colour to match
 * current data.
 */
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals.Statistics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
  /// <summary>
  /// Element Representation for <see cref="NelsonRulesBackgroundStyle"/>
  /// </summary>
  public sealed class NelsonRulesElementBackgroundStyle : ElementBackgroundStyle<NelsonRulesBackgroundStyle,
    NelsonRulesElementBackgroundStyle>
  {
    private readonly IDataBindingService _DataBindingService;
    private readonly IMeasurementService _MeasurementService;
    private readonly ISettingsService _SettingsService;
    /// <summary>
    /// Set only by Update; stays false until then, so Render paints the normal Background before
    /// the first check.
    /// </summary>
    private bool _RulesViolated;

    /// <summary>
    /// Element Representation for <see cref="NelsonRulesBackgroundStyle"/>
    /// </summary>
    public NelsonRulesElementBackgroundStyle(IDataBindingService dataBindingService,
      IMeasurementService measurementService, ISettingsService settingsService)
    {
      _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
      _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
      _SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
    }

    /// <inheritdoc />
    public override void Update(Element.Element targetElement)
    {
      _RulesViolated = CheckForMatch(targetElement);
    }

    /// <inheritdoc />
    public override void Render(Element.Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
    {
      // Drawing is skipped only when both configured brushes equal the element's own background
      // brush.
      if (!Equals(StyleDefinition.ViolationBackground, targetElement.BackgroundBrush) ||
          !Equals(StyleDefinition.Background, targetElement.BackgroundBrush))
      {
        var nelsonStyle = _RulesViolated ? StyleDefinition.ViolationBackground : StyleDefinition.Background;
        // No pen is passed, so the element's path is filled without an outline.
        dc.DrawGeometry(nelsonStyle.CreateBrush(), pen: null, geometry: targetElement.ElementPath);
      }
    }

    private bool CheckForMatch(Element.Element targetElement)
    {
      if (targetElement == null)
      {
        throw new ArgumentNullException(nameof(targetElement));
      }

      // Only the rules selected in the style definition's Rules are checked.
      var result = StatisticCalculationHelper.CalculateNelsonRules(_DataBindingService, _MeasurementService,
        _SettingsService, StyleDefinition.Rules, targetElement);

      // Any entry in the result is enough to switch the element to ViolationBackground.
      return result.Count > 0;
    }
  }
}
