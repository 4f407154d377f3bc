/*
 * Turns a formplot property into a name and a display string. The value is formatted once, in the
 * constructor, according to its runtime type and the current culture.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels
{
   public class PlotPropertyViewModel : ViewModelBase<PiWeb.Formplot.FileFormat.Property>
   {
      public PlotPropertyViewModel(PiWeb.Formplot.FileFormat.Property model) : base(model)
      {
         switch (model.Value)
         {
            case double d:
               // N3 gives three decimals with group separators, e.g. 1234.5 becomes "1,234.500"
               // under an English culture.
               Value = d.ToString("N3", CultureInfo.CurrentCulture);
               break;
            case int i:
               Value = i.ToString(CultureInfo.CurrentCulture);
               break;
            case DateTime dateTime:
               Value = dateTime.ToString("g", CultureInfo.CurrentCulture);
               break;
            case TimeSpan timeSpan:
               Value = timeSpan.ToString("g", CultureInfo.CurrentCulture);
               break;
            default:
               // Any other type, including a null value, is left to the property's own
               // GetStringValue.
               Value = model.GetStringValue();
               break;
         }
      }

      public string Name => Model.Name;
      public string Value { get; }
   }
}
