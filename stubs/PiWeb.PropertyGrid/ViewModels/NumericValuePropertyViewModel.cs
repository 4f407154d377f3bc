// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.NumericValuePropertyViewModel: the
// editor of a number; it shows the value times the factor of its metadata and keeps it within the range.
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class NumericValuePropertyViewModel : PropertyViewModelBase, INumericValueViewModel
	{
		private double? _Value;

		public NumericValuePropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			Refresh();
		}

		/// <summary>The shown value; null when the edited objects differ. Setting it writes it to all of them.</summary>
		public double? Value
		{
			get => _Value;
			set
			{
				if (Update(ref _Value, value) && !IsRefreshing && value.HasValue)
					Model.Value = ToModelValue(value.Value);
			}
		}

		private double Factor => (Metadata as NumericPropertyMetadataAttribute)?.Factor ?? 1;

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.Select(ToDouble).HasOneDistinctValue(out var value);
			Value = HasDifferentValues || !value.HasValue ? (double?)null : value.Value * Factor;
		}

		private object ToModelValue(double shown)
		{
			var value = Factor == 0 ? shown : shown / Factor;
			if (Metadata is INumericPropertyMetadata numeric && numeric.MinValue < numeric.MaxValue)
				value = Math.Max(numeric.MinValue, Math.Min(numeric.MaxValue, value));

			var type = Nullable.GetUnderlyingType(Model.ConnectorType) ?? Model.ConnectorType;
			if (type == typeof(object) || type == typeof(double))
				return value;

			if (type == typeof(float) || type == typeof(decimal))
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

			// Whole numbers are rounded, and kept within the range of their type.
			return Convert.ChangeType(Math.Round(value), type, CultureInfo.InvariantCulture);
		}

		private static double? ToDouble(object value)
		{
			if (value == null)
				return null;

			try
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				return null;
			}
		}
	}
}
