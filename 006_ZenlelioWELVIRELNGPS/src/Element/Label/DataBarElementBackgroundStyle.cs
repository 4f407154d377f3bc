/*
 * Shared drawing logic for data bar backgrounds. Derived renderers read the label's value with
 * GetValue, pack it together with the scale limits and color into RenderParameters, and call
 * RenderBar. RenderBar draws a horizontal bar from the start value to the value, clipped to the
 * element's outline.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// <see cref="BackgroundStyle"/>
	/// </summary>
	public abstract class DataBarElementBackgroundStyle<TDefinition, TStyle> : ElementBackgroundStyle<TDefinition, TStyle>
		where TDefinition : DataBarBackgroundStyle<TDefinition, TStyle>
		where TStyle : DataBarElementBackgroundStyle<TDefinition, TStyle>
	{
		/// <summary>
		/// The horizontal margin in mm.
		/// </summary>
		protected const Double MarginX = 0d;

		/// <summary>
		/// The vertical margin in mm.
		/// </summary>
		protected const Double MarginY = 1d;

		/// <summary>
		/// Returns null when there is no label, no calculated value, or a value that cannot be
		/// converted to a double.
		/// </summary>
		protected Double? GetValue(ILabelElement valueProvider)
		{
			if (valueProvider == null || valueProvider.CalculatedValue == null)
			{
				return null;
			}

			return TypeTools.TryConvertValue(valueProvider.CalculatedValue, SystemVarDataType.Double, out Object value) ? (Double?)value : null;
		}

		protected void RenderBar(Element targetElement, RenderParameters parameters, DrawingContext dc)
		{
			// An exact zero value draws no bar at all, even when StartBarValue is not zero.
			if (parameters.Value.Equals(0d))
			{
				return;
			}

			// Sizes are in mm. The bar uses the full width and leaves MarginY (1 mm) above and
			// below. Example: a 40x10 mm element with Lowest 0, Highest 100, StartBarValue 0 and
			// Value 25 gives barWidth 10, barOffset 0, width 10 and the rectangle (0, 1, 10, 8).
			Double areaWidth = targetElement.Transform.Size.AsMm.Width - MarginX;
			Double areaHeight = targetElement.Transform.Size.AsMm.Height - 2d * MarginY;
			Double barWidth = areaWidth * (parameters.Value - parameters.LowestValue) / (parameters.HighestValue - parameters.LowestValue);
			Double barOffset = areaWidth * (parameters.StartBarValue - parameters.LowestValue) / (parameters.HighestValue - parameters.LowestValue);
			Double width = barWidth - barOffset;
			Double height = areaHeight;

			// Skips bars of no width and elements that are no taller than the two vertical margins
			// combined.
			if (width.IsEqualTo(0d, 1e-12) || height.IsGreaterThan(0d, 1e-12) == false)
			{
				return;
			}

			// With a gradient, the bar fades from DataBarColor to the much lighter tint from
			// ControlPaint.LightLight. Without one, both gradient stops are the same color.
			Color endColor = parameters.RenderGradient ? System.Windows.Forms.ControlPaint.LightLight(parameters.DataBarColor.ConvertColor()).ConvertColor() : parameters.DataBarColor;
			LinearGradientBrush brush = new LinearGradientBrush(parameters.DataBarColor, endColor, 0d);
			Rect x;
			
			if (width > 0)
			{
				x = new Rect(barOffset + MarginX, MarginY, width, height);
			}
			else
			{
				// A value below the start gives a negative width: the rectangle shifts left by
				// that amount and takes the positive width, and the gradient is reversed so
				// DataBarColor stays at the start side. Example: Lowest -50, Highest 50, Start 0
				// and Value -25 on 40 mm give offset 20 and width -10, so the rectangle starts at
				// x 10 with width 10.
				x = new Rect(barOffset + MarginX + width, MarginY, -width, height);
				brush = new LinearGradientBrush(endColor, parameters.DataBarColor, 0d);
			}

			Pen pen = parameters.RenderBorder ? new Pen(Brushes.Black, 0.1) : null;

			brush.MappingMode = BrushMappingMode.RelativeToBoundingBox;
			// Clips to the element path so the bar never draws outside the element's outline. Pop
			// removes that clip and must follow every PushClip.
			dc.PushClip(targetElement.ElementPath);
			dc.DrawRectangle(brush, pen, x);
			dc.Pop();
		}

		/// <summary>
		/// Immutable bundle of the value, scale limits and appearance flags; gradient and border
		/// both default to on.
		/// </summary>
		protected class RenderParameters
		{
			public RenderParameters(Double value, Double startBarValue, Double lowestValue, Double highestValue, Color dataBarColor, Boolean renderGradient = true, Boolean renderBorder = true)
			{
				DataBarColor = dataBarColor;
				RenderGradient = renderGradient;
				RenderBorder = renderBorder;

				Value = value;
				StartBarValue = startBarValue;
				LowestValue = lowestValue;
				HighestValue = highestValue;
			}

			public Color DataBarColor { get; }

			public Boolean RenderGradient { get; }

			public Boolean RenderBorder { get; }

			public Double Value { get; }

			public Double StartBarValue { get; }

			public Double LowestValue { get; }

			public Double HighestValue { get; }
		}
	}
}
