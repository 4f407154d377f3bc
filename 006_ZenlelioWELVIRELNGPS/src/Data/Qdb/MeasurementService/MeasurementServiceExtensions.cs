/*
 * Lets callers pass a data binding source where IMeasurementService expects a search criteria
 * selector: each extension reads the source's SearchCriteriaSelector and forwards it to the
 * service method of the same name.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
	using Zenlelio.WELVIREL.NGPS.Data.DataBinding;

	/// <summary>
	/// A null source fails with a NullReferenceException when its selector is read, before the
	/// service is called.
	/// </summary>
	public static class MeasurementServiceExtensions
	{
		#region Interface IMeasurementService

		/// <inheritdoc cref="IMeasurementService.GetAllMeasurements" />
		public static IMeasurementViewCollection GetAllMeasurements(this IMeasurementService measurementService, IDataBindingSource source) => measurementService.GetAllMeasurements(source.SearchCriteriaSelector);


		/// <inheritdoc cref="IMeasurementService.ContainsData" />
		public static bool ContainsData(this IMeasurementService measurementService, IDataBindingSource source) => measurementService.ContainsData(source.SearchCriteriaSelector);

		#endregion
	}
}
