// Stand-in for the connection library's information service: how much a database holds; the sizes are in kilobytes
// (for UsageInformationViewModel).
namespace InformationService
{
	public class UsageInformation
	{
		public int PartCount { get; set; }

		public int CharacteristicCount { get; set; }

		public int MeasurementCount { get; set; }

		public int ValueCount { get; set; }

		public int RawDataCount { get; set; }

		public long InspectionPlanSize { get; set; }

		public long MeasurementSize { get; set; }

		public long ValueSize { get; set; }

		public long RawDataSize { get; set; }

		public long DatabaseSizeMax { get; set; }

		public long DatabaseSize { get; set; }
	}
}
