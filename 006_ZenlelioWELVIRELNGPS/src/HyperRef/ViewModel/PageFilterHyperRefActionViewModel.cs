/*
 * Edits the type and value of a page filter action. Both setters compare with the model first, so
 * only a real change is stored and announced.
 */
using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class PageFilterHyperRefActionViewModel : HyperRefActionViewModel<PageFilterHyperRefAction>
   {
      public PageFilterHyperRefActionType Type
      {
         get => Model.Type;
         set
         {
            if (Model.Type != value)
            {
               Model.Type = value;
               RaisePropertyChanged(nameof(Type));
            }
         }
      }

      public string Value
      {
         get => Model.Value;
         set
         {
            // Strings are compared by value, so assigning equal text again leaves the model
            // untouched.
            if (Model.Value != value)
            {
               Model.Value = value;
               RaisePropertyChanged(nameof(Value));
            }
         }
      }
   }
}
