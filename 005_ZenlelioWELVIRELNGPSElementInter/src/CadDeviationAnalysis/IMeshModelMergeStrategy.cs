/*
 * Contract for combining several mesh models into one MergeResult: CanMerge judges from metadata
 * alone, Merge does the work with progress and cancellation.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
   using System;
   using System.Collections.Generic;

   using Zenlelio.WELVIREL.PiWeb.MeshModel;

   public interface IMeshModelMergeStrategy
   {
      bool CanMerge(MeshModelMetadata[] meshModelMetadata);

      MergeResult Merge(IEnumerable<Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel> meshModels, MeshModelMetadata[] metadata, IProgress<double> progress, System.Threading.CancellationToken cancellationToken);
   }
}
