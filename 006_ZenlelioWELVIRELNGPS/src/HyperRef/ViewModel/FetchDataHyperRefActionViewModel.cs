/*
 * Binds the FetchDataForAllPages flag of the typed action to an editor; the model is updated and a
 * notification raised only when the flag changes.
 */
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class FetchDataHyperRefActionViewModel : HyperRefActionViewModel<FetchDataHyperRefAction>
   {
      public bool FetchDataForAllPages
      {
         get => Model.FetchDataForAllPages;
         set
         {
            if (Model.FetchDataForAllPages != value)
            {
               Model.FetchDataForAllPages = value;
               RaisePropertyChanged(nameof(FetchDataForAllPages));
            }
         }
      }
   }
}
