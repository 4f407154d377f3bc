/*
 * Builds sigma-based colour scales for deviation display. CreateSigmaColorScale picks a stop table
 * by ColorScheme, and the chosen helper picks continuous or discrete stops by ColorDistribution.
 * The stops are then wrapped in a ColorScale with gray as its invalid colour. Every table has
 * eleven stops at whole multiples of sigma, from +5σ down to −5σ, so the width of the scale
 * depends on sigma alone. An unknown value in either switch raises ArgumentOutOfRangeException.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis {
  using System;
  using Zenlelio.WELVIREL.PiWeb.MeshModel;
  using Zenlelio.WELVIREL.PiWeb.Meshmodels;
  using Color = System.Windows.Media.Color;
  internal static class ColorScaleFactory {
    /// <summary>
    /// sigma sets the spacing of the stops: for sigma 0.2 the stops lie at 1.0, 0.8, … , 0, … ,
    /// −1.0. With sigma 0, all eleven stops share the value 0.
    /// </summary>
    public static ColorScale CreateSigmaColorScale(float sigma, string name, ColorScheme scheme, ColorDistribution distribution) {
      ColorScaleEntry[] colorStops;
      switch (scheme) {
        case ColorScheme.RedGreenRed:
          colorStops = GetRedGreenRedColorStops(sigma, distribution);
          break;

        case ColorScheme.RedGreenBlue:
          colorStops = GetRedGreenBlueColorStops(sigma, distribution);
          break;

        default:
          // Reached only for values outside the two declared schemes, such as an integer cast to
          // ColorScheme.
          throw new ArgumentOutOfRangeException("scheme", scheme, "Unknown color scheme.");
      }

      // The second argument is the scale's invalid colour; AdjustColorScaleToUnit passes
      // InvalidColor in this slot. No interpolation is passed here.
      return new ColorScale(name, System.Windows.Media.Colors.Gray.ToMeshColor(), colorStops);
    }


    /// <summary>
    /// Negative deviations run from green through cyan and blue to purple, and positive ones run
    /// through yellow and orange to red.
    /// </summary>
    private static ColorScaleEntry[] GetRedGreenBlueColorStops(float sigma, ColorDistribution distribution) {
      switch (distribution) {
        case ColorDistribution.Continuous:
          // Each stop has one colour. The three green stops at +σ, 0 and −σ keep the whole band
          // from −σ to +σ green.
          return new[] {
            new ColorScaleEntry(5 * sigma, Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(4 * sigma, Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(3 * sigma, Color.FromRgb(235, 123, 0)),
            new ColorScaleEntry(2 * sigma, Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(1 * sigma, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(0, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(-1 * sigma, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(-2 * sigma, Color.FromRgb(0, 235, 244)),
            new ColorScaleEntry(-3 * sigma, Color.FromRgb(2, 159, 246)),
            new ColorScaleEntry(-4 * sigma, Color.FromRgb(0, 0, 246)),
            new ColorScaleEntry(-5 * sigma, Color.FromRgb(141, 82, 171))
          };
        case ColorDistribution.Discrete:
          // Each stop has two colours: leftColor for the side below its value and rightColor for
          // the side above. Adjacent stops agree on the band between them. For example, 5σ's
          // leftColor and 4σ's rightColor are both 191,0,0, so values between 4σ and 5σ get one
          // flat colour.
          return new[] {
            new ColorScaleEntry(value: 5 * sigma, leftColor: Color.FromRgb(191, 0, 0), rightColor: Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(value: 4 * sigma, leftColor: Color.FromRgb(238, 5, 1), rightColor: Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(value: 3 * sigma, leftColor: Color.FromRgb(235, 123, 0), rightColor: Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(value: 2 * sigma, leftColor: Color.FromRgb(255, 253, 0), rightColor: Color.FromRgb(235, 123, 0)),
            new ColorScaleEntry(value: 1 * sigma, leftColor: Color.FromRgb(0, 199, 0), rightColor: Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(value: 0, leftColor: Color.FromRgb(0, 199, 0), rightColor: Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(value: -1 * sigma, leftColor: Color.FromRgb(0, 235, 244), rightColor: Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(value: -2 * sigma, leftColor: Color.FromRgb(2, 159, 246), rightColor: Color.FromRgb(0, 235, 244)),
            new ColorScaleEntry(value: -3 * sigma, leftColor: Color.FromRgb(0, 0, 246), rightColor: Color.FromRgb(2, 159, 246)),
            new ColorScaleEntry(value: -4 * sigma, leftColor: Color.FromRgb(141, 82, 171), rightColor: Color.FromRgb(0, 0, 246)),
            new ColorScaleEntry(value: -5 * sigma, leftColor: Color.FromRgb(141, 82, 171), rightColor: Color.FromRgb(141, 82, 171))
          };
        default:
          throw new ArgumentOutOfRangeException("distribution", distribution, "Unknown color distribution.");
      }
    }


    /// <summary>
    /// Mirrors the positive half, so large deviations in either direction end in red.
    /// </summary>
    private static ColorScaleEntry[] GetRedGreenRedColorStops(float sigma, ColorDistribution distribution) {
      switch (distribution) {
        case ColorDistribution.Continuous:
          return new[] {
            new ColorScaleEntry(5 * sigma, Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(4 * sigma, Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(3 * sigma, Color.FromRgb(235, 123, 0)),
            new ColorScaleEntry(2 * sigma, Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(1 * sigma, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(0, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(-1 * sigma, Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(-2 * sigma, Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(-3 * sigma, Color.FromRgb(235, 123, 0)),
            new ColorScaleEntry(-4 * sigma, Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(-5 * sigma, Color.FromRgb(191, 0, 0))
          };
        // Uses the same two-colour layout as the discrete red-green-blue table. The negative bands
        // repeat the positive colours in reverse: the band between −5σ and −4σ is 191,0,0, like
        // the band between 4σ and 5σ. The outermost stops carry the same colour on both sides.
        case ColorDistribution.Discrete:
          return new[] {
            new ColorScaleEntry(value: 5 * sigma, leftColor: Color.FromRgb(191, 0, 0), rightColor: Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(value: 4 * sigma, leftColor: Color.FromRgb(238, 5, 1), rightColor: Color.FromRgb(191, 0, 0)),
            new ColorScaleEntry(value: 3 * sigma, leftColor: Color.FromRgb(235, 123, 0), rightColor: Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(value: 2 * sigma, leftColor: Color.FromRgb(255, 253, 0), rightColor: Color.FromRgb(235, 123, 0)),
            new ColorScaleEntry(value: 1 * sigma, leftColor: Color.FromRgb(0, 199, 0), rightColor: Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(value: 0, leftColor: Color.FromRgb(0, 199, 0), rightColor: Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(value: -1 * sigma, leftColor: Color.FromRgb(255, 253, 0), rightColor: Color.FromRgb(0, 199, 0)),
            new ColorScaleEntry(value: -2 * sigma, leftColor: Color.FromRgb(235, 186, 0), rightColor: Color.FromRgb(255, 253, 0)),
            new ColorScaleEntry(value: -3 * sigma, leftColor: Color.FromRgb(238, 5, 1), rightColor: Color.FromRgb(235, 186, 0)),
            new ColorScaleEntry(value: -4 * sigma, leftColor: Color.FromRgb(191, 0, 0), rightColor: Color.FromRgb(238, 5, 1)),
            new ColorScaleEntry(value: -5 * sigma, leftColor: Color.FromRgb(191, 0, 0), rightColor: Color.FromRgb(191, 0, 0))
          };
        default:
          throw new ArgumentOutOfRangeException("distribution", distribution, "Unknown color distribution.");
      }
    }
  }
}
