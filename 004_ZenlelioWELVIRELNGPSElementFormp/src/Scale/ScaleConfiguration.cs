/*
 * Holds the settings of a scale drawn on a form plot: its visibility, two label flags, its
 * rotation, a relative position and a nested ScaleLength, all exposed to a property grid through
 * attributes. When a setter changes a value it raises Changed with that property's name, and
 * changes inside the nested ScaleLength are passed on as a ScaleLength change. Serialize writes
 * each setting as an element and ScaleLength as a child node. Deserialize handles one element per
 * call by its name. ActualScaleLength is a plain property that is neither serialized nor reported
 * through Changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale
{
	/// <summary>
	/// Scale configuration.
	/// </summary>
	[EditorProperty(EntryType = EditorPropertyEntryType.Flattened)]
	public class ScaleConfiguration : ISerializable
	{
		#region ScaleVisible property

		private ScaleLength _ScaleLength = new ScaleLength();
		/// <summary>
		/// This is a relative position with each coordinate in [0, 1]; the default of 0.9, 0.9 lies
		/// inside that range.
		/// </summary>
		private Point _ScaleLocation = new Point(0.9f, 0.9f);
		private bool _ScaleVisible = true;

		/// <inheritdoc />
		public event EventHandler<PropertyChangedEventArgs> Changed;

		/// <summary>
		/// True if the scale is displayed.
		/// </summary>
		[I18NName("Prop.ScaleVisible", typeof(ScaleConfiguration))]
		[I18NDescription("ScaleVisible", typeof(ScaleConfiguration))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 5)]
		[PropertyMetadata(Default = true)]
		public bool ScaleVisible
		{
			get => _ScaleVisible; set
			{
				// Skipping equal values means Changed is raised only on a real change; the other
				// boolean setters follow the same pattern.
				if (_ScaleVisible == value)
					return;

				_ScaleVisible = value;
				OnChanged(nameof(ScaleVisible));
			}
		}

		#endregion ScaleVisible property

		#region ShowActualScaleLength property

		/// <summary>
		/// True if the displayed label of the actual scale should be shown.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.ShowActualScaleLength", typeof(ScaleConfiguration))]
		[I18NDescription("ShowActualScaleLength", typeof(ScaleConfiguration))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = true)]
		public bool ShowActualScaleLength
		{
			get => _ShowActualScaleLength; set
			{
				if (_ShowActualScaleLength == value)
					return;

				_ShowActualScaleLength = value;
				OnChanged(nameof(ShowActualScaleLength));
			}
		}

		private bool _ShowActualScaleLength = true;

		#endregion ShowActualScaleLength property

		#region ShowActualScalingFactor property

		/// <summary>
		/// True if the actual scalingfactor should be show in the plot.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.ShowActualScalingFactor", typeof(ScaleConfiguration))]
		[I18NDescription("ShowActualScalingFactor", typeof(ScaleConfiguration))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = true)]
		public bool ShowActualScalingFactor
		{
			get => _ShowActualScalingFactor; set
			{
				if (_ShowActualScalingFactor == value)
					return;

				_ShowActualScalingFactor = value;
				OnChanged(nameof(ShowActualScalingFactor));
			}
		}

		private bool _ShowActualScalingFactor = true;

		#endregion ShowActualScalingFactor property

		#region RotationAngle property

		private double _RotationAngle;

		/// <summary>
		/// Rotation angle in degree of the scaleBar relative to the plot.
		/// </summary>
		[I18NName("Prop.RotationAngle", typeof(ScaleConfiguration))]
		[I18NDescription("RotationAngle", typeof(ScaleConfiguration))]
		[I18NCategory("Appearance")]
		[EditorProperty(Position = 21)]
		[NumericPropertyMetadata(Format = "0 °", Default = 0d)]
		public double RotationAngle
		{
			get => _RotationAngle; set
			{
				// A new value within 1e-12 of the stored one counts as unchanged, so tiny
				// floating-point differences raise no event; what gets stored is the result of
				// Angle.AdjustAngle, not the raw input.
				if (value.IsEqualTo(_RotationAngle, 1e-12))
					return;

				_RotationAngle = Angle.AdjustAngle(value);
				OnChanged(nameof(RotationAngle));
			}
		}
		#endregion RotationAngle property

		#region ScaleLength property

		/// <summary>
		/// The length of the scale.
		/// </summary>
		[Style(false)]
		[I18NName("Prop.ScaleLength", typeof(ScaleConfiguration))]
		[I18NDescription("ScaleLength", typeof(ScaleConfiguration))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true)]
		public ScaleLength ScaleLength
		{
			get => _ScaleLength; set
			{
				// A null value is ignored without an error, and an instance equal to the current
				// one by Equals is not swapped in, so neither case raises an event.
				if (value != null && _ScaleLength.Equals(value) == false)
				{
					// Unsubscribing before the swap stops the replaced instance from raising
					// ScaleLength changes on this object afterwards.
					_ScaleLength.Changed -= ScaleLength_Changed;
					_ScaleLength = value;
					_ScaleLength.Changed += ScaleLength_Changed;

					OnChanged(nameof(ScaleLength));
				}
			}
		}

		#endregion ScaleLength property

		#region ScaleLocation property

		/// <summary>
		/// The relative position of the scale
		/// </summary>
		[Browsable(false)]
		public Point ScaleLocation
		{
			get => _ScaleLocation; set
			{
				// Each coordinate is clamped to [0, 1], so (1.3, -0.2) becomes (1, 0); Changed
				// fires on every assignment, even when the point is the same.
				_ScaleLocation = new Point(Math.Max(0, Math.Min(1, value.X)), Math.Max(0, Math.Min(1, value.Y)));
				OnChanged(nameof(ScaleLocation));
			}
		}

		#endregion ScaleLocation property

		#region ActualScaleLength property

		/// <summary>
		/// The actual scale length.
		/// </summary>
		[Browsable(false)]
		public double ActualScaleLength { get; set; }
        #endregion ActualScaleLength property

		/// <summary>
		/// All setters share this method; the null-conditional call skips raising when no handler
		/// is attached.
		/// </summary>
		private void OnChanged(string propertyName)
		{
			Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Edits made inside the nested ScaleLength are passed on as a ScaleLength change of this
		/// configuration.
		/// </summary>
		private void ScaleLength_Changed(object sender, EventArgs e)
		{
			OnChanged(nameof(ScaleLength));
		}

		/// <inheritdoc />
		public void Serialize(IWritableNode node)
		{
			node.WriteBooleanElement(nameof(ScaleVisible), ScaleVisible);
			node.WriteBooleanElement(nameof(ShowActualScaleLength), ShowActualScaleLength);
			node.WriteBooleanElement(nameof(ShowActualScalingFactor), ShowActualScalingFactor);
			// The point goes through a System.Drawing.PointF and its converter's invariant string,
			// the same form Deserialize parses back, so the text does not depend on the current
			// culture.
			node.WriteStringElement(nameof(ScaleLocation), new PointFConverter().ConvertToInvariantString(ScaleLocation.ConvertPoint()));
			node.WriteDoubleElement(nameof(RotationAngle), RotationAngle);

			// ScaleLength is written as a child node; PushNode and PopNode must stay paired so the
			// writer returns to this level.
			node.PushNode(nameof(ScaleLength));
			ScaleLength.Serialize(node);
			node.PopNode();
		}

		/// <inheritdoc />
		public bool Deserialize(IReadableNode node)
		{
			// Fields are assigned directly, so loading raises no Changed events and skips the
			// setters' checks, such as the ScaleLocation clamp and AdjustAngle; returning false
			// tells the caller this element name is not handled here.
			switch (node.Name)
			{
				case nameof(ScaleVisible):
					_ScaleVisible = node.ReadBooleanElement();
					return true;
				case nameof(ShowActualScaleLength):
					_ShowActualScaleLength = node.ReadBooleanElement();
					return true;
				case nameof(ShowActualScalingFactor):
					_ShowActualScalingFactor = node.ReadBooleanElement();
					return true;
				case nameof(RotationAngle):
					_RotationAngle = node.ReadDoubleElement();
					return true;
				case nameof(ScaleLocation):
					var symbolOffset = new PointFConverter().ConvertFromInvariantString(node.ReadStringElement()) as System.Drawing.PointF?;

					// If the text does not convert to a PointF, the previous location is kept
					// while the element still counts as handled.
					if (symbolOffset != null)
						_ScaleLocation = symbolOffset.Value.ConvertPoint();

					return true;
				case nameof(ScaleLength):
					// The existing instance is handed to the reader instead of being replaced, so
					// its Changed subscription stays in place.
					node.Deserialize(ScaleLength);
					return true;
				default:
					return false;
			}
		}
	}
}
