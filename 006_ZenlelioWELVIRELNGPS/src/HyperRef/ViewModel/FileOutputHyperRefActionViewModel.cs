/*
 * Edits the filename and content of a file output action. Each is paired with a display form that
 * evaluates variable expressions against the owner element on every read.
 */
using System.Windows;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class FileOutputHyperRefActionViewModel : HyperRefActionViewModel<FileOutputHyperRefAction>
   {
      public string Filename
      {
         get => Model.Filename;
         set
         {
            if (Model.Filename != value)
            {
               // Changing a raw value also raises its display property, since the display text is
               // recomputed from it and would otherwise stay stale in the view.
               Model.Filename = value;
               RaisePropertyChanged(nameof(DisplayFilename));
               RaisePropertyChanged(nameof(Filename));
            }
         }
      }

      public string DisplayFilename => Model.EvaluateVariableExpression(OwnerElement, Filename);

      public string Content
      {
         get => Model.Content;
         set
         {
            if (Model.Content != value)
            {
               Model.Content = value;
               RaisePropertyChanged(nameof(DisplayContent));
               RaisePropertyChanged(nameof(Content));
            }
         }
      }

      public string DisplayContent => Model.EvaluateVariableExpression(OwnerElement, Content);
   }
}
