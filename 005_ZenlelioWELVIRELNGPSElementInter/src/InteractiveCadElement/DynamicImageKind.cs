namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	/// <summary>
	/// Where an interactive CAD element takes its model from.
	/// </summary>
	public enum DynamicImageKind
	{
		/// <summary>
		/// No dynamic source: the model stored with the element is shown.
		/// </summary>
		NoData,

		/// <summary>
		/// The CAD file at the element's CAD path, reloaded when the file changes.
		/// </summary>
		FromCadModel,

		/// <summary>
		/// Mesh model raw data of the bound part.
		/// </summary>
		FromPartRawData,

		/// <summary>
		/// Mesh model raw data of the bound characteristic.
		/// </summary>
		FromCharacteristicRawData,

		/// <summary>
		/// Mesh model raw data of the measurement.
		/// </summary>
		FromMeasurementRawData,

		/// <summary>
		/// Mesh model raw data of the measured value.
		/// </summary>
		FromValueRawData,

		/// <summary>
		/// Older kind; <see cref="DynamicImageKindHelper.ConvertOldType"/> maps it to a current one.
		/// </summary>
		FromMountedDocument,

		/// <summary>
		/// Older kind; <see cref="DynamicImageKindHelper.ConvertOldType"/> maps it to a current one.
		/// </summary>
		FromRdCadModel,

		/// <summary>
		/// Older kind; <see cref="DynamicImageKindHelper.ConvertOldType"/> maps it to a current one.
		/// </summary>
		FromPartCadModel,
	}
}
