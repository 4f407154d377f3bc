/*
 * Exposes the cylinder settings of an InteractiveSelritraImageElement, converting double values to
 * float, and resolves auto height scaling through a delegate supplied by the caller. Each property
 * reads the element on access. The delegate runs again on every read of HeightScaling or
 * GlassTubeHeight.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  internal class CylinderVisualization : AbstractVisualizationFacade
  {
    private static readonly string[] RelevantProperties = new[]
    {
      nameof(Radius),
      nameof(ColorMode),
      nameof(HeightScaling),
      nameof(ShowGlassTubes),
      nameof(AutoFlipCylinders),
      nameof(InteractiveSelritraImageElement.ColorScale),
    };

    /// <summary>
    /// Required; the constructor throws on null, so the auto branches always have a delegate to
    /// call.
    /// </summary>
    private readonly Func<float> _CalculateAutoScaling;

    public CylinderVisualization(InteractiveSelritraImageElement element, Func<float> calculateAutoScaling)
      : base(element, RelevantProperties)
    {
      if (calculateAutoScaling == null)
        throw new ArgumentNullException(nameof(calculateAutoScaling));

      _CalculateAutoScaling = calculateAutoScaling;
    }

    public float Radius => (float)Element.Radius;

    public ColorScale ColorScale => Element.ColorScale;

    public InteractiveSelritraImageColorMode ColorMode => Element.ColorMode;

    public float HeightScaling => (Element.HeightScaling.Auto) ? _CalculateAutoScaling() : (float)Element.HeightScaling.Factor;

    public bool AutoFlipCylinders => Element.AutoFlipCylinders;

    public bool ShowGlassTubes => Element.ShowGlassTubes;

    /// <summary>
    /// In manual mode the tube is 20 units per factor, so Factor 1.5 gives 30. In auto mode the
    /// height is the delegate's value, without the factor of 20.
    /// </summary>
    public float GlassTubeHeight => Element.HeightScaling.Auto ? _CalculateAutoScaling() : (float)(20.0 * Element.HeightScaling.Factor);
  }
}
