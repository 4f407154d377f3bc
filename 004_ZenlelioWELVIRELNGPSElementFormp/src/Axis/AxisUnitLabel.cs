/*
 * Holds a unit caption for an axis and the end where it goes; the text must not be null, and the
 * one-argument constructor leaves Position at PositiveEnd, its zero value.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public class AxisUnitLabel
	{
		public AxisUnitLabel(string labelText)
		{
			LabelText = labelText ?? throw new ArgumentNullException(nameof(labelText));
		}

		public AxisUnitLabel(string labelText, AxisUnitLabelPosition position)
		{
			LabelText = labelText ?? throw new ArgumentNullException(nameof(labelText));

			Position = position;
		}

		public AxisUnitLabelPosition Position { get; }

		public string LabelText { get; }
	}
}
