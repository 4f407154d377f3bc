/*
 * Wraps a system variable comparison entry for binding, matching its stored variable name against
 * the selectable entries the caller supplies.
 */
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public class SystemVarComparisonEntryViewModel : ViewModelBase<AdvancedDataBindingFilter.SystemVarComparisonEntry>
  {
    public SystemVarComparisonEntryViewModel(SystemVarEntryViewModel[] availableSystemVars, AdvancedDataBindingFilter.SystemVarComparisonEntry model)
      : base(model)
    {
      AvailableSystemVars = availableSystemVars;
    }

    public SystemVarEntryViewModel SystemVar
    {
      // Maps the stored name back to an entry by equality, so a name that is not among
      // AvailableSystemVars reads as null.
      get { return AvailableSystemVars.FirstOrDefault(sv => Equals(sv.SystemVar, Model.SystemVar)); }
      // Only the name reaches the model, and assigning null stores null.
      set { Set(() => Model.SystemVar, value?.SystemVar); }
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

    public SystemVarEntryViewModel[] AvailableSystemVars { get; }
  }
}
