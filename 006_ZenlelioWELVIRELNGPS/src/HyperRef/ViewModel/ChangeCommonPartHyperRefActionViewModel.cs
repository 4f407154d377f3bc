/*
 * Edits a change-common-part action and keeps a local choice between interactive use and a fixed
 * parent path. The parent is cached in the view model and written to the action only while not
 * interactive, so switching modes back restores it. Whenever a Report change is raised, a
 * parts-only filtered inspection plan is rebuilt.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class ChangeCommonPartHyperRefActionViewModel : HyperRefActionViewModel
   {
      private bool _Interactive;
      private PathInformation _Parent;
      private ChangeCommonPartHyperRefAction _Action;
      private FilteringInspectionPlanModel _InspectionPlan = default(FilteringInspectionPlanModel);

      public FilteringInspectionPlanModel InspectionPlan
      {
         get => _InspectionPlan;
         private set => Set(ref _InspectionPlan, value);
      }

      public bool AllPages
      {
         get => _Action.AllPages;
         set
         {
            if (_Action.AllPages != value)
            {
               _Action.AllPages = value;
               RaisePropertyChanged(nameof(AllPages));
            }
         }
      }

      public bool ReplaceFullPath
      {
         get => _Action.ReplaceFullPath;
         set
         {
            if (_Action.ReplaceFullPath != value)
            {
               _Action.ReplaceFullPath = value;
               RaisePropertyChanged(nameof(ReplaceFullPath));
            }
         }
      }

      public bool Interactive
      {
         get => _Interactive;
         set
         {
            // Turning interactive on clears the action's parent to null while _Parent keeps the
            // chosen path; turning it off writes the cached path back to the action.
            if (Set(ref _Interactive, value))
               _Action.Parent = value ? null : _Parent;
         }
      }

      public PathInformation Parent
      {
         get => _Parent;
         set
         {
            // In interactive mode a new path is only cached, and it reaches the action when
            // Interactive is switched off.
            if (Set(ref _Parent, value) && !_Interactive)
               _Action.Parent = value;
         }
      }

      protected override void OnInitialize()
      {
         // This class derives from the non-generic base, so it checks and casts the model itself
         // and throws for any other action type.
         _Action = Model as ChangeCommonPartHyperRefAction ?? throw new Exception($"Viewmodel of type \"{GetType()}\" does not support HyperRefAction of type \"{Model.GetType()}\"");
         // Seeds the cache from the action; Interactive is still false here, so the action keeps
         // that parent.
         Parent = _Action.Parent;
      }

      protected override void OnPropertyChanged(string propertyName)
      {
         base.OnPropertyChanged(propertyName);

         // With no InspectionPlanService the plan becomes null. Otherwise it wraps the service's
         // model with a new empty Filter and shows parts only.
         if (propertyName == nameof(Report))
            InspectionPlan = Report.InspectionPlanService == null ? null : new FilteringInspectionPlanModel(Report.InspectionPlanService.InspectionPlanModel, new Filter()) { ShowPartsOnly = true };
      }
   }
}
