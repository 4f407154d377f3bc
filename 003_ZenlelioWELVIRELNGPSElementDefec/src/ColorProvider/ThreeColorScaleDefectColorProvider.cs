/*
 * Maps the numeric result of a formula for a defect onto a gradient with three colour stops.
 * GetColor checks its arguments and has the formula evaluated by the colour scheme provider's
 * evaluator. It converts the result to a double and passes it to GetScaleColor, which clamps the
 * value's position within the range to 0..1 and chooses which half of the gradient to blend. Each
 * setter raises OnChanged only when the value actually changes, while Deserialize writes the
 * fields directly and raises nothing. Serialize writes one element per property, and Deserialize
 * accepts exactly those names and returns false for any other element.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
	/// <summary>
	/// Colours each defect by the value of a formula: the minimum value gets the minimum colour, the
	/// value half way to the maximum the middle colour and the maximum the maximum colour, with the
	/// colours blended in between. Values outside the range take the colour of the nearer end.
	/// </summary>
	[System.ComponentModel.Browsable(true)]
	public class ThreeColorScaleDefectColorProvider : DefectColorProviderBase
	{
		private string _Formula;
		private double _MinimumValue;
		/// <summary>
		/// With these defaults, a new provider maps 0..1 from green through yellow to red.
		/// </summary>
		private double _MaximumValue = 1.0;
		private Color _MinimumColor = Colors.Green;
		private Color _MiddleColor = Colors.Yellow;
		private Color _MaximumColor = Colors.Red;

		public override string Name
		{
			get { return ResourceHelper.Get(typeof(ThreeColorScaleDefectColorProvider), "Name"); }
		}

		[I18NName("Prop.Formula", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("Formula", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[Style(false)]
		[EditorProperty(PresenterType = typeof(FormulaPropertyViewModel), Position = 1)]
		[FormulaPropertyMetadata(SystemVarCollectionProviderLevel = SystemVarCollectionProviderLevel.Page)]
		public string Formula
		{
			get { return _Formula; }
			set
			{
				// The equality check stops a same-value assignment from raising OnChanged; string
				// == compares the text, not the reference.
				if (value == _Formula)
					return;
				_Formula = value;
				OnChanged(nameof(Formula));
			}
		}

		[I18NName("Prop.MinimumValue", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("MinimumValue", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(Position = 2)]
		public double MinimumValue
		{
			get { return _MinimumValue; }
			set
			{
				// double.Equals treats NaN as equal to NaN, unlike ==, so assigning NaN again
				// raises no second change.
				if (value.Equals(_MinimumValue))
					return;
				_MinimumValue = value;
				OnChanged(nameof(MinimumValue));
			}
		}

		[I18NName("Prop.MaximumValue", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("MaximumValue", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(Position = 3)]
		public double MaximumValue
		{
			get { return _MaximumValue; }
			set
			{
				if (value.Equals(_MaximumValue))
					return;
				_MaximumValue = value;
				OnChanged(nameof(MaximumValue));
			}
		}

		[I18NName("Prop.MinimumColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("MinimumColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(Position = 4)]
		public Color MinimumColor
		{
			get { return _MinimumColor; }
			set
			{
				if (value.Equals(_MinimumColor))
					return;
				_MinimumColor = value;
				OnChanged(nameof(MinimumColor));
			}
		}

		[I18NName("Prop.MiddleColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("MiddleColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(Position = 5)]
		public Color MiddleColor
		{
			get { return _MiddleColor; }
			set
			{
				if (value.Equals(_MiddleColor))
					return;
				_MiddleColor = value;
				OnChanged(nameof(MiddleColor));
			}
		}

		[I18NName("Prop.MaximumColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NDescription("MaximumColor", typeof(ThreeColorScaleDefectColorProvider))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(Position = 6)]
		public Color MaximumColor
		{
			get { return _MaximumColor; }
			set
			{
				if (value.Equals(_MaximumColor))
					return;
				_MaximumColor = value;
				OnChanged(nameof(MaximumColor));
			}
		}

		/// <summary>
		/// No colour when the formula is empty, fails or gives no number.
		/// </summary>
		public override Color? GetColor(DefectItem defect, Element parent)
		{
			if (defect == null)
				throw new ArgumentNullException(nameof(defect));
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			double? value = Evaluate(Formula, defect, parent);
			// NaN is rejected because Math.Max and Math.Min would pass it on into the blend
			// amount. Infinities pass this check and are clamped to an end colour.
			if (value == null || double.IsNaN(value.Value))
				return null;

			return GetScaleColor(value.Value);
		}

		/// <summary>
		/// Example: range 0..10, value 7.5 lies half way between the middle (5) and the maximum, so
		/// the colour is the even blend of middle and maximum colour.
		/// </summary>
		private Color GetScaleColor(double value)
		{
			// A zero range means minimum equals maximum: values below it get the minimum colour,
			// all others the maximum colour, and the middle colour is never used. A maximum below
			// the minimum gives a negative range and reverses the scale: min 10, max 0, value 2
			// gives (2 - 10) / -10 = 0.8.
			double range = MaximumValue - MinimumValue;
			double position = range == 0.0 ? (value < MinimumValue ? 0.0 : 1.0) : (value - MinimumValue) / range;
			// Clamping gives out-of-range values the end colours: with range 0..10, value 15 gives
			// position 1.5, which becomes 1.
			position = Math.Max(0.0, Math.Min(1.0, position));

			// Each half of the scale is stretched to 0..1: position 0.25 gives amount 0.5 between
			// the minimum and middle colours, and position exactly 0.5 gives the middle colour
			// itself.
			return position <= 0.5
				? Blend(MinimumColor, MiddleColor, position * 2.0)
				: Blend(MiddleColor, MaximumColor, (position - 0.5) * 2.0);
		}

		private static Color Blend(Color from, Color to, double amount)
		{
			// Blends each channel in a straight line and rounds the result; with amount in 0..1
			// the result stays between a and b, so the byte cast cannot overflow. For a = 0, b =
			// 255 and amount 0.5 the raw value is 127.5, which Math.Round rounds to the even 128.
			byte Mix(byte a, byte b) => (byte)Math.Round(a + (b - a) * amount);

			// Alpha is blended as well, so a partly transparent end colour fades in or out along
			// the scale.
			return Color.FromArgb(Mix(from.A, to.A), Mix(from.R, to.R), Mix(from.G, to.G), Mix(from.B, to.B));
		}

		/// <summary>
		/// The formula's value as a number (evaluated as the colour scheme provider does), or null where there is none.
		/// </summary>
		private static double? Evaluate(string expression, DefectItem defect, Element parent)
		{
			object result = ColorSchemeDefectColorProvider.Evaluate(expression, defect, parent);
			try
			{
				return result == null ? (double?)null : Convert.ToDouble(result, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// a result that is no number
				return null;
			}
		}

		public override bool Equals(object obj)
		{
			// Compares the same six values that Serialize writes; the static Equals also handles a
			// null formula on either side.
			return obj is ThreeColorScaleDefectColorProvider provider
				   && Equals(Formula, provider.Formula)
				   && MinimumValue.Equals(provider.MinimumValue)
				   && MaximumValue.Equals(provider.MaximumValue)
				   && MinimumColor.Equals(provider.MinimumColor)
				   && MiddleColor.Equals(provider.MiddleColor)
				   && MaximumColor.Equals(provider.MaximumColor);
		}

		public override int GetHashCode()
		{
			// XORs the hashes of the same six fields that Equals compares, so equal providers
			// always get equal hashes.
			return (_Formula?.GetHashCode() ?? 0) ^ _MinimumValue.GetHashCode() ^ _MaximumValue.GetHashCode() ^
				   _MinimumColor.GetHashCode() ^ _MiddleColor.GetHashCode() ^ _MaximumColor.GetHashCode();
		}

		public override void Serialize(IWritableNode node)
		{
			node.WriteStringElement("Formula", Formula);
			node.WriteDoubleElement("MinimumValue", MinimumValue);
			node.WriteDoubleElement("MaximumValue", MaximumValue);
			node.WriteColorElement("MinimumColor", MinimumColor);
			node.WriteColorElement("MiddleColor", MiddleColor);
			node.WriteColorElement("MaximumColor", MaximumColor);
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Fields are assigned directly, so loading raises no change notifications. A property
			// whose element is missing from the node keeps its field initialiser value.
			switch (node.Name)
			{
				case "Formula":
					_Formula = node.ReadStringElement();
					return true;
				case "MinimumValue":
					_MinimumValue = node.ReadDoubleElement();
					return true;
				case "MaximumValue":
					_MaximumValue = node.ReadDoubleElement();
					return true;
				case "MinimumColor":
					_MinimumColor = node.ReadColorElement();
					return true;
				case "MiddleColor":
					_MiddleColor = node.ReadColorElement();
					return true;
				case "MaximumColor":
					_MaximumColor = node.ReadColorElement();
					return true;
				default:
					return false;
			}
		}
	}
}
