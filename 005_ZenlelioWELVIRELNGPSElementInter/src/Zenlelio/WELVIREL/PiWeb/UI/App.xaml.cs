/*
 * WPF application class whose constructor adds nothing to the Application base.
 */
namespace Zenlelio.WELVIREL.PiWeb.UI
{
   using System.Windows;

   public class App : Application
   {
      public App()
      {
      }
   }
}
