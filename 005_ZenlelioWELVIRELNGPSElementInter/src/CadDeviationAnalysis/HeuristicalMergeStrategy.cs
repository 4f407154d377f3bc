/*
 * Merges the deviation-carrying parts of several mesh models into one part and records which
 * source model each merged deviation value list came from. VerifyCanMerge checks the metadata
 * first. Merge then collects each model's part holding a "deviation" value list, numbering every
 * such list in encounter order against its model. It hands the parts to ModelValueMerger and pairs
 * the merged part's deviation lists with that numbering by position. CanMerge reports the same
 * metadata check as a boolean.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
    internal class HeuristicalMergeStrategy : IMeshModelMergeStrategy
    {
        /// <summary>
        /// Only models whose metadata has a deviation entry are checked: any of them with more than
        /// one part throws, and so does having none at all. Models without deviation data may have
        /// any part count.
        /// </summary>
        private static void VerifyCanMerge(MeshModelMetadata[] meshModels)
        {
            var meshModelsWithDeviationData =
                meshModels.Where(m => m.MeshValueEntries.Any(e => e.IsDeviation)).ToArray();

            if (meshModelsWithDeviationData.Any(m => m.PartCount > 1))
            {
                throw new NotSupportedException("Cannot merge meshModels with multiple parts per model.");
            }

            if (meshModelsWithDeviationData.IsEmpty())
            {
                throw new NotSupportedException("At least one part must contain deviation data.");
            }
        }

        public MergeResult Merge(IEnumerable<MeshModel> meshModels, MeshModelMetadata[] metadata,
            IProgress<double> progress, CancellationToken cancellationToken)
        {
            VerifyCanMerge(metadata);


            #region Fill parts with and without deviations

            var partsWithDeviation = new List<MeshModelPart>(metadata.Length);
            var modelByValueIndex = new Dictionary<int, MeshModel>();

            ExtractionRecord<MeshValueList, MeshModel> extractionRecord = new ExtractionRecord<MeshValueList, MeshModel>();

            int processedCount = 0;

            foreach (MeshModel meshModel in meshModels)
            {
                processedCount++;

                // Only models with deviation data are limited to one part, so the part carrying
                // deviation data is looked up; models without it yield no part here.
                MeshModelPart part = meshModel.Parts.FirstOrDefault(p => p.ContainsMeshValueList("deviation"));
                if (part != null)
                {
                    partsWithDeviation.Add(part);
                    foreach (MeshValueList _ in part.GetMeshValueLists("deviation"))
                    {
                        // Keys are the running count, so they form 0, 1, 2… with one key per
                        // deviation list; a part with two lists maps two keys to the same model.
                        modelByValueIndex.Add(modelByValueIndex.Count, meshModel);
                    }
                }

                if (progress != null)
                {
                    // Collection fills the first 40% of progress and is measured against the
                    // metadata count, e.g. the 2nd of 5 entries reports 0.4 * 2 / 5 = 0.16.
                    progress.Report(0.4 * processedCount / metadata.Length);
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancelling only stops collection; the merge below still runs on the parts
                    // gathered so far.
                    break;
                }
            }
            #endregion

            #region merge

            // The first collected part is the base and the rest are merged into it; First throws
            // when no part carried a "deviation" list.
            MeshModelPart mergedModel = new ModelValueMerger("deviation", 2d, 2d)
            {
                Progress = new NestedProgress(progress, 0.4, 0.6),
                CancellationToken = cancellationToken
            }.CreateCombinedModel(partsWithDeviation.First(), partsWithDeviation.SkipFirst().ToArray());
            #endregion

            #region fill extraction record

            int index = 0;

            foreach (MeshValueList meshValueList in mergedModel.GetMeshValueLists("deviation"))
            {
                // Pairing is by position, so a merged part with more deviation lists than were
                // counted above throws KeyNotFoundException.
                extractionRecord.AddEntry(meshValueList, modelByValueIndex[index++]);
            }
            #endregion

            return new MergeResult(mergedModel, extractionRecord);
        }

        /// <summary>
        /// Any exception from the check, not only NotSupportedException, yields false.
        /// </summary>
        public bool CanMerge(MeshModelMetadata[] meshModelMetadata)
        {
            try
            {
                VerifyCanMerge(meshModelMetadata);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
