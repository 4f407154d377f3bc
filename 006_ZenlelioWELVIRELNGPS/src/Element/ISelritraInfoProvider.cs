using System;
using System.Windows;
using System.Windows.Media.Media3D;

using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Describes an object providing global graphic transform information for global element transform.
	/// </summary>
	public interface ISelritraInfoProvider
	{
		/// <summary>
		/// Provides the Matrix needed for transforming elements into the global 3D Matrix coordinate system.
		/// </summary>
		Matrix3D SelritraMatrix { get; }

		/// <summary>
		/// Indicates whether a SelriTra reference is available.
		/// </summary>
		bool HasSelritraInfo { get; }

		/// <summary>
		/// Indicates whether the specified SelriTra type connection points are enabled.
		/// </summary>
		bool SupportsSelritraConnectionPoints { get; }

		/// <summary>
		/// Indicates whether this element is currently enabled for SelriTra line mode for evaluating the length of selected
		/// features.
		/// </summary>
		bool IsSelritraLineTarget { get; set; }

		/// <summary>
		/// Indicates whether this element is currently selected; not the <see cref="Element.IsSelected"/> property
		/// but however calculated using the <see cref="Globals.IController.SelectionHighlighter"/> object.
		/// </summary>
		bool IsDrawing { get; }

		/// <summary>
		/// Determines if the Point is visible - not out of border and not covered by any surface.
		/// </summary>
		/// <param name="position"> The position. </param>
		bool IsPointVisible(Point3D position);

		/// <summary>
		/// Transforms the specified <paramref name="position" /> to a <see cref="UnitPoint" />.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <returns>The transformed <paramref name="position" />.</returns>
		UnitPoint? SelritraTransform(Point3D position);

	  /// <summary>
	  /// Transforms the specified <paramref name="position" /> to a <see cref="UnitPoint" />.
	  /// </summary>
	  /// <param name="position">The position.</param>
	  /// <param name="ignoreVisibilityCheck">Whether to ignore visibility checks regarding <see cref="IsPointVisible"/> method.</param>
	  /// <returns>The transformed <paramref name="position" />.</returns>
	  UnitPoint? SelritraTransform(Point3D position, bool ignoreVisibilityCheck);

		/// <summary>
		/// Transforms the specified <paramref name="position" /> to the a relative position in the space defined by <paramref name="size"/>, on the selritra image, using the local 3d surface in <paramref name="position"/>.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="location">Position of the image.</param>
		/// <param name="size">Size of the image. Required to determine the relative position.</param>
		/// <returns>The transformed <paramref name="position" />.</returns>
		UnitPoint? SelritraTransform(Point3D position, UnitPoint location, UnitSize size);

		/// <summary>
		/// Transforms the specified direction <paramref name="direction" /> to a <see cref="Vector" /> (default:
		/// (0, 1)).
		/// </summary>
		/// <param name="direction">The direction.</param>
		/// <returns>The transformed <paramref name="direction" />.</returns>
		Vector? SelritraTransform(Vector3D direction);

		/// <summary>
		/// Transforms the specified <paramref name="position" /> to a <see cref="UnitPoint" /> and the specified
		/// <paramref name="direction" /> to a <see cref="Vector" />.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="direction">The direction.</param>
		/// <returns>A tuple of the transformed <paramref name="position" /> and <paramref name="direction" />.</returns>
		Tuple<UnitPoint?, Vector?> SelritraTransform(Point3D position, Vector3D direction);
	}
}
