/*
 * Event data naming the invalidated element, which must not be null, and whether its measurement
 * data should be invalidated as well.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class ElementInvalidationEventArgs : EventArgs
	{
		public ElementInvalidationEventArgs(Element.Element invalidatedElement, bool shouldInvalidateMeasurementData)
		{
			InvalidatedElement = invalidatedElement ?? throw new ArgumentNullException(nameof(invalidatedElement));
			ShouldInvalidateMeasurementData = shouldInvalidateMeasurementData;
		}

		public Element.Element InvalidatedElement { get; }

		public bool ShouldInvalidateMeasurementData { get; }
	}
}
