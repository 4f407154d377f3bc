/*
 * Exposes the single Type setting of an EditableMeasurementHyperRefAction to a binding. The setter
 * compares with the model first, so assigning the current type neither writes nor notifies.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class EditableMeasurementHyperRefActionViewModel : HyperRefActionViewModel<EditableMeasurementHyperRefAction>
   {
      public EditableMeasurementHyperRefActionType Type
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
