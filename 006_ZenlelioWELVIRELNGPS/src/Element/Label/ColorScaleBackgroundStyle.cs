/*
 * Holds the settings for a three-stop color scale background: a minimum, midpoint and maximum
 * value, each paired with a color, plus an interpolation mode. Each setter stores a new value and
 * raises the change notification only when the value really changes; for doubles, that means a
 * difference of more than 1e-12. Equals, GetHashCode, Serialize and Deserialize all cover the same
 * seven values. ColorScaleElementBackgroundStyle reads these values through its StyleDefinition to
 * pick a label's background color. Deserialize writes the fields directly, so loading a saved
 * style raises no change notification.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Marked browsable, unlike the data bar and default definitions. Its renderer is the type
	/// given as the second type argument.
	/// </summary>
	[Browsable(true)]
	public class ColorScaleBackgroundStyle : BackgroundStyle<ColorScaleBackgroundStyle, ColorScaleElementBackgroundStyle>
	{
		#region Overrides of ElementStyleDefinition

		/// <inheritdoc />
		public override String Name
		{
			// The display name comes from this type's localized resource entry "Name".
			get { return ResourceHelper.Get(typeof(ColorScaleBackgroundStyle), "Name"); }
		}

		#endregion

		#region Bindings

		/// <summary>
		/// The color painted at Minimum and for any value clamped below it. Values up to the
		/// midpoint blend from it toward MidPointColor.
		/// </summary>
		private Color _MinimumColor = CommonColors.IconsRedColor;

		[Style(false)]
		[I18NName("Prop.Minimum", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("Minimum", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = 0d)]
		public Double Minimum
		{
			get { return _Minimum; }

			set
			{
				// A value within 1e-12 of the stored one counts as unchanged, so tiny floating
				// point differences raise no notification. No ordering against MidPoint or Maximum
				// is checked here.
				if (!DoubleCompareExtensions.IsEqualTo(value, _Minimum, 1e-12))
				{
					_Minimum = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Shared by both segments of the scale: it is the end color of the lower segment and the
		/// start color of the upper one.
		/// </summary>
		private Color _MidPointColor = CommonColors.IconsYellowColor;
		/// <summary>
		/// The defaults 0, 50 and 100 match the PropertyMetadata defaults on the three value
		/// properties. With them, a value of 75 lands halfway between the midpoint and maximum
		/// colors.
		/// </summary>
		private double _Minimum;
		private double _MidPoint = 50;
		private double _Maximum = 100;

		[Style(false)]
		[I18NName("Prop.MidPoint", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("MidPoint", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = 50d)]
		public Double MidPoint
		{
			get { return _MidPoint; }

			set
			{
				if (!DoubleCompareExtensions.IsEqualTo(value, _MidPoint, 1e-12))
				{
					_MidPoint = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// The color reached at Maximum and for any value clamped above it.
		/// </summary>
		private Color _MaximumColor = CommonColors.IconsGreenColor;


		[Style(false)]
		[I18NName("Prop.Maximum", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("Maximum", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = 100d)]
		public Double Maximum
		{
			get { return _Maximum; }

			set
			{
				// The renderer colors anything only when Maximum differs from Minimum by more than
				// 1e-12. Otherwise it keeps the brush's own first color.
				if (!DoubleCompareExtensions.IsEqualTo(value, _Maximum, 1e-12))
				{
					_Maximum = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Selects how the renderer blends between the two colors of the active segment. The
		/// default is Linear.
		/// </summary>
		private ColorScaleInterpolation _Interpolation = ColorScaleInterpolation.Linear;

		/// <summary>
		/// Edited together with Minimum as one composite entry through ColorValuePropertyViewModel.
		/// Position 12 places it after the maximum (10) and midpoint (11) groups and before
		/// Interpolation (13).
		/// </summary>
		[Style(false)]
		[I18NName("Prop.MinimumGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("MinimumGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[CompositeEditorProperty(new[] {nameof(MinimumColor), nameof(Minimum)}, PresenterType = typeof(ColorValuePropertyViewModel),
			EntryType = EditorPropertyEntryType.Default, Position = 12)]
		[EditorProperty]
		public Color MinimumColor
		{
			get { return _MinimumColor; }
			set
			{
				// Colors compare by value, so assigning an equal color raises nothing.
				if (value == _MinimumColor)
				{
					return;
				}

				_MinimumColor = value;
				OnChanged();
			}
		}

		[Style(false)]
		[I18NName("Prop.MidPointGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("MidPointGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[CompositeEditorProperty(new[] {nameof(MidPointColor), nameof(MidPoint)}, PresenterType = typeof(ColorValuePropertyViewModel),
			Position = 11, EntryType = EditorPropertyEntryType.Default)]
		[EditorProperty]
		public Color MidPointColor
		{
			get { return _MidPointColor; }
			set
			{
				if (value == _MidPointColor)
				{
					return;
				}

				_MidPointColor = value;
				OnChanged();
			}
		}

		[Style(false)]
		[I18NName("Prop.MaximumGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("MaximumGroup", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[CompositeEditorProperty(new[] {nameof(MaximumColor), nameof(Maximum)}, PresenterType = typeof(ColorValuePropertyViewModel),
			Position = 10, EntryType = EditorPropertyEntryType.Default)]
		[EditorProperty]
		public Color MaximumColor
		{
			get { return _MaximumColor; }
			set
			{
				if (value == _MaximumColor)
				{
					return;
				}

				_MaximumColor = value;
				OnChanged();
			}
		}

		[Style(false)]
		[I18NName("Prop.Interpolation", typeof(ColorScaleBackgroundStyle))]
		[I18NDescription("Interpolation", typeof(ColorScaleBackgroundStyle))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EnumPropertyMetadata(ResourceType = typeof(ColorScaleBackgroundStyle))]
		[EditorProperty(Position = 13)]
		public ColorScaleInterpolation Interpolation
		{
			get { return _Interpolation; }
			set
			{
				if (value == _Interpolation)
				{
					return;
				}

				_Interpolation = value;
				OnChanged();
			}
		}

		#endregion

		#region Equals, GetHashCode

		/// <inheritdoc />
		public override Boolean Equals(Object obj)
		{
			// Only another ColorScaleBackgroundStyle can be equal; null fails the pattern match
			// and returns false.
			if (!(obj is ColorScaleBackgroundStyle other))
			{
				return false;
			}

			// Doubles compare with the same 1e-12 tolerance the setters use; colors and the
			// interpolation mode compare exactly.
			return DoubleCompareExtensions.IsEqualTo(Minimum, other.Minimum, 1e-12)
			       && MinimumColor == other.MinimumColor
			       && DoubleCompareExtensions.IsEqualTo(MidPoint, other.MidPoint, 1e-12)
			       && _MidPointColor == other._MidPointColor
			       && DoubleCompareExtensions.IsEqualTo(Maximum, other.Maximum, 1e-12)
			       && MaximumColor == other.MaximumColor
			       && Interpolation == other.Interpolation;
		}

		/// <inheritdoc />
		public override Int32 GetHashCode()
		{
			// Combines the hashes of the same seven values that Equals compares, using XOR.
			return _Minimum.GetHashCode()
			       ^ _MidPoint.GetHashCode()
			       ^ _Maximum.GetHashCode()
			       ^ _MinimumColor.GetHashCode()
			       ^ _MidPointColor.GetHashCode()
			       ^ _MaximumColor.GetHashCode()
			       ^ _Interpolation.GetHashCode();
		}

		#endregion

		#region Implementation of ISerializable

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			// Each value goes into its own named child element. Deserialize dispatches on exactly
			// these names, so a name changed here must be changed in its matching case too.
			node.WriteColorElement("MinimumColor", MinimumColor);
			node.WriteColorElement("MaximumColor", MaximumColor);
			node.WriteColorElement("MidPointColor", MidPointColor);

			node.WriteDoubleElement(nameof(Minimum), Minimum);
			node.WriteDoubleElement(nameof(Maximum), Maximum);
			node.WriteDoubleElement(nameof(MidPoint), MidPoint);
			node.WriteEnumElement(nameof(Interpolation), Interpolation);
		}

		/// <inheritdoc />
		public override Boolean Deserialize(IReadableNode node)
		{
			// Called once per child node. The node name selects which field to fill, so elements
			// may arrive in any order and absent ones keep their defaults. Names not handled here
			// return false.
			switch (node.Name)
			{
				case "MinimumColor":
					_MinimumColor = node.ReadColorElement();
					return true;

				case "MaximumColor":
					_MaximumColor = node.ReadColorElement();
					return true;

				case "MidPointColor":
					_MidPointColor = node.ReadColorElement();
					return true;

				case nameof(Minimum):
					_Minimum = node.ReadDoubleElement();
					return true;

				case nameof(Maximum):
					_Maximum = node.ReadDoubleElement();
					return true;

				case nameof(MidPoint):
					_MidPoint = node.ReadDoubleElement();
					return true;

				case nameof(Interpolation):
					_Interpolation = node.ReadEnumElement<ColorScaleInterpolation>();
					return true;

				default:
					return false;
			}
		}

		#endregion
	}
}
