// Stand-in for the data-service client library: the queries and changes of the measurement data service.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public interface IInternalDataServiceRestClient : IDisposable
	{
		Task<ServiceInformation> GetServiceInformation( CancellationToken cancellationToken = default );

		Task<Configuration> GetConfiguration( CancellationToken cancellationToken = default );

		Task<Catalog[]> GetAllCatalogs( CancellationToken cancellationToken = default );

		/// <summary>The parts at <paramref name="partPath"/> (or with the uuids) and below it, down to <paramref name="depth"/> part levels (1 if null).</summary>
		Task<IEnumerable<InspectionPlanPart>> GetParts( PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>The characteristics of the part at <paramref name="partPath"/>, down to <paramref name="depth"/> characteristic levels (1 if null).</summary>
		Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics( PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default );

		/// <summary>Adds parts to the inspection plan (for the writable inspection plan model).</summary>
		Task CreateParts( InspectionPlanPart[] parts, CancellationToken cancellationToken = default );

		/// <summary>Changes the path, comment and attributes of parts (for the writable inspection plan model).</summary>
		Task UpdateParts( InspectionPlanPart[] parts, CancellationToken cancellationToken = default );

		/// <summary>Adds characteristics to the inspection plan (for the writable inspection plan model).</summary>
		Task CreateCharacteristics( InspectionPlanCharacteristic[] characteristics, CancellationToken cancellationToken = default );

		/// <summary>Changes the path, comment and attributes of characteristics (for the writable inspection plan model).</summary>
		Task UpdateCharacteristics( InspectionPlanCharacteristic[] characteristics, CancellationToken cancellationToken = default );

		Task<IEnumerable<SimpleMeasurement>> GetMeasurements( PathInformation partPath = null, MeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default );

		Task<IEnumerable<DataMeasurement>> GetMeasurementValues( PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default );

		/// <summary>The different values of the measurement attribute <paramref name="key"/> among the measurements that the filter finds.</summary>
		Task<string[]> GetDistinctMeasurementAttributeValues( ushort key, PathInformation partPath = null, DistinctMeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default );

		Task CreateMeasurementValues( DataMeasurement[] measurements, CancellationToken cancellationToken = default );

		Task UpdateMeasurements( SimpleMeasurement[] measurements, CancellationToken cancellationToken = default );

		Task UpdateMeasurementValues( DataMeasurement[] measurements, CancellationToken cancellationToken = default );

		Task DeleteMeasurementsByUuid( Guid[] measurementUuids, CancellationToken cancellationToken = default );
	}
}
