using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
    /// <summary>
    /// A class storing <see cref="Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel"/> raw data dynamically loaded from a raw data item.
    /// </summary>
    /// <remarks>
    /// Load the raw data with <see cref="RefreshMeshModels"/>.
    /// </remarks>
    internal class CachedRawDataMeshModelSource
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger ( typeof ( CachedRawDataMeshModelSource ) );

        private readonly IRawDataAssetProvider<RawDataItem> _RawDataAssetProvider;
        private readonly Element _Element;

        private Guid _RawDataChecksum;
        private DateTime? _RawDataMeasurementTime;

        private IEnumerable<MeshModel> _CadModels;

        private MeshModelMetadata[] _Metadata;
        /// <summary>
        /// Filled lazily while MeshModels is enumerated, and cleared only when the models are
        /// reloaded. Models from items without a measurement uuid have no entry.
        /// </summary>
        private readonly Dictionary<MeshModel, Guid> _ModelToMeasurementUuidMapping = new Dictionary<MeshModel, Guid> ();

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedRawDataMeshModelSource"/> class.
        /// </summary>
        /// <param name="rawDataAssetProvider">The provider of actual raw data items.</param>
        /// <param name="element">The element to get raw data for.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="rawDataAssetProvider"/> or <paramref name="element"/> is <c>null</c>.</exception>
        public CachedRawDataMeshModelSource ( IRawDataAssetProvider<RawDataItem> rawDataAssetProvider, Element element )
        {
            _RawDataAssetProvider = rawDataAssetProvider ?? throw new ArgumentNullException ( nameof ( rawDataAssetProvider ) );
            _Element = element ?? throw new ArgumentNullException ( nameof ( element ) );
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cad model file for deviation calculation.
        /// </summary>
        public IEnumerable<MeshModel> MeshModels => _CadModels ?? Enumerable.Empty<MeshModel> ();

        /// <summary>
        /// Gets the cad model file metadata.
        /// </summary>
        public MeshModelMetadata[] Metadata => _Metadata ?? new MeshModelMetadata[0];

        /// <summary>
        /// Gets a value indicating whether the cad mesh model is empty.
        /// </summary>
        public bool IsEmpty => _CadModels == null;

        /// <summary>
        /// Gets the size of the mesh model raw data.
        /// </summary>
        public int MeshModelSize { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the measurement uuid of the loaded model.
        /// </summary>
        /// <param name="model">The mesh model to get the measurement uuid for.</param>
        /// <returns>Returns the measurement uuid.</returns>
        public Guid? GetMeasurementUuidForModel ( MeshModel model ) => _ModelToMeasurementUuidMapping.TryGetValue ( model, out var measurementUuid ) ? measurementUuid : (Guid?)null;

        /// <summary>
        /// Combines the MD5 values into one Guid that identifies the current set of mesh files.
        /// </summary>
        private static Guid GetRawDataChecksum ( IReadOnlyList<RawDataItem> items )
        {
            switch (items.Count)
            {
                case 0:
                    return Guid.Empty;
                case 1:
                    return items[0].MD5;
                default:
                    // The checksum depends on item order, so the same files returned in a
                    // different order count as changed.
                    return CombineMD5CheckSums ( items.Select ( i => i.MD5 ) );
            }
        }

        private IEnumerable<MeshModel> LoadMeshModelsFromRawData ( IEnumerable<RawDataItem> rawDataList )
        {
            foreach (var rawData in rawDataList)
            {
                var meshModel = ModelLoader.LoadModel ( rawData.Name, rawData.Data );

                // Files the loader cannot turn into a model are skipped, so the sequence may be
                // shorter than the item list.
                if (meshModel == null)
                    continue;

                if (rawData.MeasurementUuid.HasValue)
                {
                    _ModelToMeasurementUuidMapping[meshModel] = rawData.MeasurementUuid.Value;
                }

                yield return meshModel;
            }
        }

        private static MeshModelMetadata[] LoadMeshModelMetadataFromRawData ( IEnumerable<RawDataItem> rawDataList )
        {
            return rawDataList
                   .Select ( i =>
                             {
                                 try
                                 {
                                     // Metadata is read independently of the model load. Any
                                     // failure yields null, which is filtered out, so this array
                                     // need not match MeshModels in length or order.
                                     return MeshModelMetadata.ExtractFrom ( new MemoryStream ( i.Data ), "" );
                                 }
                                 catch (Exception)
                                 {
                                     return null;
                                 }
                             } )
                   .FilterNull ()
                   .ToArray ();
        }

        private static Guid CombineMD5CheckSums ( IEnumerable<Guid> md5Checksums )
        {
            // Each Guid contributes 16 bytes, so three items hash a 48-byte stream.
            var ms = new MemoryStream ();

            foreach (var md5Checksum in md5Checksums)
            {
                var array = md5Checksum.ToByteArray ();
                ms.Write ( array, 0, array.Length );
            }

            // Rewind so the hash reads from the start of the written bytes.
            ms.Position = 0;

            return HashBuilder.ComputeHash ( ms );
        }

        /// <summary>
        /// Reloads <see cref="MeshModels"/> if the raw data assets for the element have changed since the last call.
        /// </summary>
        /// <returns>Returns <c>true</c> if the <see cref="MeshModels"/> where reloaded.</returns>
        public bool RefreshMeshModels ()
        {
            var oldRawDataChecksum = _RawDataChecksum;
            var oldLastMeasurementTime = _RawDataMeasurementTime;

            // Only files whose name maps to the mesh model format count. Null entries from the
            // provider are dropped before the format check reads their names.
            var items = _RawDataAssetProvider.GetAssetList ( _Element ).FilterNull ().Where ( m => ModelLoader.GetModelFileFormat ( m.Name ) == ModelFileFormat.MeshModel ).ToArray ();

            if (items.Length != 0)
            {
                try
                {
                    var newRawDataChecksum = GetRawDataChecksum ( items );
                    // Only the first item's measurement time is tracked. A time change on the
                    // other items alone does not trigger a reload unless their checksums change.
                    var newLastMeasurementTime = items[ 0 ].MeasurementTime;

                    // Reload when nothing is loaded yet, or when the combined checksum or the
                    // first item's measurement time differs from the cached one. A failed earlier
                    // load leaves the old state, so it is retried on the next call.
                    if (_CadModels == null || newRawDataChecksum != _RawDataChecksum || !Equals ( _RawDataMeasurementTime, newLastMeasurementTime ))
                    {
                        MeshModelSize = items.Sum ( m => m.Size );
                        _Metadata = LoadMeshModelMetadataFromRawData ( items );
                        // This sequence is deferred. Models are parsed each time MeshModels is
                        // enumerated, not here; the uuid mapping keeps the models of every
                        // enumeration until this reload clears it.
                        _ModelToMeasurementUuidMapping.Clear ();
                        _CadModels = LoadMeshModelsFromRawData ( items );
                        _RawDataChecksum = newRawDataChecksum;
                        // Set only after loading succeeds, so an exception above leaves the cached
                        // keys untouched and forces a retry.
                        _RawDataMeasurementTime = items[ 0 ].MeasurementTime;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error ( $"Error dynamically loading cad file from raw data item '{items[ 0 ].Name}'.", ex );
                }
            }
            else
            {
                // No mesh files now, so IsEmpty becomes true and MeshModels yields an empty
                // sequence.
                MeshModelSize = 0;
                _CadModels = null;
                _RawDataMeasurementTime = null;
            }

            // Compares against the values captured on entry. When an exception is caught, the
            // state is unchanged and this returns false. On the empty branch the checksum is kept,
            // so only a measurement time change is reported.
            return oldRawDataChecksum != _RawDataChecksum || !Equals ( _RawDataMeasurementTime, oldLastMeasurementTime );
        }

        #endregion
    }
}
