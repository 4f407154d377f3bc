/*
 * Wraps a statistical comparison entry of the advanced data binding filter for binding. Each
 * property reads straight from the model and passes writes to the base Set helper with an
 * expression naming the model property, so no separate copy of the values is kept.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public class StatisticalComparisonEntryViewModel : ViewModelBase<AdvancedDataBindingFilter.StatisticalComparisonEntry>
  {
    public StatisticalComparisonEntryViewModel(AdvancedDataBindingFilter.StatisticalComparisonEntry model) : base(model)
    {
    }

    public StatisticsFunctionKey Key
    {
      get { return Model.Key; }
      set { Set(() => Model.Key, value); }
    }

    public StatisticalValueCompareMode CompareMode
    {
      get { return Model.CompareMode; }
      set { Set(() => Model.CompareMode, value); }
    }

    public double Value
    {
      get { return Model.Value; }
      set { Set(() => Model.Value, value); }
    }

    /// <summary>
    /// Reuses the multi-characteristic filter entry's supported functions as the list of selectable
    /// keys.
    /// </summary>
    public StatisticsFunctionKey[] AvailableKeys { get; } = StatisticalValueMultiCharacteristicFilterEntry.SupportedFunctions;
  }
}
