/*
 * Exposes the settings of a built-in HyperRef action to an editor. Each property writes straight
 * through to the typed model and raises a change notification. The filename also has a derived
 * display form, and initialization forces a default print scale.
 */
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class BuiltInHyperRefActionViewModel : HyperRefActionViewModel<BuiltInHyperRefAction>
   {
      /// <summary>
      /// ActionType, ShowPrintDialog, SelectedPrintScaleOption, OpenFileAfterExport and
      /// CompressImages store the value without comparing it first, so every assignment raises a
      /// notification, even when the value is unchanged.
      /// </summary>
      public BuiltInHyperRefActionType ActionType
      {
         get => Model.Type;
         set
         {
            Model.Type = value;
            RaisePropertyChanged(nameof(ActionType));
         }
      }

      public bool ShowPrintDialog
      {
         get => Model.ShowPrintDialog;
         set
         {
            Model.ShowPrintDialog = value;
            RaisePropertyChanged(nameof(ShowPrintDialog));
         }
      }

      public PrintScaleOptions SelectedPrintScaleOption
      {
         get => Model.PrintScaleOption;
         set
         {
            Model.PrintScaleOption = value;
            RaisePropertyChanged(nameof(SelectedPrintScaleOption));
         }
      }

      public bool? OpenFileAfterExport
      {
         get => Model.OpenFileAfterExport;
         set
         {
            Model.OpenFileAfterExport = value;
            RaisePropertyChanged(nameof(OpenFileAfterExport));
         }
      }

      public bool CompressImages
      {
         get => Model.CompressImages;
         set
         {
            Model.CompressImages = value;
            RaisePropertyChanged(nameof(CompressImages));
         }
      }

      public string Filename
      {
         get => Model.Filename;
         set
         {
            if (Model.Filename != value)
            {
               // DisplayFilename is raised as well, because it is recomputed from Filename on
               // every read and a bound view would otherwise show stale text.
               Model.Filename = value;
               RaisePropertyChanged(nameof(DisplayFilename));
               RaisePropertyChanged(nameof(Filename));
            }
         }
      }

      /// <summary>
      /// Evaluated anew on each read from the model's variable expression in the context of
      /// OwnerElement, so no result is cached.
      /// </summary>
      public string DisplayFilename => Model.EvaluateVariableExpression(OwnerElement, Filename);

      public bool UseFilename
      {
         get => Model.UseFilename;
         set
         {
            if (Model.UseFilename != value)
            {
               Model.UseFilename = value;
               RaisePropertyChanged(nameof(UseFilename));
            }
         }
      }

      protected override void OnInitialize()
      {
         // The base check that Model is a BuiltInHyperRefAction must run before the setter below
         // touches Model. That setter then overwrites the model's print scale with
         // ShrinkToPrintableArea and notifies.
         base.OnInitialize();

         SelectedPrintScaleOption = PrintScaleOptions.ShrinkToPrintableArea;
      }
   }
}
