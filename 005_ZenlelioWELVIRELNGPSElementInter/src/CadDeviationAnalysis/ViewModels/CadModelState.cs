namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.ViewModels
{
   /// <summary>
   /// GetState picks one of these with the priority Loading, Error, Pending, Loaded, Empty.
   /// </summary>
   internal enum CadModelState
   {
      /// <summary>
      /// There's no cad model at all.
      /// </summary>
      Empty,

      /// <summary>
      /// A cad model is loaded and works as intended.
      /// </summary>
      Loaded,

      /// <summary>
      /// Cad data (e.g. calculation or loading) is currently in progress.
      /// </summary>
      Loading,

      /// <summary>
      /// A cad model is available but not loaded yet.
      /// </summary>
      Pending,

      /// <summary>
      /// Cad data has been loaded but got an error.
      /// </summary>
      Error
   }
}
