/*
 * Wraps a chart configuration for display and classifies it as Auto, Default or UserDefined. The
 * short constructor first normalizes the model with GetModel, then classifies it with GetType.
 * Name and Identifier depend on that classification.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class ChartConfigurationViewModel : ViewModelBase<ChartConfiguration>
	{
		public ChartConfigurationViewModel(ChartConfiguration model, IMessenger messenger = null) : this(GetModel(model), GetType(model), messenger)
		{
		}

		public ChartConfigurationViewModel(ChartConfiguration model, ChartConfigurationType type, IMessenger messenger = null) : base(model, messenger)
		{
			Type = type;
		}

		public ChartConfigurationType Type { get; }

		/// <summary>
		/// Default configurations show the localized enum name rather than the model's identifier.
		/// </summary>
		public string Name => Type != ChartConfigurationType.Default ? Model.Identifier : new LocalizableEnumConverter(typeof(ChartConfigurationType)).ConvertToString(Type);

		/// <summary>
		/// A DefaultControlChartConfiguration wrapper supplies its OriginalIdentifier; any other
		/// model falls back to Name.
		/// </summary>
		public string Identifier => (Model as DefaultControlChartConfiguration)?.OriginalIdentifier ?? Name;

		public override string ToString()
		{
			return Name;
		}

		private static ChartConfiguration GetModel(ChartConfiguration model)
		{
			// Auto configurations, existing wrappers and non-default configurations are kept as
			// they are; only a plain configuration whose IsDefault is true gets wrapped.
			if (model is DefaultControlChartConfiguration || model is AutoControlChartConfiguration || !model.IsDefault())
				return model;
			return new DefaultControlChartConfiguration(model);
		}

		private static ChartConfigurationType GetType(ChartConfiguration model)
		{
			// Auto is tested first, so an auto configuration is classed Auto even if IsDefault
			// would report true.
			if (model is AutoControlChartConfiguration)
				return ChartConfigurationType.Auto;
			if (model is DefaultControlChartConfiguration || model.IsDefault())
				return ChartConfigurationType.Default;
			return ChartConfigurationType.UserDefined;
		}
	}
}
