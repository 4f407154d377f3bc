using System;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// One defect of a defect plot, with the characteristic and measurement whose raw data held the
	/// plot. Several items share one plot.
	/// </summary>
	public class DefectItem
	{
		public DefectItem(DefectPlot plot, PiWeb.Formplot.FileFormat.Defect defect, Guid characteristicUuid, Guid measurementUuid)
		{
			Plot = plot ?? throw new ArgumentNullException(nameof(plot));
			Defect = defect ?? throw new ArgumentNullException(nameof(defect));
			CharacteristicUuid = characteristicUuid;
			MeasurementUuid = measurementUuid;
		}

		/// <summary>
		/// The plot the defect belongs to; its nominal geometry gives the volume's coordinate system
		/// and size.
		/// </summary>
		public DefectPlot Plot { get; }

		public PiWeb.Formplot.FileFormat.Defect Defect { get; }

		public Guid CharacteristicUuid { get; }

		public Guid MeasurementUuid { get; }
	}
}
