/*
 * Exposes the band settings of an InteractiveSelritraImageElement as read-only properties, and
 * each property reads the element again on every access. Named pen and brush styles are looked up
 * through the element's PenMagazine. The RelevantProperties names go to the facade base together
 * with the element. That list includes PenMagazine and ColorScale, which are element members,
 * alongside this class's own property names.
 */
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  internal class BandVisualization : AbstractVisualizationFacade
  {
    /// <summary>
    /// Passed to the base constructor; nameof keeps the entries in step when a listed property is
    /// renamed.
    /// </summary>
    private static readonly string[] RelevantProperties = new[]
    {
      nameof(ErrorScaling),
      nameof(PeaksVisible),
      nameof(ShowYellowRangeLimit),
      nameof(ShowRedRangeLimit),
      nameof(ValueFillMode),
      nameof(InteractiveSelritraImageElement.PenMagazine),
      nameof(ColorMode),
      nameof(InteractiveSelritraImageElement.ColorScale),
    };

    public BandVisualization(InteractiveSelritraImageElement element)
      : base(element, RelevantProperties)
    {
    }

    public ColorScale ColorScale => Element.ColorScale;

    public InteractiveSelritraImageColorMode ColorMode => Element.ColorMode;

    public QualityTrafficLightClassificationSettings QualityTrafficLightClassificationSettings => Element.QualityTrafficLightClassificationSettings;

    public double ErrorScaling => Element.ErrorScaling;

    public bool PeaksVisible => Element.PeaksVisible;

    public bool ShowRedRangeLimit => Element.ShowRedRangeLimit;

    public bool ShowYellowRangeLimit => Element.ShowYellowRangeLimit;

    public ValueFillMode ValueFillMode => Element.ValueFillMode;

    public PenStyle DefaultPeakPen => GetPenStyle("DefaultPeakPen");

    public PenStyle RedRangePeakPen => GetPenStyle("RedRangePeakPen");

    public PenStyle RedRangeLimitPen => GetPenStyle("RedRangeLimitPen");

    public PenStyle YellowRangeLimitPen => GetPenStyle("YellowRangeLimitPen");

    public PenStyle YellowRangePeakPen => GetPenStyle("YellowRangePeakPen");

    public PenStyle ConnectionLinePen => GetPenStyle("ConnectionLinePen");

    public PenStyle MeanValuePen => GetPenStyle("MeanValuePen");

    public PenStyle NominalValuePen => GetPenStyle("NominalValuePen");

    /// <summary>
    /// The lookup id differs from the property name, so renaming this property does not change
    /// which magazine entry is used.
    /// </summary>
    public BrushStyle ToleranceBandBrush => GetBrushStyle("TolerancesBrush");

    /// <summary>
    /// The id here also differs from the property name; keep the string when renaming.
    /// </summary>
    public PenStyle ToleranceBandPeakLinePen => GetPenStyle("ToleranceBarPen");

    public BrushStyle ValuesBrush => GetBrushStyle("ValuesBrush");

    /// <summary>
    /// Each call queries the element's current magazine again and nothing is cached, so a replaced
    /// magazine or style is seen on the next read.
    /// </summary>
    private PenStyle GetPenStyle(string id)
    {
      return Element.PenMagazine.GetPenStyle(id);
    }

    private BrushStyle GetBrushStyle(string id)
    {
      return Element.PenMagazine.GetBrushStyle(id);
    }
  }
}
