/*
 * Paints a label's background with a color taken from the three-stop scale of
 * ColorScaleBackgroundStyle. The label's calculated value is clamped to Minimum..Maximum, placed
 * in the lower or upper segment around the midpoint, and blended within that segment.
 */
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// <see cref="BackgroundStyle"/>
	/// </summary>
	public class ColorScaleElementBackgroundStyle : ElementBackgroundStyle<ColorScaleBackgroundStyle, ColorScaleElementBackgroundStyle>
	{
		#region Overrides of ElementStyle

		public override void Update(Element targetElement)
		{
		}

		public override void Render(Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
		{
			Color color = GetColor(targetElement);

			// When GetColor falls back to the brush's first color, nothing is drawn and the normal
			// background stays visible.
			if (color != targetElement.BackgroundBrush.FirstColor)
			{
				dc.DrawGeometry(new SolidColorBrush(color), null, targetElement.ElementPath);
			}
		}

		#endregion

		protected virtual Color GetColor(Element target)
		{
			// Falls back to the existing background color for non-label elements, labels without a
			// value, or a zero-width range, which would otherwise divide by zero below.
			if (!(target is ILabelElement valueProvider)
			    || valueProvider.CalculatedValue == null
			    || StyleDefinition.Maximum.IsEqualTo(StyleDefinition.Minimum, 1e-12))
			{
				return target.BackgroundBrush.FirstColor;
			}

			if (!TypeTools.TryConvertValue(valueProvider.CalculatedValue, SystemVarDataType.Double, out object value))
			{
				return target.BackgroundBrush.FirstColor;
			}

			// Worked example with 0/50/100: a value of 75 gives ratioV 0.75 and ratioMid 0.5, so
			// the upper segment 0.5..1 is used with blockRatio (0.75-0.5)/0.5 = 0.5, halfway from
			// MidPointColor to MaximumColor. A value of 150 clamps to 100 and yields MaximumColor.
			double dbl = Math.Max(StyleDefinition.Minimum, Math.Min(StyleDefinition.Maximum, (double)value));
			double ratioV = (dbl - StyleDefinition.Minimum) / (StyleDefinition.Maximum - StyleDefinition.Minimum);

			double ratioMid = (StyleDefinition.MidPoint - StyleDefinition.Minimum) / (StyleDefinition.Maximum - StyleDefinition.Minimum);

			double blockStart = 0;
			double blockEnd = ratioMid;

			System.Windows.Media.Color cs = StyleDefinition.MinimumColor;
			System.Windows.Media.Color ce = StyleDefinition.MidPointColor;

			if (ratioV > ratioMid)
			{
				blockStart = ratioMid;
				blockEnd = 1;
				cs = StyleDefinition.MidPointColor;
				ce = StyleDefinition.MaximumColor;
			}

			// A segment of zero width, for example MidPoint equal to Minimum with the value at the
			// minimum, takes the halfway color instead of dividing by zero.
			double blockRatio = blockEnd.IsEqualTo(blockStart, 1e-12) ? 0.5 : (ratioV -  blockStart) / (blockEnd - blockStart);
			
			ColorSpan gradient = new ColorSpan(0f, 1f, cs.ToMeshColor(), ce.ToMeshColor());

			return gradient.GetColor(blockRatio, StyleDefinition.Interpolation).ToWpfColor();
		}
	}
}
