/*
 * Presents the flags of a page data binding action to an editor as separate booleans, plus the
 * interactive filter dialog switch. Each flag property reads one bit of the model's PageFilterType
 * with Has. Its setter sets or clears only that bit with Add or Remove and leaves the others
 * untouched.
 */
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class PageDataBindingHyperRefActionViewModel : HyperRefActionViewModel<PageDataBindingHyperRefAction>
   {
      public bool IsInteractiveMode
      {
         // Maps to the model's InteractiveFilterDialog; like the flag setters below, it notifies
         // on every assignment, even an unchanged one.
         get => Model.InteractiveFilterDialog;
         set
         {
            Model.InteractiveFilterDialog = value;
            RaisePropertyChanged(nameof(IsInteractiveMode));
         }
      }

      public bool ApplyCharacertisticSorting
      {
         get => Model.PageFilterType.Has(PageDataBindingHyperRefActionType.ApplyCharacteristicSorting);
         set
         {
            // For example, if PageFilterType holds ApplyCharacteristicSorting and
            // ApplyMeasurementFilter, assigning false here leaves only ApplyMeasurementFilter.
            Model.PageFilterType = value ? Model.PageFilterType.Add(PageDataBindingHyperRefActionType.ApplyCharacteristicSorting) : Model.PageFilterType.Remove(PageDataBindingHyperRefActionType.ApplyCharacteristicSorting);
            RaisePropertyChanged(nameof(ApplyCharacertisticSorting));
         }
      }

      public bool ApplyMeasurementSorting
      {
         get => Model.PageFilterType.Has(PageDataBindingHyperRefActionType.ApplyMeasurementSorting);
         set
         {
            Model.PageFilterType = value ? Model.PageFilterType.Add(PageDataBindingHyperRefActionType.ApplyMeasurementSorting) : Model.PageFilterType.Remove(PageDataBindingHyperRefActionType.ApplyMeasurementSorting);
            RaisePropertyChanged(nameof(ApplyMeasurementSorting));
         }
      }

      public bool ApplyMeasurementFilter
      {
         get => Model.PageFilterType.Has(PageDataBindingHyperRefActionType.ApplyMeasurementFilter);
         set
         {
            // The enum property is reassigned whole, since Add and Remove return a new combination
            // rather than changing the stored value in place.
            Model.PageFilterType = value ? Model.PageFilterType.Add(PageDataBindingHyperRefActionType.ApplyMeasurementFilter) : Model.PageFilterType.Remove(PageDataBindingHyperRefActionType.ApplyMeasurementFilter);
            RaisePropertyChanged(nameof(ApplyMeasurementFilter));
         }
      }

      public bool ApplyCharacteristicFilter
      {
         get => Model.PageFilterType.Has(PageDataBindingHyperRefActionType.ApplyCharacteristicFilter);
         set
         {
            Model.PageFilterType = value ? Model.PageFilterType.Add(PageDataBindingHyperRefActionType.ApplyCharacteristicFilter) : Model.PageFilterType.Remove(PageDataBindingHyperRefActionType.ApplyCharacteristicFilter);
            RaisePropertyChanged(nameof(ApplyCharacteristicFilter));
         }
      }
   }
}
