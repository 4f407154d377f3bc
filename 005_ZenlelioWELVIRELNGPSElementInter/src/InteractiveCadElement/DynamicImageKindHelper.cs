using System;
using Zenlelio.WELVIREL.NGPS.Element.RawData;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	/// <summary>
	/// Reads, converts and classifies the <see cref="DynamicImageKind"/> of an interactive CAD element.
	/// </summary>
	public static class DynamicImageKindHelper
	{
		/// <summary>
		/// Maps the older kinds, which are no longer offered, to the current ones; current kinds are
		/// returned unchanged.
		/// </summary>
		public static DynamicImageKind ConvertOldType(InteractiveCadElementBase element, DynamicImageKind kind)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			return ToCurrentKind(kind);
		}

		/// <summary>
		/// Reads a kind stored as text by files before version 7.4. Unknown or empty text gives
		/// <see cref="DynamicImageKind.NoData"/>.
		/// </summary>
		public static DynamicImageKind Parse(string text)
		{
			DynamicImageKind kind;
			return !string.IsNullOrWhiteSpace(text) && Enum.TryParse(text.Trim(), true, out kind) && Enum.IsDefined(typeof(DynamicImageKind), kind)
				? kind
				: DynamicImageKind.NoData;
		}

		/// <summary>
		/// Whether the model is taken from raw data, for which the element asks the raw data provider.
		/// </summary>
		public static bool IsRawData(DynamicImageKind kind)
		{
			switch (kind)
			{
				case DynamicImageKind.FromPartRawData:
				case DynamicImageKind.FromCharacteristicRawData:
				case DynamicImageKind.FromMeasurementRawData:
				case DynamicImageKind.FromValueRawData:
				case DynamicImageKind.FromRdCadModel:
				case DynamicImageKind.FromPartCadModel:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The raw data source of a raw data kind.
		/// </summary>
		public static RawDataSourceType Convert(DynamicImageKind kind)
		{
			switch (ToCurrentKind(kind))
			{
				case DynamicImageKind.FromPartRawData:
					return RawDataSourceType.Part;
				case DynamicImageKind.FromCharacteristicRawData:
					return RawDataSourceType.Characteristic;
				case DynamicImageKind.FromMeasurementRawData:
					return RawDataSourceType.Measurement;
				case DynamicImageKind.FromValueRawData:
					return RawDataSourceType.Value;
				default:
					throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
			}
		}

		private static DynamicImageKind ToCurrentKind(DynamicImageKind kind)
		{
			switch (kind)
			{
				case DynamicImageKind.FromMountedDocument:
					return DynamicImageKind.NoData;
				case DynamicImageKind.FromRdCadModel:
					return DynamicImageKind.FromMeasurementRawData;
				case DynamicImageKind.FromPartCadModel:
					return DynamicImageKind.FromPartRawData;
				default:
					return kind;
			}
		}
	}
}
