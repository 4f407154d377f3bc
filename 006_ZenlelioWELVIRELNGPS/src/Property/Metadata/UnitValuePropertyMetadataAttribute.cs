using System;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata of a property.
	/// </summary>
	public class UnitValuePropertyMetadataAttribute : NumericPropertyMetadataAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitValuePropertyMetadataAttribute"/> class.
		/// </summary>
		public UnitValuePropertyMetadataAttribute()
		{
			ColumnCount = 2;
			MinValue = double.MinValue;
			MaxValue = double.MaxValue;
			Factor = 1;
			UpdateFormats();
		}

		/// <summary>
		/// Gets or sets the string format of the property's value.
		/// </summary>
		public override string Format 
		{
			get
			{
				// The display unit can switch at runtime, so the cached formats are rebuilt lazily
				// whenever the mm setting differs from the one they were built for.
				if (_IsMm != Zenlelio.WELVIREL.Globals.UnitValue.PrintAsMm)
				{
					UpdateFormats();
				}

				return _Format;
			}
			set { _Format = value; }
		}

		/// <summary>
		/// Gets or sets the string format of the property's value during editing.
		/// </summary>
		public override string EditFormat 
		{
			get
			{
				if (_IsMm != Zenlelio.WELVIREL.Globals.UnitValue.PrintAsMm)
				{
					UpdateFormats();
				}

				return _EditFormat;
			}
			set { _EditFormat = value; }
		}
		
		private bool _IsMm;
		private bool _UseSettingsPrecision;

		/// <summary>
		/// Gets or sets if the settings precision should be used.
		/// </summary>
		public bool UseSettingsPrecision
		{
			get
			{
				return _UseSettingsPrecision;
			}
			set
			{
				if (_UseSettingsPrecision == value)
				{
					return;
				}

				_UseSettingsPrecision = value;
				
				// Assigns through the public setters so both cached formats match the new
				// precision mode straight away.
				Format = BuildFormat();
				EditFormat = BuildEditFormat();
			}
		}

		private void UpdateFormats()
		{
			_IsMm = Zenlelio.WELVIREL.Globals.UnitValue.PrintAsMm;

			_Format = BuildFormat();
			_EditFormat = BuildEditFormat();

			// The spinner step is 1 in mm and 0.1 otherwise.
			Step = Zenlelio.WELVIREL.Globals.UnitValue.PrintAsMm ? 1 : 0.1;
		}

		private string BuildFormat()
		{
			return BuildFormatFromPrecision(_UseSettingsPrecision
				? Zenlelio.WELVIREL.Globals.UnitValue.DecimalPrecision
				: Zenlelio.WELVIREL.Globals.UnitValue.DecimalPlaces);
		}

		private string BuildEditFormat()
		{
			if (!_UseSettingsPrecision)
			{
				return BuildFormatFromPrecision(Zenlelio.WELVIREL.Globals.UnitValue.DecimalPlaces);
			}

			// Editing shows two more digits than the display precision; above 6 digits the
			// precision is used as is, with a floor of 8. For example, 3 gives 5 and 7 gives 8.
			var precision = Zenlelio.WELVIREL.Globals.UnitValue.DecimalPrecision + 2;
			if (Zenlelio.WELVIREL.Globals.UnitValue.DecimalPrecision > 6)
			{
				precision = Math.Max(Zenlelio.WELVIREL.Globals.UnitValue.DecimalPrecision, 8);
			}

			return BuildFormatFromPrecision(precision);
		}

		private static string BuildFormatFromPrecision(int precision)
		{
			// Optional digits only, so trailing zeros are dropped; for example, precision 2 gives
			// "0.## " followed by the unit string.
			return "0." + new string('#', precision) + " " + Zenlelio.WELVIREL.Globals.UnitValue.DisplayUnitString;
		}
	}
}
