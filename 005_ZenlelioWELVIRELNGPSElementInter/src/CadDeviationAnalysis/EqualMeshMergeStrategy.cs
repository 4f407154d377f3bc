/*
 * Merges several mesh models that share one triangulation into a single part that carries the
 * deviation value lists of all of them. VerifyCanMerge checks the metadata first. Merge then walks
 * the models in order and takes metadata, meshes, edges and thumbnail from the first model's only
 * part. It collects every "deviation" list and records in an ExtractionRecord which model each
 * list came from. CanMerge runs the same checks and turns any exception into false.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Zenlelio.WELVIREL.PiWeb.Common.Collections;
  using Zenlelio.WELVIREL.PiWeb.MeshModel;


  internal class EqualMeshMergeStrategy : IMeshModelMergeStrategy {
    /// <summary>
    /// Every model must have exactly one part, and at least one model must carry deviation data.
    /// </summary>
    private static void VerifyCanMerge(MeshModelMetadata[] meshModelMetadata) {
      // A model counts as having deviation data if any of its value entries is flagged
      // IsDeviation.
      MeshModelMetadata[] meshModelsWithDeviation = meshModelMetadata.Where(m => m.MeshValueEntries.Any(e => e.IsDeviation)).ToArray();

      if (meshModelMetadata.Any(m => m.PartCount > 1)) {
        throw new NotSupportedException("Cannot merge meshModels with multiple parts per model.");
      }

      if (meshModelsWithDeviation.IsEmpty()) {
        throw new NotSupportedException("At least one part must contain deviation data.");
      }


      // With a single model, the hash checks are skipped.
      if (meshModelMetadata.IsSingle()) {
        return;
      }

      // Guid.Empty marks a model without a triangulation hash.
      if (meshModelMetadata.Any(m => m.TriangulationHash == Guid.Empty)) {
        throw new NotSupportedException("At least one model does not contain a triangulation hash.");
      }

      // All hashes must be equal, so the lists from every model fit the first model's meshes.
      if (meshModelMetadata.Distinct(m => m.TriangulationHash).IsMultiple()) {
        throw new NotSupportedException("The models have different triangulations.");
      }
    }


    public MergeResult Merge(IEnumerable<MeshModel> meshModels, MeshModelMetadata[] metadata, IProgress<double> progress, CancellationToken cancellationToken) {
      VerifyCanMerge(metadata);

      var mergeRecord = new ExtractionRecord<MeshValueList, MeshModel>();
      MeshModelPart mergedModelPart = null;
      int processedModels = 0;

      var meshLists = new List<MeshValueList>();

      using (var modelEnumerator = meshModels.GetEnumerator()) {
        while (modelEnumerator.MoveNext()) {
          var model = modelEnumerator.Current;
          // Single throws unless the model has exactly one part.
          var part = model.Parts.Single();

          // Only the first model's part is kept as the geometry source.
          mergedModelPart = mergedModelPart ?? part;
          var meshValueLists = part.GetMeshValueLists("deviation");

          // The record is dictionary-backed, so adding the same list instance twice throws.
          meshValueLists.ForEach(d => mergeRecord.AddEntry(d, model));
          meshLists.AddRange(meshValueLists);

          // Progress counts against metadata.Length: with three models it reports 1/3, 2/3 and
          // then 1.
          progress?.Report((double) ++processedModels / metadata.Length);
          // Cancellation stops the loop and returns the lists gathered so far instead of throwing.
          if (cancellationToken.IsCancellationRequested) {
            break;
          }
        }
      }

      return new MergeResult(new MeshModelPart(mergedModelPart.Metadata, mergedModelPart.Meshes, mergedModelPart.Edges, meshLists, mergedModelPart.Thumbnail), mergeRecord);
    }


    public bool CanMerge(MeshModelMetadata[] meshModelMetadata) {
      try {
        VerifyCanMerge(meshModelMetadata);
        return true;
      } catch {
        return false;
      }
    }
  }
}
