/*
 * Immutable pair of a system variable name and the text shown for it in selection lists.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public class SystemVarEntryViewModel : ViewModelBase
  {
    public SystemVarEntryViewModel(string systemVar, string displayName)
    {
      SystemVar = systemVar;
      DisplayName = displayName;
    }

    public string SystemVar { get; }

    public string DisplayName { get; }
  }
}
