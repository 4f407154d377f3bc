/*
 * Wraps one attribute definition as a checkable entry in an attribute picker, exposing the
 * definition's description and a checked flag stored through the base Set.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
   using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

   public class AttributeFilterItem : ViewModelBase<AbstractAttributeDefinition>
   {
      #region Fields

      private bool _IsChecked;

      #endregion

      #region Constructors

      public AttributeFilterItem(AbstractAttributeDefinition model) : base(model)
      {
      }

      #endregion

      #region Properties

      public string Description
      {
         get { return this.Model.Description; }
      }

      /// <summary>
      /// Checked while a value filter exists for this attribute: CreateValueFilter and
      /// UpdateFilters set it, and removing the filter clears it.
      /// </summary>
      public bool IsChecked
      {
         get { return this._IsChecked; }
         set { this.Set(ref this._IsChecked, value); }
      }

      #endregion
   }
}
