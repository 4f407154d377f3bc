/*
 * Binds a set of mesh models and their metadata to one merge strategy, so callers can ask whether
 * merging is possible and then run it. The metadata is copied to an array once at construction.
 * The models enumerable is kept as given and handed to the strategy on each Merge call.
 */
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
    public class MeshModelMerger
    {
        private readonly IEnumerable<MeshModel> _MeshModels;
        private readonly MeshModelMetadata[] _Metadata;
        private readonly IMeshModelMergeStrategy _MergeStrategy;

        public MeshModelMerger(IEnumerable<MeshModel> meshModels,
            IEnumerable<MeshModelMetadata> metadata, IMeshModelMergeStrategy mergeStrategy, bool isLongRunning)
        {
            this._MeshModels = meshModels;
            this._Metadata = metadata.ToArray();
            this._MergeStrategy = mergeStrategy;
            IsLongRunning = isLongRunning;
        }

        public bool IsLongRunning { get; }

        public bool CanMerge()
        {
            return this._MergeStrategy.CanMerge(this._Metadata);
        }

        /// <summary>
        /// Progress may stay null and the token default; both are passed on to the strategy
        /// unchanged.
        /// </summary>
        public MergeResult Merge(IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            return this._MergeStrategy.Merge(this._MeshModels, this._Metadata, progress, cancellationToken);
        }
    }
}
