namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
   /// <summary>
   ///    <see cref="StatisticsDataType"/> is the datatype that will be used for display the data.
   /// </summary>
   public enum StatisticsDataType
   {
      /// <summary>
      /// measurements deviation values
      /// </summary>
      Deviation,

      /// <summary>
      /// Statistic stored with the data set; its text form comes from StatisticsDataTypeConverter.
      /// </summary>
      Cm,

      /// <summary>
      /// Statistic stored with the data set; its text form comes from StatisticsDataTypeConverter.
      /// </summary>
      Cmk,

      /// <summary>
      /// measurements maximum values
      /// </summary>
      Maximum,

      /// <summary>
      /// measurements mean values
      /// </summary>
      Mean,

      /// <summary>
      /// measurements minimum values
      /// </summary>
      Minimum,

      /// <summary>
      /// range of measurements
      /// </summary>
      Range,

      /// <summary>
      /// standard deviation of the samples of the measurements
      /// </summary>
      StandardDeviation,

      /// <summary>
      /// variance of the measurements
      /// </summary>
      Variance,
   }
}
