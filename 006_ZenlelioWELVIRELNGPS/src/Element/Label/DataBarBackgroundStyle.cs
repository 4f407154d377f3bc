/*
 * Base settings for data bar background styles. It is parameterized by the concrete definition
 * type and its renderer type so that each derived pair stays matched. It holds a single
 * DataBarColor, blue by default, which takes part in change notification, equality, hashing and
 * serialization.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Hidden from browsing. Being abstract, it is only ever instantiated through a derived
	/// concrete definition.
	/// </summary>
	[Browsable(false)]
	public abstract class DataBarBackgroundStyle<TDefinition, TStyle> : BackgroundStyle<TDefinition, TStyle>
		where TDefinition : DataBarBackgroundStyle<TDefinition, TStyle>
		where TStyle : DataBarElementBackgroundStyle<TDefinition, TStyle>
	{
		#region Overrides of ElementStyleDefinition

		/// <inheritdoc />
		public override String Name
		{
			get { return ResourceHelper.Get(typeof(DataBarBackgroundStyle<,>), "Name"); }
		}

		#endregion

		#region Bindings

		private Color _DataBarColor = Colors.Blue;

		[Style(false)]
		[I18NName("Prop.DataBarColor", typeof(DataBarBackgroundStyle<,>))]
		[I18NDescription("DataBarColor", typeof(DataBarBackgroundStyle<,>))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[PropertyMetadata(Default = "Blue")]
		public Color DataBarColor
		{
			get { return _DataBarColor; }
			set
			{
				if (value == _DataBarColor)
				{
					return;
				}

				_DataBarColor = value;
				OnChanged();
			}
		}

		#endregion

		#region Equals, GetHashCode

		/// <inheritdoc />
		public override Boolean Equals(Object obj)
		{
			// Compares only DataBarColor, so settings a derived class adds count toward equality
			// only if that class overrides Equals as well.
			return obj is DataBarBackgroundStyle<TDefinition, TStyle> other && DataBarColor == other.DataBarColor;
		}

		/// <inheritdoc />
		public override Int32 GetHashCode()
		{
			return _DataBarColor.GetHashCode();
		}

		#endregion

		#region Implementation of ISerializable

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
			node.WriteColorElement(nameof(DataBarColor), DataBarColor);
		}

		/// <inheritdoc />
		public override Boolean Deserialize(IReadableNode node)
		{
			// Claims only the DataBarColor child; every other name returns false so the caller can
			// handle it elsewhere.
			if (node.Name == nameof(DataBarColor))
			{
				_DataBarColor = node.ReadColorElement();
				return true;
			}

			return false;
		}

		#endregion
	}
}
