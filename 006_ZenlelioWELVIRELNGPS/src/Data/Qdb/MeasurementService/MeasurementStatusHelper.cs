/*
 * Writes a status code into a measurement's attributes. When the QDB configuration enables it, it
 * also stores the current user name and UTC time under part attribute definitions looked up by
 * key.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	using System;
	using System.Globalization;
	using System.Xml;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
	using static Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// This class contains methods for the <see cref="Measurement.Status"/>.
	/// </summary>
	public static class MeasurementStatusHelper
	{
		private const ushort StatusAttributeKey = 96;
		private const ushort ExaminationDateAttributeKey = 97;
		private const ushort ExaminationUserAttributeKey = 98;

		#region change the measurement status

		/// <summary>
		/// Updates the measurement attributes.
		/// </summary>
		/// <param name="configuration">The PiWeb configuration.</param>
		/// <param name="status">The status.</param>
		/// <param name="measurement">The measurement.</param>
		public static void UpdateMeasurementStatus(Configuration configuration, WellKnownCatalogEntries.Measurement.Status status, SimpleMeasurement measurement)
		{
			// Null input is ignored silently rather than throwing.
			if (configuration == null || measurement == null)
			{
				return;
			}

			// The status is stored as its numeric value in invariant culture, so the text does not
			// depend on the machine's locale.
			measurement.SetAttribute(StatusAttributeKey, ((ushort)status).ToString(CultureInfo.InvariantCulture));

			// On this early return the status attribute has already been set.
			if (!QdbConfiguration.Configuration.SaveUpdateAttributesToPart)
			{
				return;
			}

			var userAttribute = configuration.GetDefinition(Entity.Part, ExaminationUserAttributeKey) as AttributeDefinition;
			var dateAttribute = configuration.GetDefinition(Entity.Part, ExaminationDateAttributeKey) as AttributeDefinition;
			// Both definitions must exist with these exact types; if either is missing or typed
			// otherwise, neither user nor date is written.
			if (dateAttribute?.Type == AttributeType.AttributeDate &&
					userAttribute?.Type == AttributeType.AttributeString)
			{
				measurement.SetAttribute(userAttribute.Key, Environment.UserName);
				// Utc serialization mode gives an ISO 8601 text ending in Z.
				measurement.SetAttribute(dateAttribute.Key, XmlConvert.ToString(DateTime.Now.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));
			}
		}

		#endregion
	}
}
