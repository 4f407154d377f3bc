using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels
{
	/// <summary>
	/// One computed statistics function of one data group, as a row of <see cref="AdvancedStatisticsViewModel"/>:
	/// rows are grouped by <see cref="Category"/> (the function), then by <see cref="Key"/> (the data group) or
	/// <see cref="Name"/> (the characteristic).
	/// </summary>
	public class StatisticalValueViewModel
	{
		public StatisticalValueViewModel(StatisticsCharacteristic characteristic, StatisticsFunctionKey function, string key, object value)
		{
			Characteristic = characteristic;
			Function = function;
			Key = key;
			Value = value;
		}

		public StatisticsCharacteristic Characteristic { get; }

		public StatisticsFunctionKey Function { get; }

		/// <summary>The name of the data group, or null for ungrouped data.</summary>
		public string Key { get; }

		/// <summary>The name of the characteristic.</summary>
		public string Name => Characteristic?.Name;

		/// <summary>The localized name of the statistics function.</summary>
		public string Category => ResourceHelper.Get(typeof(StatisticsFunctionKey), Function.ToString());

		public object Value { get; }

		/// <summary>The value as text; numbers with the configured decimal precision.</summary>
		public string DisplayValue => Value is IFormattable
			? string.Format(CultureInfo.CurrentCulture, AdvancedStatisticsViewModel.FormatString, Value)
			: Convert.ToString(Value, CultureInfo.CurrentCulture);
	}
}
