/*
 * Hosts the image element's floaty panel in WPF: setting ViewModel makes it the data context of
 * LayoutRoot and also the FloatyContext, and the getter reads it back from LayoutRoot. A button
 * click closes the popup that contains the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
   /// <summary>
   /// Floaty view for specified view model.
   /// </summary>
   public partial class ImageElementFloatyView : FloatyViewBase
   {
      /// <summary>
      /// Creates new view.
      /// </summary>
      public ImageElementFloatyView( )
      {
         this.InitializeComponent( );
      }

      /// <summary>
      /// Get or Set the viewModel.
      /// </summary>
      public override FloatyBaseViewModel ViewModel
      {
         get
         {
            // Gives null when the data context is any other FloatyBaseViewModel type.
            return this.LayoutRoot.DataContext as ImageElementFloatyViewModel;
         }
         set
         {
            this.LayoutRoot.DataContext = value;
            this.FloatyContext = value;
         }
      }

      private void ButtonBase_OnClick( object sender, RoutedEventArgs e )
      {
         // Searches up the visual tree from the clicked element; if it has no Popup ancestor, the
         // click does nothing.
         Popup parentPopup = ( sender as DependencyObject )?.GetVisualParent<Popup>( );
         if( parentPopup != null )
         {
            parentPopup.IsOpen = false;
         }
      }
   }
}
