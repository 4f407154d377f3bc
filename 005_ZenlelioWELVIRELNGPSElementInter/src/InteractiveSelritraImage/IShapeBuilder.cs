/*
 * Contract for producing scene groups to render and the color of a single CAD point. Being
 * IDisposable, each builder must be disposed after use.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
   using System;
   using System.Collections.Generic;
   using System.Windows.Media;

   using static Zenlelio.WELVIREL.NGPS.Element.CadPlotDataHelper;
   using Zenlelio.DortaRa.SimpleX;
   using Zenlelio.DortaRa.SimpleX.Extensions;

   using Colors = System.Windows.Media.Colors;

   internal interface IShapeBuilder : IDisposable
   {


      IEnumerable<SceneGroup> Build();

      Color GetColor(CadPointDataItem point);
   }
}
