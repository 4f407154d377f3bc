/*
 * Edits the Type of an EditMeasurementHyperRefAction for an editor binding; the setter writes to
 * the model and notifies only when the value actually changes.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class EditMeasurementHyperRefActionViewModel : HyperRefActionViewModel<EditMeasurementHyperRefAction>
   {
      public EditMeasurementHyperRefActionType Type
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
   }
}
