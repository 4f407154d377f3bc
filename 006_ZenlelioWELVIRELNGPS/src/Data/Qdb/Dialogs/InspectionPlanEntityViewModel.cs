/*
 * Wraps one inspection plan entity as a row in the reorder list. The row text is the entity's path
 * relative to the shared parent, the tooltip is the full path, and the row tracks its own list
 * selection. Equality and the hash code both follow the wrapped entity, so IndexOf and lookups by
 * entity treat two wrappers of the same entity as one row.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
  internal class InspectionPlanEntityViewModel : Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelBase
  {
    private PathInformation _CommonParent;
    private bool _IsSelected;

    public IInspectionPlanEntity Entity { get; private set; }

    public InspectionPlanEntityViewModel(IInspectionPlanEntity entity, PathInformation commonParent)
    {
      this.Entity = entity;
      this._CommonParent = commonParent;
    }

    public bool IsSelected
    {
      get => this._IsSelected;
      set
      {
        this.Set<bool>(ref this._IsSelected, value, nameof (IsSelected));
        this.RaisePropertyChanged(nameof (IsSelected));
      }
    }

    /// <summary>
    /// Relative to the common parent, so rows under the same part show only the part of the path
    /// that differs.
    /// </summary>
    public string Text => this.Entity.Path.AsRelativePathStringTo(this._CommonParent);

    public string Tooltip => this.Entity.Path.ToString();

    public override string ToString() => this.Text;

    public override int GetHashCode() => this.Entity.GetHashCode();

    /// <summary>
    /// Matches GetHashCode above: two wrappers of equal entities count as equal even when they are
    /// different instances.
    /// </summary>
    public override bool Equals(object obj) => obj is InspectionPlanEntityViewModel planEntityViewModel && object.Equals(planEntityViewModel.Entity, this.Entity);
  }
}
