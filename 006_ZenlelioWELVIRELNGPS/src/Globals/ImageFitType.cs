using System;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	/// <summary>
	/// Defines methods how to fit an image into an empty space.
	/// </summary>
	/// <see cref="Zenlelio.WELVIREL.NGPS.Element.GroupElement"/>
	[Serializable]
	public enum ImageFitType
	{
		/// <summary>
		/// Stretches the image and fills the entire size. Crops image at unspecified dimmension.
		/// </summary>
		FitAndCrop,

		/// <summary>
		/// Fits the image inside the space while keeping the aspect ratio.
		/// </summary>
		FitAndCenter
	}
}
