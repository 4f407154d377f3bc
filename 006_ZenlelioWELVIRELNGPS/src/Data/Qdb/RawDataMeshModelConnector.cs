/*
 * Connects mesh-model files stored as raw data on a set of target entities to the mesh model
 * connector interface: listing, thumbnails, loading, update checks and upload. Setting
 * TargetEntities raises AvailableModelsChanged. The listing and loading methods go through those
 * targets via the raw data service and keep only entries the helper accepts as CAD models. The
 * listing methods also cache the entries they find in _AvailableModels, which GetThumbnailAsync
 * reads, so thumbnails can be found only after a listing call. RefreshModel relies on
 * GetModelStatusCore to match files by name, optionally through a version mask, and to decide
 * whether a newer file replaces the current model.
 */
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using log4net;
using MeshModel = Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;
    /// <summary>
    /// Provides cad models from the database backend using qdb raw data services.
    /// </summary>
    public class RawDataMeshModelConnector : IBidirectionalMeshModelConnector
    {
        /// <summary>
        /// Required, so the constructor throws on null.
        /// </summary>
        private readonly IRawDataService _RawDataService;

        /// <summary>
        /// Entities whose raw data holds the models. When null or empty, nothing is listed or
        /// loaded, and upload needs exactly one entity.
        /// </summary>
        private RawDataTargetEntity[] _TargetEntities;

        /// <summary>
        /// Cache of valid CAD entries from the most recent listing call, null until one has run.
        /// </summary>
        private RawDataInformation[] _AvailableModels;

        public RawDataMeshModelConnector(IRawDataService rawDataService)
        {
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
        }

        /// <summary>
        /// Every assignment, even of the same array, raises AvailableModelsChanged so listeners
        /// query again.
        /// </summary>
        public RawDataTargetEntity[] TargetEntities
        {
            get => _TargetEntities;
            set
            {
                _TargetEntities = value;
                OnAvailableModelsChanged();
            }
        }

        private void AvailableModelsChangedHandler(object sender, RawDataChangedEventArgs e)
        {
            OnAvailableModelsChanged();
        }

        /// <summary>
        /// Returns null when updates are off. Otherwise it matches files named name + ".meshModel"
        /// case-insensitively, masking both sides in RegexMask mode, and sorts the matches so the
        /// first is the newest. Status is None for null input and Missing when nothing matches. It
        /// is NewVersion, with the loaded model and file name, when a different file or Guid is
        /// found, and OK otherwise.
        /// </summary>
        private Tuple<MeshModelStatus, MeshModel.MeshModel, string> GetModelStatusCore(IEnumerable<RawDataInformation> rawDataInformations, MeshModelUpdateSettings updateSettings, Guid uuid, string name)
        {
            if (updateSettings == null || updateSettings.UpdateMode == MeshModelUpdateMode.None)
            {
                return null;
            }

            MeshModelStatus modelStatus = MeshModelStatus.None;
            MeshModel.MeshModel meshModel = null;
            string fileName = "";
            MeshModelVersionMaskRegex versionMaskRegex = null;

            // Without a mask object, RegexMask mode uses exact name matching, so a differently
            // named version is never picked up.
            if (updateSettings.UpdateMode == MeshModelUpdateMode.RegexMask && updateSettings.VersionMaskRegex != null)
            {
                versionMaskRegex = updateSettings.VersionMaskRegex;
            }

            var availableModels = new List<RawDataInformation>();

            // Compare filenames case insensitive, because a mesh model file name might be in any case when placed manually.
            var modelName = name + ".meshModel";
            // Masking both sides lets versioned file names that differ only in the masked part
            // match the same model.
            var maskedModelName = versionMaskRegex != null ? versionMaskRegex.MaskName(modelName) : modelName;

            if (rawDataInformations != null)
            {
                foreach (var item in rawDataInformations)
                {
                    if (string.Equals(maskedModelName, versionMaskRegex != null ? versionMaskRegex.MaskName(item.FileName) : item.FileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        availableModels.Add(item);
                    }
                }

                if (availableModels.Count > 0)
                {
                    // Logical comparison with swapped arguments sorts in descending order by
                    // embedded numbers. For example, "gear_v10.meshModel" comes before
                    // "gear_v9.meshModel", so index 0 is the newest version.
                    availableModels.Sort((i1, i2) => StringLogicalComparer.Default.Compare(i2.FileName, i1.FileName));

                    RawData rawData = null;
                    MeshModel.MeshModel model = null;
                    modelStatus = MeshModelStatus.OK;
                    switch (updateSettings.UpdateMode)
                    {
                        // Guid mode only considers a file with exactly the model's name. If such a
                        // file exists, it is downloaded and its metadata Guid is compared to uuid;
                        // a different Guid means the file was replaced. If the top file has
                        // another name, the status stays OK.
                        case MeshModelUpdateMode.Guid:
                            // Compare filenames case insensitive, because a mesh model file name might be in any case when placed manually.
                            if (string.Equals(availableModels[0].FileName, modelName, StringComparison.OrdinalIgnoreCase))
                            {
                                rawData = _RawDataService.GetRawData(availableModels[0]).Result;
                                model = MeshModel.MeshModel.Deserialize(new System.IO.MemoryStream(rawData.Data));
                                if (model.Metadata.Guid != uuid)
                                {
                                    modelStatus = MeshModelStatus.NewVersion;
                                }
                            }
                            break;

                        // Mask mode reports a new version when the newest matching file is not the
                        // one currently named, and downloads nothing at this step.
                        case MeshModelUpdateMode.RegexMask:
                            if (!string.Equals(availableModels[0].FileName, modelName, StringComparison.OrdinalIgnoreCase))
                            {
                                modelStatus = MeshModelStatus.NewVersion;
                            }
                            break;
                    }

                    if (modelStatus == MeshModelStatus.NewVersion)
                    {
                        // Guid mode has already downloaded and parsed the file, and reusing it
                        // here avoids a second fetch.
                        if (rawData == null)
                        {
                            rawData = _RawDataService.GetRawData(availableModels[0]).Result;
                        }

                        if (model == null)
                        {
                            model = MeshModel.MeshModel.Deserialize(new System.IO.MemoryStream(rawData.Data));
                        }

                        // When a mesh model is replaced by another file, it keeps its name.
                        model.SynchronizeMetadataName(rawData.FileName);
                        meshModel = model;
                        fileName = rawData.FileName;
                    }
                }
                else
                {
                    modelStatus = MeshModelStatus.Missing;
                }
            }

            return Tuple.Create(modelStatus, meshModel, fileName);
        }

        private void OnAvailableModelsChanged()
        {
            this.AvailableModelsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns all valid CAD entries across the targets and checks for cancellation before each
        /// target's request. Entries with the same file name on different targets are all kept.
        /// </summary>
        public async Task<IEnumerable<RawDataInformation>> GetAvailableModelInformationsAsync(CancellationToken ct)
        {
            var targets = _TargetEntities;
            var result = new List<RawDataInformation>();

            if (targets != null)
            {
                foreach (var target in targets)
                {
                    ct.ThrowIfCancellationRequested();

                    var rawDataInformations = await _RawDataService.GetRawDataInfo(target, ct);
                    _AvailableModels = rawDataInformations.Where(i => RawDataHelper.IsValidCadModel(i.FileName)).ToArray();
                    result.AddRange(_AvailableModels);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for missing or disabled settings, as GetModelStatusCore does. Parts and
        /// file name are filled only for NewVersion. If anything throws, the error is logged and
        /// the method returns an update with status None, no parts and an empty file name, because
        /// the status is assigned only after the core call completes.
        /// </summary>
        public MeshModelPartUpdate RefreshModel(IEnumerable<RawDataInformation> rawDataInformations, Guid uuid, string name, MeshModelUpdateSettings updateSettings)
        {
            if (updateSettings == null || updateSettings.UpdateMode == MeshModelUpdateMode.None)
            {
                return null;
            }

            MeshModelStatus modelStatus = MeshModelStatus.None;
            var fileName = "";
            MeshModelPart[] parts = null;

            try
            {
                var modelStatusCore = GetModelStatusCore(rawDataInformations, updateSettings, uuid, name);
                modelStatus = modelStatusCore.Item1;
                if (modelStatus == MeshModelStatus.NewVersion)
                {
                    parts = modelStatusCore.Item2.Parts.ToArray();
                    fileName = modelStatusCore.Item3;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error refreshing cad model: " + ex.Message, ex);
                // errors can not be passed into ProvideModel so error will be logged an default values will be returned
            }

            return new MeshModelPartUpdate(uuid, name, parts, fileName, modelStatus);
        }

        /// <summary>
        /// Goes through the targets the same way as GetAvailableModelInformationsAsync but returns
        /// distinct file names. A name found on two targets appears once, and names differing only
        /// in case are kept apart.
        /// </summary>
        public async Task<IEnumerable<string>> GetAvailableModelsAsync(CancellationToken ct)
        {
            var targets = _TargetEntities;
            var result = new List<string>();

            if (targets != null)
            {
                foreach (var target in targets)
                {
                    ct.ThrowIfCancellationRequested();

                    var rawDataInformations = await _RawDataService.GetRawDataInfo(target, ct);
                    _AvailableModels = rawDataInformations.Where(i => RawDataHelper.IsValidCadModel(i.FileName)).ToArray();
                    result.AddRange(_AvailableModels.Select(i => i.FileName));
                }
            }

            return result.Distinct();
        }

        /// <summary>
        /// Looks up the entry in the cached listing by exact, case-sensitive file name. Returns
        /// null when nothing has been listed, the name is null or unknown, the entry has no key, or
        /// the request fails or is cancelled.
        /// </summary>
        public async Task<byte[]> GetThumbnailAsync(string fileName, CancellationToken ct)
        {
            var models = _AvailableModels;
            if (models == null || fileName == null)
            {
                return null;
            }

            var meta = models.FirstOrDefault(i => i.FileName == fileName);
            byte[] data = null;
            if (meta != null && meta.KeySpecified)
            {
                try
                {
                    data = await _RawDataService.GetRawDataThumbnail(meta, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // do not inform anyone
                }
                catch (Exception)
                {
                    // thumbnail request might fail: eg QDB is not ready or offline
                }
            }

            return data;
        }

        /// <summary>
        /// Searches every target for the file name, ignoring case. With several hits it logs a
        /// warning and loads the first in descending logical order, then sets the metadata name
        /// from the stored file name. Returns null when there are no targets or no match, or when
        /// any error occurs, which is logged.
        /// </summary>
        public MeshModel.MeshModel LoadModel(string filename)
        {
            MeshModel.MeshModel result = null;
            try
            {
                var availableModels = new List<RawDataInformation>();
                if (this.TargetEntities != null && this.TargetEntities.Length > 0)
                {
                    foreach (var target in this._TargetEntities)
                    {
                        availableModels.AddRange(_RawDataService.GetRawDataInfo(target).Result.Where(info => string.Equals(filename, info.FileName, StringComparison.InvariantCultureIgnoreCase)));
                    }

                    if (availableModels.Count > 0)
                    {
                        if (availableModels.Count > 1)
                        {
                            Log.Warn("Found more than one model matching the filename '" + filename + "'. Loading the first one only.");
                        }

                        availableModels.Sort((i1, i2) => StringLogicalComparer.Default.Compare(i2.FileName, i1.FileName));

                        var rawData = _RawDataService.GetRawData(availableModels[0]).Result;
                        result = MeshModel.MeshModel.Deserialize(new System.IO.MemoryStream(rawData.Data));
                        result.SynchronizeMetadataName(rawData.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error loading cad model: " + ex.Message, ex);
                // errors can not be passed into ProvideModel so error will be logged and default values are returned
            }

            return result;
        }

        /// <summary>
        /// Logger shared by RefreshModel and LoadModel.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("MeshModelProvider");

        public event EventHandler AvailableModelsChanged;

        /// <summary>
        /// Returns without writing or notifying unless exactly one target is set. The file is named
        /// after the part's metadata name plus ".meshModel", which matches the names
        /// GetModelStatusCore looks for. Listeners are notified only after the write completes.
        /// </summary>
        public async Task UploadModel(MeshModel.MeshModelPart model)
        {
            if (_TargetEntities == null || _TargetEntities.Length != 1)
            {
                return;
            }

            var meshModel = MeshModel.MeshModel.FromMeshModelPart(model);
            var data = RawDataHelper.CreateRawDataEntry(model.Metadata.Name + ".meshModel", _TargetEntities[0], meshModel.Serialize(), -1);
            await _RawDataService.WriteRawData(data);
            OnAvailableModelsChanged();
        }
    }
}
