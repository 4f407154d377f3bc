using System;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	/// <summary>
	/// One raw data file as handed to elements: its name, content and checksum, and the
	/// measurement or inspection plan entity it is attached to.
	/// </summary>
	public class RawDataItem
	{
		#region Constructors

		/// <summary>
		/// The measurement time is passed separately because the raw data itself does not carry
		/// it.
		/// </summary>
		public RawDataItem(Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData rawData, DateTime? measurementTime)
		{
			if (rawData == null)
				throw new ArgumentNullException(nameof(rawData));

			var information = rawData.Information;
			Name = information?.FileName;
			MimeType = information?.MimeType;
			MD5 = information?.MD5 ?? Guid.Empty;
			Data = rawData.Data;
			MeasurementTime = measurementTime;

			var target = information?.Target;
			if (target != null)
			{
				// Value targets are stored as "measurement|characteristic".
				var parts = (target.Uuid ?? string.Empty).Split('|');
				switch (target.Entity)
				{
					case RawDataEntity.Measurement:
						MeasurementUuid = ParseGuid(parts[0]);
						break;
					case RawDataEntity.Value:
						MeasurementUuid = ParseGuid(parts[0]);
						InspectionUuid = parts.Length > 1 ? ParseGuid(parts[1]) : null;
						break;
					case RawDataEntity.Characteristic:
					case RawDataEntity.Part:
						InspectionUuid = ParseGuid(parts[0]);
						break;
				}
			}
		}

		private RawDataItem(string name, string mimeType, Guid md5, byte[] data)
		{
			Name = name;
			MimeType = mimeType;
			MD5 = md5;
			Data = data;
		}

		#endregion

		#region Properties

		public string Name { get; }

		public string MimeType { get; }

		public Guid MD5 { get; }

		public byte[] Data { get; }

		/// <summary>
		/// The size of the file in bytes.
		/// </summary>
		public int Size => Data?.Length ?? 0;

		/// <summary>
		/// The measurement the file belongs to, or null for files of the inspection plan.
		/// </summary>
		public Guid? MeasurementUuid { get; }

		/// <summary>
		/// The part or characteristic the file belongs to, or null for measurement files.
		/// </summary>
		public Guid? InspectionUuid { get; }

		public DateTime? MeasurementTime { get; }

		#endregion

		#region Methods

		/// <summary>
		/// An item that exists only in memory, attached to no measurement or entity.
		/// </summary>
		public static RawDataItem CreateVirtualItem(string name, string mimeType, Guid md5, byte[] data)
		{
			return new RawDataItem(name, mimeType, md5, data);
		}

		private static Guid? ParseGuid(string value)
		{
			return Guid.TryParse(value, out var guid) ? guid : (Guid?)null;
		}

		#endregion
	}
}
