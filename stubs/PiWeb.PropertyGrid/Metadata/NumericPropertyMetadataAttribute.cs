// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.NumericPropertyMetadataAttribute:
// range, step, display factor and formats of a numeric property.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public class NumericPropertyMetadataAttribute : PropertyMetadataAttribute, INumericPropertyMetadata
	{
		protected string _Format = "G";
		protected string _EditFormat;

		public double MinValue { get; set; } = double.MinValue;

		public double MaxValue { get; set; } = double.MaxValue;

		public virtual string Format
		{
			get => _Format;
			set => _Format = value;
		}

		/// <summary>The format while editing; the display format when none is set.</summary>
		public virtual string EditFormat
		{
			get => _EditFormat ?? Format;
			set => _EditFormat = value;
		}

		public double Step { get; set; } = 1;

		/// <summary>The editor shows the stored value times this factor.</summary>
		public double Factor { get; set; } = 1;

		public bool ShowIcon { get; set; }

		public bool CanEditAllValuesAtOnce { get; set; }
	}
}
