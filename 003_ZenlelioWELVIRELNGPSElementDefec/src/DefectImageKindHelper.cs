using System;
using Zenlelio.WELVIREL.NGPS.Element.RawData;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Maps the source chosen on a defect element to the raw data source its consumer options ask for.
	/// </summary>
	public static class DefectImageKindHelper
	{
		public static RawDataSourceType Convert(this DefectImageSourceType type)
		{
			switch (type)
			{
				case DefectImageSourceType.Measurement:
					return RawDataSourceType.Measurement;
				case DefectImageSourceType.Value:
					return RawDataSourceType.Value;
				case DefectImageSourceType.Part:
					return RawDataSourceType.Part;
				case DefectImageSourceType.Characteristic:
					return RawDataSourceType.Characteristic;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}
	}
}
