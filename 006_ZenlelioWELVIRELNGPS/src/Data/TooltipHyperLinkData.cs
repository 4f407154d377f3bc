/*
 * Holds an element, a characteristic path, measurement UUIDs and an optional attribute key, all
 * set once by the constructor and exposed through get-only properties.
 */
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class TooltipHyperLinkData
	{
		public TooltipHyperLinkData(Element.Element element, PathInformation characteristic, System.Guid[] measurementUuids, ushort? attributeKey)
		{
			Element = element;
			CharacteristicPath = characteristic;
			MeasurementUuids = measurementUuids;
			AttributeKey = attributeKey;
			// Grouping by value is derived from the key: a null key gives true, any supplied key
			// gives false.
			UseGroupByValue = attributeKey == null;
		}

		public Element.Element Element { get; }

		public PathInformation CharacteristicPath { get; }
		public System.Guid[] MeasurementUuids { get; }
		public ushort? AttributeKey { get; }
		public bool UseGroupByValue { get; }
	}
}
