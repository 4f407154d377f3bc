/*
 * Shows a 3D CAD model inside a page element and keeps it current from one of two sources: a file
 * on disk or raw data items from a provider. A file source is watched with a FileSystemWatcher,
 * and a 500 ms timer collapses bursts of change events into a single reload through UpdateCad;
 * DoUpdateData calls the same path. Static data set through SetCadData lives in CadData, while raw
 * data loads go into DynamicModel, and each path clears the other's camera settings when the model
 * changes. Serialize and Deserialize persist the source settings, camera state, view configuration
 * and label styling. Deserialize also converts several older stored layouts into CadData, and any
 * embedded XAML is checked type by type before it is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.DortaRa.SimpleX;
using FontStyle = Zenlelio.WELVIREL.NGPS.Element.FontStyle;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
    public abstract class InteractiveCadElementBase : InteractiveElement, ICadElement, IRawDataAssetConsumer<RawDataItem>
    {
        public override bool AllowDesignTimeInterAction { get; } = true;
        /// <summary>
        /// Debounce interval in milliseconds for file change events. Every event restarts the
        /// timer, so a reload happens only once 500 ms pass with no further event.
        /// </summary>
        private const int Delay = 500;
        private readonly IRawDataAssetProvider<RawDataItem> _RawDataProvider;
        /// <summary>
        /// Wildcard meaning "no name filter". GetOptions then applies only the mesh model
        /// condition, and RawDataName turns null or empty input into this value.
        /// </summary>
        private const string DefaultRawDataName = "*";
        /// <summary>
        /// Matches an item either by a file name ending in .meshModel or by the mesh model MIME
        /// type. GetOptions always includes this condition, alone or ANDed with a name filter.
        /// </summary>
        private static readonly IRawDataCondition MeshModelCondition = new RawDataOrCondition(new IRawDataCondition[] { new RawDataNameCondition(RegExTools.WildcardToRegex("*.meshModel", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-meshmodel") });

        /// <summary>
        /// Key of the raw data set behind the current DynamicModel. LoadedDynamicImageFromRawData
        /// compares it to skip reloading unchanged items.
        /// </summary>
        private Guid _CadDataMD5;
        private string _CadPath;
        private bool _FetchMultipleCadFiles;

        private FileSystemWatcher _FileWatcher;
        private Timer _ChangeTimer;

        /// <summary>
        /// Starts at the wildcard, the same value the RawDataName setter puts in place of null or
        /// empty input.
        /// </summary>
        private string _RawDataName = "*";
        private DynamicImageKind _DynamicType;
        /// <summary>
        /// File last loaded from CadPath. LoadDynamicImageFromFile compares against it to skip
        /// reloads, and it is reset whenever another source kind is active or a load fails.
        /// </summary>
        private FileInfo _LoadedFileInfo;
        private Position3? _CadRotationCenter;
        private Position3? _CadHomeRotationCenter;
        private SceneViewConfiguration _SceneViewConfiguration;
        private CadViewConfiguration _CadViewConfiguration;
        /// <summary>
        /// Model loaded from raw data, kept apart from CadData. SetDynamicCadData replaces it, and
        /// SetCadData clears it when static data is set.
        /// </summary>
        internal MeshModel DynamicModel;
        private ElementCadData _CadData;

        [I18NName("Prop." + nameof(ShowLabels), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(ShowLabels), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public bool ShowLabels
        {
            get => _ShowLabels;
            // Set raises the change; the RefreshEditorOnChange flag rebuilds the editor so
            // AdjustProperties can show or hide the label settings that depend on this flag.
            set => Set(ref _ShowLabels, value);
        }
        private bool _ShowLabels;

        [Style(true)]
        [I18NName("Prop." + nameof(LabelFontStyle), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelFontStyle), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty()]
        public FontStyle LabelFontStyle
        {
            get => _LabelFontStyle;
            set => Set(ref _LabelFontStyle, value);
        }
        private FontStyle _LabelFontStyle = FontStyle.DefaultFontStyle;

        [Style(true)]
        [I18NName("Prop." + nameof(LabelBorderStyle), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelBorderStyle), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty()]
        public BorderStyle LabelBorderStyle
        {
            get => _LabelBorderStyle;
            set => Set(ref _LabelBorderStyle, value);
        }
        private BorderStyle _LabelBorderStyle = BorderStyle.DefaultBorder;

        [Style(true)]
        [I18NName("Prop." + nameof(LabelBackground), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelBackground), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty()]
        public BrushStyle LabelBackground
        {
            get => _LabelBackground;
            set => Set(ref _LabelBackground, value);
        }
        /// <summary>
        /// White at half opacity, so labels stay readable without fully hiding the model behind
        /// them.
        /// </summary>
        private BrushStyle _LabelBackground = new BrushStyle(new SolidColorBrush(Colors.White) { Opacity = 0.5 });

        [Style(false)]
        [I18NName("Prop." + nameof(LabelHorizontalAlignment), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelHorizontalAlignment), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(EnumPropertyViewModel))]
        [EnumPropertyMetadata(ResourceType = typeof(InteractiveCadElementBase), Filter = new object[] { HorizontalAlignment.Stretch })]
        public HorizontalAlignment LabelHorizontalAlignment
        {
            get => _LabelHorizontalAlignment;
            set => Set(ref _LabelHorizontalAlignment, value);
        }
        private HorizontalAlignment _LabelHorizontalAlignment = HorizontalAlignment.Center;

        [Style(false)]
        [I18NName("Prop." + nameof(LabelVerticalAlignment), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelVerticalAlignment), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(EnumPropertyViewModel))]
        [EnumPropertyMetadata(ResourceType = typeof(InteractiveCadElementBase), Filter = new object[] { VerticalAlignment.Stretch })]
        public VerticalAlignment LabelVerticalAlignment
        {
            get => _LabelVerticalAlignment;
            set => Set(ref _LabelVerticalAlignment, value);
        }
        private VerticalAlignment _LabelVerticalAlignment = VerticalAlignment.Center;

        [I18NName("Prop." + nameof(LabelOffset), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelOffset), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty()]
        public UnitPoint LabelOffset
        {
            get => _LabelOffset;
            set => Set(ref _LabelOffset, value);
        }
        private UnitPoint _LabelOffset;

        [I18NName("Prop." + nameof(LabelText), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(LabelText), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
        public string LabelText
        {
            get => _LabelText;
            set => Set(ref _LabelText, value);
        }
        private string _LabelText;

        [I18NName("Prop." + nameof(ShowLabelIndicator), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(ShowLabelIndicator), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty()]
        public bool ShowLabelIndicator
        {
            get => _ShowLabelIndicator;
            set => Set(ref _ShowLabelIndicator, value);
        }
        private bool _ShowLabelIndicator = true;

        /// <summary>
        /// Both services are required and throw on null. New elements start at 80 x 80 mm and can
        /// be resized, rotated and moved.
        /// </summary>
        protected InteractiveCadElementBase(IRawDataAssetProvider<RawDataItem> rawDataProvider, IRawDataService rawDataService)
        : base(new UnitSize(80, 80, PageUnit.Mm), AllowedTransformation.Size | AllowedTransformation.Rotation | AllowedTransformation.Location)
        {
            _RawDataProvider = rawDataProvider ?? throw new ArgumentNullException(nameof(rawDataProvider));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            DataSourcePropertyVisible = true;
            SupportsHyperRefs = false;
        }

        /// <summary>
        /// Getter-only with no initializer, so the value stays false.
        /// </summary>
        public override bool TabStopEnabled { get; }

        [Browsable(false)]
        public override MeasurementDataType RequestedMeasurementDataOnUpdate
        {
            // Measurement data is never requested on update; the CAD content comes from files or
            // raw data items instead.
            get { return MeasurementDataType.None; }
        }

        [I18NName("Prop." + nameof(DynamicType), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(DynamicType), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        [EnumPropertyMetadata(ResourceType = typeof(DynamicImageKind), Filter = new object[] { DynamicImageKind.FromMountedDocument, DynamicImageKind.FromRdCadModel, DynamicImageKind.FromPartCadModel })]
        public DynamicImageKind DynamicType
        {
            get => _DynamicType;
            set
            {
                // Set returns true only on a real change. Only then is the watcher reconfigured,
                // and in every mode except file mode it ends up switched off.
                if (Set(ref _DynamicType, value))
                    UpdateFileWatcher();
            }
        }

        /// <summary>
        /// The base border is kept only while no CAD data is present, so an empty element still
        /// shows its outline.
        /// </summary>
        public override bool NeedBorder => base.NeedBorder && !CadData.HasCadData;

        [Browsable(false)]
        public SceneViewConfiguration SceneViewConfiguration
        {
            get => _SceneViewConfiguration;
            set => Set(ref _SceneViewConfiguration, value);
        }

        [Browsable(false)]
        public CadViewConfiguration CadViewConfiguration
        {
            // Falls back to the default configuration when nothing is set. Serialize checks the
            // field, not this getter, so the default is never written out.
            get => _CadViewConfiguration ?? CadViewConfiguration.Default;
            set => Set(ref _CadViewConfiguration, value);
        }

        [Browsable(false)]
        public CameraState CadCameraState { get; set; }

        [Browsable(false)]
        internal CameraState CadHomeCameraState { get; set; }

        [Browsable(false)]
        internal Position3? CadHomeRotationCenter
        {
            get { return _CadHomeRotationCenter; }
            set { _CadHomeRotationCenter = value; }
        }

        [Browsable(false)]
        internal Position3? CadRotationCenter
        {
            get { return _CadRotationCenter; }
            set { _CadRotationCenter = value; }
        }

        [I18NName("Prop." + nameof(CadPath), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(CadPath), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(ImagePathPropertyViewModel))]
        public string CadPath
        {
            get => _CadPath;
            set
            {
                // Changing the path re-targets the watcher at the new file's directory. No load
                // happens here; that waits for the next UpdateCad.
                if (Set(ref _CadPath, value))
                    UpdateFileWatcher();
            }
        }

        [I18NName("Prop." + nameof(FetchMultipleCadFiles), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(FetchMultipleCadFiles), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
        [EditorProperty()]
        [PropertyMetadata(Default = false)]
        public bool FetchMultipleCadFiles
        {
            get => _FetchMultipleCadFiles;
            set => Set(ref _FetchMultipleCadFiles, value);
        }

        [I18NName("Prop." + nameof(RawDataName), typeof(InteractiveCadElementBase))]
        [I18NDescription(nameof(RawDataName), typeof(InteractiveCadElementBase))]
        [I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
        [EditorProperty()]
        [PropertyMetadata(Default = DefaultRawDataName)]
        public string RawDataName
        {
            get => _RawDataName;
            set
            {
                // Null or empty is stored as "*", so the property never holds an empty name and
                // the serialized value is always the wildcard or a real pattern.
                if (string.IsNullOrEmpty(value))
                    value = DefaultRawDataName;
                Set(ref _RawDataName, value);
            }
        }

        private readonly IRawDataService _RawDataService;

        public void CloseTooltips()
        {
            // Only raises a change notification under the name CadTooltipName. No state changes
            // here.
            OnChanged("CadTooltipName");
        }

        public IMeshModelProvider CreateMeshModelProvider()
        {
            // Returns a new provider on each call, bound to the raw data service and the element's
            // current page.
            return new QdbMeshModelProvider(_RawDataService, Page);
        }

        private void SetDynamicCadData(MeshModel cadData)
        {
            // Reference comparison: assigning the same model object again neither resets the
            // camera nor raises a change.
            if (DynamicModel != cadData)
            {
                DynamicModel = cadData;
                // A different model makes the saved camera and rotation centers meaningless, so
                // they are dropped before listeners are told about the new data.
                ClearCadConfiguration();
                OnChanged(nameof(CadData));
            }
        }

        /// <summary>
        /// Resets all four camera values together. The home state and the current state must stay
        /// consistent with the same model.
        /// </summary>
        protected void ClearCadConfiguration()
        {
            CadHomeCameraState = null;
            CadHomeRotationCenter = null;
            CadRotationCenter = null;
            CadCameraState = null;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Writes the field directly instead of the property, so the conversion raises no
            // change notification and does not touch the file watcher.
            _DynamicType = DynamicImageKindHelper.ConvertOldType(this, DynamicType);
            // The element is interactive only outside design mode.
            Enabled = !DesignMode;
        }

        protected override void DoUpdateData()
        {
            UpdateCad();
        }

        private void OnFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // The watcher covers the whole directory, so events are filtered here by full path.
            // For a three-write save of the CAD file, each event stops and discards the running
            // timer and starts a fresh 500 ms one, which gives a single reload.
            if (_CadPath.Equals(e.FullPath))
            {
                if (_ChangeTimer != null)
                {
                    _ChangeTimer.Stop();
                    _ChangeTimer.Elapsed -= OnChangeTimerElapsed;
                }

                _ChangeTimer = new Timer(Delay);
                _ChangeTimer.Elapsed += OnChangeTimerElapsed;
                _ChangeTimer.Start();
            }
            else if (!File.Exists(_CadPath))
            {
                if (CadData.HasCadData)
                {
                    // Clearing goes straight to CadData and bypasses SetCadData, so camera state
                    // is kept and no change is raised here.
                    CadData.MemoryEfficientCadData = null;
                }
            }
        }

        private void OnFileWatcherRenamed(object sender, RenamedEventArgs e)
        {
            // RenamedEventArgs derives from FileSystemEventArgs, so FullPath is the new name. A
            // rename onto the CAD path therefore triggers a reload.
            OnFileWatcherChanged(sender, e);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless a synchronizing object
        /// is set, so UpdateCad runs off the UI thread here.
        /// </summary>
        private void OnChangeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping makes the timer fire once per burst instead of every 500 ms.
            _ChangeTimer?.Stop();
            if (File.Exists(_CadPath))
            {
                UpdateCad();
            }
            else
            {
                CadData.MemoryEfficientCadData = null;
            }
        }

        private void UpdateFileWatcher()
        {
            // Events are switched off first. Any early return below leaves the watcher silent,
            // which is what every non-file mode and every missing directory should get.
            if (_FileWatcher != null)
                _FileWatcher.EnableRaisingEvents = false;

            if (DynamicType == DynamicImageKind.FromCadModel && !string.IsNullOrEmpty(_CadPath))
            {
                string dir = Path.GetDirectoryName(_CadPath);
                // GetDirectoryName returns null for root paths. A missing directory would make
                // setting FileSystemWatcher.Path throw, so both cases skip watching.
                if (dir != null && Directory.Exists(dir))
                {
                    // The watcher is created and subscribed only once and then reused. Later calls
                    // only move its Path, so handlers are never attached twice.
                    if (_FileWatcher == null)
                    {
                        _FileWatcher = new FileSystemWatcher();
                        _FileWatcher.Changed += OnFileWatcherChanged;
                        _FileWatcher.Created += OnFileWatcherChanged;
                        _FileWatcher.Deleted += OnFileWatcherChanged;
                        _FileWatcher.Renamed += OnFileWatcherRenamed;
                    }

                    _FileWatcher.Path = dir;
                    _FileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Two infos count as the same file when full path, byte length and creation time all
        /// match. Last-write time is not compared.
        /// </summary>
        private static bool AreIdenticalFiles(FileInfo first, FileInfo second)
        {
            // Reference equality also covers both being null, which counts as identical.
            if (first == second)
                return true;
            if (first == null || second == null)
                return false;
            return first.FullName == second.FullName
                   && first.Length == second.Length
                   && first.CreationTime == second.CreationTime;
        }

        private void LoadDynamicImageFromFile()
        {
            // With no path set, the element simply keeps whatever CAD data it already has.
            if (string.IsNullOrEmpty(_CadPath))
                return;

            FileInfo fileInfo = new FileInfo(_CadPath);
            // A missing file or an unchanged one leaves the current model in place. Only a new or
            // different file leads to a load.
            if (!fileInfo.Exists || AreIdenticalFiles(_LoadedFileInfo, fileInfo))
                return;

            try
            {
                SetCadData(MemoryEfficientCadData.Create(ModelLoader.LoadModel(_CadPath), Path.GetFileName(_CadPath)));
                // Recorded only after SetCadData succeeds, so a failed load is tried again on the
                // next update.
                _LoadedFileInfo = fileInfo;
            }
            catch (Exception exception)
            {
                _Log.Error($"Error dynamically loading cad file from '{_CadPath}'.", exception);
                // Forgetting the file means the next UpdateCad retries, even if the file has not
                // changed.
                _LoadedFileInfo = null;
            }
        }

        private void LoadedDynamicImageFromRawData()
        {
            // The provider uses GetOptions to pick the items, so at most one comes back unless
            // FetchMultipleCadFiles is set.
            var items = _RawDataProvider.GetAssetList(this);
            if (items.Count == 0 || items[0] == null)
            {
                // No items clears the raw data model and resets the camera through
                // SetDynamicCadData.
                SetDynamicCadData(null);
                return;
            }

            try
            {
                Guid model_md5 = GetModelMD5(items);
                // Skips the load when the same set of items is already shown. A null DynamicModel
                // forces a load even when the key matches.
                if (DynamicModel != null && model_md5 == _CadDataMD5)
                    return;
                // A single item loads directly. Several items are merged by CreateCombinedModel,
                // and the key is saved only after loading succeeds.
                SetDynamicCadData(items.Count == 1 ? ModelLoader.LoadModel(items[0].Name, items[0].Data) : CreateCombinedModel(items));
                _CadDataMD5 = model_md5;
            }
            catch (Exception exception)
            {
                // On failure DynamicModel and the stored key stay as they were, so the previous
                // model stays visible.
                _Log.Error($"Error dynamically loading cad file from raw data item '{items[0].Name}'.", exception);
            }
        }


        private void UpdateCad()
        {
            if (DynamicType == DynamicImageKind.FromCadModel)
            {
                LoadDynamicImageFromFile();
            }
            else
            {
                // Forgetting the loaded file makes a later switch back to file mode reload it,
                // even if it is unchanged.
                _LoadedFileInfo = null;
                if (DynamicImageKindHelper.IsRawData(DynamicType))
                {
                    LoadedDynamicImageFromRawData();
                }
            }
        }

        /// <summary>
        /// One item uses its own MD5. For three items, their three 16-byte GUIDs are joined in list
        /// order into a 48-byte stream and hashed, so the key follows the item order. An empty or
        /// null list gives Guid.Empty.
        /// </summary>
        private static Guid GetModelMD5(IReadOnlyList<RawDataItem> items)
        {
            if (items == null || items.Count == 0)
                return Guid.Empty;
            if (items.Count == 1)
                return items[0].MD5;
            var stream = new MemoryStream();
            foreach (var item in items)
            {
                var bytes = item.MD5.ToByteArray();
                stream.Write(bytes, 0, bytes.Length);
            }
            // Rewinds to the start so the hash reads all the bytes just written.
            stream.Position = 0;
            return HashBuilder.ComputeHash(stream);
        }

        private static MeshModel CreateCombinedModel(IReadOnlyList<RawDataItem> items)
        {
            // Every item is loaded up front; if any item fails to load, the exception reaches
            // LoadedDynamicImageFromRawData.
            MeshModel[] models = items.Select(i => ModelLoader.LoadModel(i.Name, i.Data)).ToArray();

            List<MeshModelPart> parts = new List<MeshModelPart>();

            // Models that share a triangulation hash have the same geometry, so they can be merged
            // into one part that carries several value lists.
            foreach (var hashGroup in models.GroupBy(m => m.Metadata.TriangulationHash))
            {
                // A group is merged only when each of its models has a deviation entry. For two
                // scans of one mesh, each with deviations, the first model's geometry becomes one
                // part holding both deviation lists.
                if (hashGroup.All(m => m.Metadata.MeshValueEntries.Any(e => e.IsDeviation)))
                {
                    MeshValueList[] deviations = hashGroup.SelectMany(m => m.Parts)
                                                          .SelectMany(m => m.MeshValues.Where(e => e.Entry.IsDeviation))
                                                          .ToArray();
                    parts.Add(hashGroup.First().ToMeshModelPart(deviations));
                }
                else
                {
                    // Otherwise every part of every model in the group is kept as it is, with no
                    // merging.
                    parts.AddRange(hashGroup.SelectMany(m => m.Parts));
                }
            }

            // When everything collapses to one part, its metadata and thumbnail describe the whole
            // model, so they are reused. With two or more parts, fresh empty metadata is used
            // instead.
            if (parts.Count == 1)
            {
                var part = parts[0];
                return new MeshModel(part.Metadata, part.Thumbnail, parts);
            }

            return new MeshModel(new MeshModelMetadata(), parts);
        }

        /// <summary>
        /// The array is read transposed: a[i, j] goes to Matrix3D row j+1, column i+1. A
        /// translation held in the array's last column, a[0..2, 3], therefore lands in OffsetX,
        /// OffsetY and OffsetZ, matching WPF's row-vector layout.
        /// </summary>
        protected static Matrix3D TransformToMatrix(Transform3 transform)
        {
            var a = Zenlelio.DortaRa.SimpleX.Math.ToArray(transform);
            return new Matrix3D
            {
                M11 = a[0, 0],
                M12 = a[1, 0],
                M13 = a[2, 0],
                M14 = a[3, 0],
                M21 = a[0, 1],
                M22 = a[1, 1],
                M23 = a[2, 1],
                M24 = a[3, 1],
                M31 = a[0, 2],
                M32 = a[1, 2],
                M33 = a[2, 2],
                M34 = a[3, 2],
                OffsetX = a[0, 3],
                OffsetY = a[1, 3],
                OffsetZ = a[2, 3],
                M44 = a[3, 3],
            };
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            // Property values are written as flat elements. The optional camera and view nodes
            // below are written only when set, so Deserialize leaves the matching fields unset
            // when they are missing.
            node.WriteEnumElement(nameof(DataSource), DataSource);
            node.WriteStringElement(nameof(CadPath), CadPath);
            node.WriteBooleanElement(nameof(FetchMultipleCadFiles), _FetchMultipleCadFiles);
            node.WriteEnumElement(nameof(DynamicType), DynamicType);
            node.WriteStringElement(nameof(RawDataName), RawDataName);

            if (CadCameraState != null)
            {
                node.PushNode(nameof(CadCameraState));
                node.Serialize(CadCameraState);
                node.PopNode();
            }

            if (_CadRotationCenter.HasValue)
            {
                node.PushNode(nameof(CadRotationCenter));
                node.Serialize(_CadRotationCenter.Value);
                node.PopNode();
            }

            if (CadHomeCameraState != null)
            {
                node.PushNode(nameof(CadHomeCameraState));
                node.Serialize(CadHomeCameraState);
                node.PopNode();
            }

            if (_CadHomeRotationCenter.HasValue)
            {
                node.PushNode(nameof(CadHomeRotationCenter));
                node.Serialize(_CadHomeRotationCenter.Value);
                node.PopNode();
            }

            if (_SceneViewConfiguration != null)
            {
                // The scene configuration is stored under the name CadViewProperties, not its
                // property name. Deserialize reads the same key.
                node.PushNode("CadViewProperties");
                node.Serialize(_SceneViewConfiguration);
                node.PopNode();
            }

            if (_CadViewConfiguration != null)
            {
                node.PushNode(nameof(CadViewConfiguration));
                node.Serialize(_CadViewConfiguration);
                node.PopNode();
            }

            // CadData is always written, even when it holds no model.
            node.PushNode("ElementCadData");
            node.Serialize(CadData);
            node.PopNode();

            node.WriteBooleanElement(nameof(ShowLabels), _ShowLabels);
            node.WriteBooleanElement(nameof(ShowLabelIndicator), _ShowLabelIndicator);
            node.WriteEnumElement(nameof(LabelHorizontalAlignment), LabelHorizontalAlignment);
            node.WriteEnumElement(nameof(LabelVerticalAlignment), LabelVerticalAlignment);
            node.WriteSerializableElement(nameof(LabelOffset), _LabelOffset);
            node.WriteStringElement(nameof(LabelText), _LabelText);

            // Label styles are written as resources, so Deserialize reads them with ReadResource.
            node.PushNode(nameof(LabelFontStyle));
            node.WriteResource(LabelFontStyle);
            node.PopNode();
            node.PushNode(nameof(LabelBorderStyle));
            node.WriteResource(LabelBorderStyle);
            node.PopNode();
            node.PushNode(nameof(LabelBackground));
            node.WriteResource(LabelBackground);
            node.PopNode();
        }

        public override bool Deserialize(IReadableNode node)
        {
            // The base class handles its own keys first. Returning false for an unknown key lets
            // the caller go on to other handlers.
            if (base.Deserialize(node))
                return true;
            switch (node.Name)
            {
                case "ElementCadData":
                    CadData.Deserialize(node);
                    return true;
                case "DataSource":
                    // The silent setter restores the data source without raising a change in the
                    // middle of loading.
                    SetDataSourceTypeSilent(DataSourceTypeHelper.Deserialize(node));
                    return true;
                case nameof(CadCameraState):
                    CadCameraState = node.Deserialize<CameraState>();
                    return true;
                case nameof(CadHomeCameraState):
                    CadHomeCameraState = node.Deserialize<CameraState>();
                    return true;
                case nameof(CadHomeRotationCenter):
                    _CadHomeRotationCenter = node.Deserialize<Position3>();
                    return true;
                case nameof(CadRotationCenter):
                    _CadRotationCenter = node.Deserialize<Position3>();
                    return true;
                case "CadViewProperties":
                    _SceneViewConfiguration = node.Deserialize<SceneViewConfiguration>();
                    return true;
                case nameof(CadViewConfiguration):
                    _CadViewConfiguration = node.Deserialize<CadViewConfiguration>();
                    return true;
                case nameof(CadPath):
                    // Fields are set directly throughout, so loading does not fire Set
                    // notifications or reconfigure the file watcher. EndDeserialization raises a
                    // single CadData change at the end.
                    _CadPath = node.ReadStringElement();
                    return true;
                case nameof(FetchMultipleCadFiles):
                    _FetchMultipleCadFiles = node.ReadBooleanElement();
                    return true;
                case nameof(DynamicType):
                    // Stores at or above Version74 hold the enum itself. Earlier ones hold a
                    // string that the helper parses.
                    _DynamicType = node.Version >= Version74
                        ? node.ReadEnumElement<DynamicImageKind>()
                        : DynamicImageKindHelper.Parse(node.ReadStringElement());
                    return true;
                case nameof(RawDataName):
                    _RawDataName = node.ReadStringElement();
                    return true;
                case nameof(ShowLabels):
                    _ShowLabels = node.ReadBooleanElement();
                    return true;
                case nameof(ShowLabelIndicator):
                    _ShowLabelIndicator = node.ReadBooleanElement();
                    return true;
                case nameof(LabelText):
                    _LabelText = node.ReadStringElement();
                    return true;
                case nameof(LabelBackground):
                    _LabelBackground = node.ReadResource<BrushStyle>();
                    return true;
                case nameof(LabelBorderStyle):
                    _LabelBorderStyle = node.ReadResource<BorderStyle>();
                    return true;
                case nameof(LabelFontStyle):
                    _LabelFontStyle = node.ReadResource<FontStyle>();
                    return true;
                case nameof(LabelOffset):
                    _LabelOffset = node.ReadSerializableElement<UnitPoint>();
                    return true;
                case nameof(LabelHorizontalAlignment):
                    _LabelHorizontalAlignment = node.ReadEnumElement<HorizontalAlignment>();
                    return true;
                case nameof(LabelVerticalAlignment):
                    _LabelVerticalAlignment = node.ReadEnumElement<VerticalAlignment>();
                    return true;
                // CadMesh, CadModelProperties, CadData, Cad, CadMaterialColor and Camera are keys
                // that Serialize never writes. Each turns another stored layout into the current
                // CadData, which is then brought up to date through UpdateLegacyProperties.
                case "CadMesh":
#pragma warning disable 612
                    CadData.MemoryEfficientCadData = MemoryEfficientCadData.Deserialize(node);
#pragma warning restore 612
                    CadData.UpdateLegacyProperties();
                    return true;
                case "CadModelProperties":
                    {
                        CadData.CadModelProperties = node.Deserialize<Dictionary<Guid, MeshModelProperties>>();
                        CadData.UpdateLegacyProperties();
                        return true;
                    }
                case "CadData":
                    {
                        var item = node.ReadRawData();
                        // The embedded XAML goes through LoadXaml's type check before any object
                        // is created.
                        var model = LoadXaml(XmlReader.Create(item.GetSerializedObjectStream()));
                        // The loaded root may be a bare mesh or a Model3D. Any other root type
                        // makes the cast throw.
                        CadData.MemoryEfficientCadData = model is MeshGeometry3D mesh ?
                                                             new MemoryEfficientCadData(mesh, item.Name) :
                                                             new MemoryEfficientCadData((Model3D)model, item.Name);
                        CadData.UpdateLegacyProperties();
                        return true;
                    }
                case "Cad":
                    // Below version 4.4.2 the raw buffer is wrapped in a HashedMemoryBuffer before
                    // the model is created; later versions pass the serialized buffer directly.
                    if (node.Version < new Version(4, 4, 2))
                        CadData.MemoryEfficientCadData = node.ReadRawData(e => MemoryEfficientCadData.Create(new HashedMemoryBuffer(e.GetSerializedObjectBuffer().Buffer), e.Name));
                    else
                        CadData.MemoryEfficientCadData = node.ReadRawData(e => MemoryEfficientCadData.Create(e.GetSerializedObjectBuffer(), e.Name));
                    CadData.UpdateLegacyProperties();
                    return true;
                case "CadMaterialColor":
                    // A single color becomes one property entry under the Guid.Empty key, with
                    // black as the last color argument.
                    CadData.CadModelProperties = new Dictionary<Guid, MeshModelProperties> { { Guid.Empty, new MeshModelProperties(true, node.ReadColorElement(), null, Colors.Black) } };
                    return true;
                case "Camera":
                    {
                        // Only an orthographic camera is turned into a camera state. Any other
                        // XAML result is ignored, and the key is still counted as handled.
                        if (LoadXaml(
                                XmlReader.Create(new StringReader(node.ReadStringElement()))) is
                            OrthographicCamera camera)
                            CadCameraState = camera.Convert();
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// The XAML is first read into a node list, and every object start is checked against
        /// IsPermittedXamlType, throwing a XamlParseException on the first type not allowed. Only
        /// the checked node list is then loaded.
        /// </summary>
        private static object LoadXaml(XmlReader xmlReader)
        {
            var schemaContext = XamlReader.GetWpfSchemaContext();
            var nodes = new System.Xaml.XamlNodeList(schemaContext);
            using (var reader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject && !IsPermittedXamlType(reader.Type))
                        throw new XamlParseException($"The type '{reader.Type}' is not supported in CAD data.");
                    nodes.Writer.WriteNode(reader);
                }
            }
            // Closing the writer completes the list so GetReader can replay it.
            nodes.Writer.Close();
            return XamlReader.Load(nodes.GetReader());
        }

        private static bool IsPermittedXamlType(System.Xaml.XamlType type)
        {
            // A node with no resolvable CLR type is rejected, not passed through.
            var underlying = type?.UnderlyingType;
            if (underlying == null)
                return false;
            if (underlying.IsPrimitive || underlying == typeof(string))
                return true;
            var assembly = underlying.Assembly;
            // Objects must come from the assembly that defines Model3D, the one that defines
            // Freezable, or System.Xaml. Types from any other assembly are refused.
            return assembly == typeof(Model3D).Assembly
                   || assembly == typeof(Freezable).Assembly
                   || assembly == typeof(System.Xaml.XamlLanguage).Assembly;
        }

        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            // Clearing first means a document without any CAD key does not keep the previous
            // model.
            CadData.MemoryEfficientCadData = null;
        }

        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            // One notification after all keys are read lets listeners rebuild from the complete,
            // loaded state.
            OnChanged(nameof(CadData));
        }

        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // The label settings are grouped under ShowLabels, which acts as the group's on/off
            // switch. Children are expanded and stay in the order listed.
            PropertyDescriptor valueLabelGroup = new PropertyDescriptor("ValueLabel_Group")
            {
                Name = ResourceHelper.Get<InteractiveCadElementBase>("Prop." + nameof(ShowLabels)),
                Description = ResourceHelper.Get<InteractiveCadElementBase>(nameof(ShowLabels)),
                Category = WellKnownCategories.Appearance,
                EditorProperties = new CompositeEditorPropertyAttribute(nameof(ShowLabels)
                                                          , nameof(LabelText)
                                                          , nameof(LabelFontStyle)
                                                          , nameof(LabelBorderStyle)
                                                          , nameof(LabelBackground)
                                                          , nameof(LabelHorizontalAlignment)
                                                          , nameof(LabelVerticalAlignment)
                                                          , nameof(LabelOffset)
                                                          , nameof(ShowLabelIndicator))
                {
                    GroupProperty = nameof(ShowLabels),
                    CollapseChildrenByDefault = false,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(valueLabelGroup);

            // The children show only while ShowLabels is on. ShowLabels has RefreshEditorOnChange,
            // so toggling it runs this method again.
            propertyDescriptors[nameof(LabelText)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelFontStyle)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelBorderStyle)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelBackground)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelHorizontalAlignment)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelVerticalAlignment)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(ShowLabelIndicator)].IsVisible = ShowLabels;
            propertyDescriptors[nameof(LabelOffset)].IsVisible = ShowLabels;
        }

        protected override void UpdateDependentVariables(Version version)
        {
            base.UpdateDependentVariables(version);

            // The label text is a formula expression, so its system variable references are
            // converted for the document version being loaded.
            _LabelText = SystemVarConverter.UpdateExpression(_LabelText, version);
        }

        /// <summary>
        /// Created on first access, so the getter never returns null.
        /// </summary>
        public ElementCadData CadData { get => _CadData ?? (_CadData = new ElementCadData()); private set => _CadData = value; }

        public void UpdateCadModelProperties(Dictionary<Guid, MeshModelProperties> properties)
        {
            // Merges by key: entries in the argument overwrite matching ones, and other existing
            // entries stay.
            foreach (var item in properties)
                CadData.CadModelProperties[item.Key] = item.Value;
            OnChanged(nameof(CadData));
        }

        public void SetCadData(MemoryEfficientCadData cadData, bool keepCameraState = false, bool keepDisplayedImage = false)
        {
            // Reference equality: setting the same object again does nothing, not even a
            // notification.
            if (CadData.MemoryEfficientCadData == cadData)
                return;

            // Static data replaces any raw data model, so the two sources are never shown
            // together.
            DynamicModel = null;
            bool wasEmpty = !CadData.HasCadData;
            var previousCadData = CadData.MemoryEfficientCadData;
            CadData.MemoryEfficientCadData = cadData;
#pragma warning disable 612
            // Callers can force the camera to be kept. Otherwise it is kept only when an existing
            // model is replaced and the helper reports the new parts as an update of the old ones;
            // loading into an empty element or clearing to null always resets the camera.
            if (!keepCameraState)
                keepCameraState = !wasEmpty && previousCadData != null && cadData != null &&
                                  MeshModelUpdateStatusHelper.AreModelsOnlyUpdated(
                                      previousCadData.GetMeshModel().Parts.ToArray(),
                                      cadData.GetMeshModel().Parts.ToArray());
#pragma warning restore 612
            if (!keepCameraState)
                ClearCadConfiguration();

            // Model properties from an earlier empty state are dropped, so the first real model
            // starts without stale per-part settings.
            if (wasEmpty)
                CadData.CadModelProperties = null;

            OnChanged(nameof(CadData));
        }

        public RawDataAssetConsumerOptions<RawDataItem> GetOptions()
        {
            // Returning null tells the provider this element needs no raw data in file mode or any
            // other non-raw-data kind.
            if (!DynamicImageKindHelper.IsRawData(DynamicType))
                return null;

            // A pattern of, say, "*.meshModel;part*" becomes a name regex that is ANDed with the
            // mesh model condition. An empty pattern or "*" leaves the mesh model condition alone.
            IRawDataCondition cond = string.IsNullOrEmpty(RawDataName) || RawDataName == DefaultRawDataName
                                         ? null
                                         : new RawDataNameCondition(RawDataName.SemicolonSeparatedWildcardsToRegEx(true));
            // With FetchMultipleCadFiles off, the request is capped at one item; with it on, null
            // is passed in place of that cap.
            return new RawDataOptions(cond == null ? MeshModelCondition : new RawDataAndCondition(MeshModelCondition, cond),
                                      FetchMultipleCadFiles ? (int?)null : 1,
                                      DynamicImageKindHelper.Convert(DynamicType),
                                      DataSource);
        }
    }
}
