using System.Collections.Generic;

using Zenlelio.WELVIREL.PiWeb.Meshmodels;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes a reference to a cad element.
	/// </summary>
	public interface ICadElement
	{
		/// <summary>
		/// Provides data to be shown in the referenced cad element. Garbage collected.
		/// </summary>
		ElementCadData CadData { get; }

		/// <summary>
		/// The name of the element shown to the user.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// The page the element is placed on, or null.
		/// </summary>
		Page Page { get; }

		/// <summary>
		/// Notifies the element to respect updated cad properties.
		/// </summary>
		void UpdateCadModelProperties(Dictionary<System.Guid, MeshModelProperties> properties);

		/// <summary>
		/// Sets <see cref="CadData"/>.
		/// </summary>
		/// <param name="cadData">The data to set.</param>
		/// <param name="keepCameraState">
		/// True indicates that the currently set camera state should be maintained. False allows choosing an
		/// appropriate camera on every update for example when switching the model source.
		/// </param>
		/// <param name="keepDisplayedImage">
		/// True indicates that the adorner tied to the element should not be updated. This can be used when
		/// dropping CAD data on to an Element that displays another image previously (e.g. a drawing is
		/// displayed and CAD data is dropped.)
		/// </param>
		void SetCadData(
			MemoryEfficientCadData cadData,
			bool keepCameraState = false,
			bool keepDisplayedImage = false);
	}
}
