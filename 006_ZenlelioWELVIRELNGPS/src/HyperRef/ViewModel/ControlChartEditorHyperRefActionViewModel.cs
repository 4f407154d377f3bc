/*
 * Lets an editor read and change the control chart type of its typed action, raising a
 * notification only when the assigned type differs from the stored one.
 */
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class ControlChartEditorHyperRefActionViewModel : HyperRefActionViewModel<ControlChartEditorHyperRefAction>
   {
      public ControlChartType Type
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
