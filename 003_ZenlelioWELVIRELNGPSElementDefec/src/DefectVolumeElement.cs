/*
 * Shows a volume image with defects as an interactive report element, fed by two raw-data
 * providers given to the constructor: one returns the defect list and one returns volume items, of
 * which only the first is kept. DoUpdateData, and any change to DynamicType, queries both
 * providers again, defects first. Property setters raise OnChanged only when a value really
 * changes. Serialize and Deserialize exchange the same element names, and Deserialize writes most
 * fields directly. AddDependentVariables and UpdateDependentVariables reach into the colour
 * provider's formula, so colour settings take part in variable handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider;
using Zenlelio.WELVIREL.NGPS.Element.Defect.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Volume element used for defect images
    /// </summary>
    [Icon(typeof(DefectVolumeElement))]
    [I18NTooltip("Tooltip", typeof(DefectVolumeElement))]
    [I18NDescription("Description", typeof(DefectVolumeElement))]
    [DataBindingCondition(MultiCharacteristicType.Defect, true)]
    [PopupMenu(typeof(PopupMenu), false)]
    [InteractivePresentation(typeof(DefectVolumeElementViewModel))]
    [I18NCategory("Defect", typeof(KnownElementCategories))]
    public class DefectVolumeElement : InteractiveElement, IRawDataAssetConsumer<VolumeItem>, IRawDataAssetConsumer<DefectItem>
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and never null afterwards; UpdateDefects queries it with
        /// this element as the argument.
        /// </summary>
        private readonly IRawDataAssetProvider<DefectItem> _DefectProvider;
        private readonly IRawDataAssetProvider<VolumeItem> _VolumeProvider;

        /// <summary>
        /// Fallback returned by the DefectColorProvider getter while no provider has been assigned
        /// or deserialized; nothing subscribes to its Changed event.
        /// </summary>
        private readonly DefaultDefectColorProvider _DefaultDefectColorProvider = new DefaultDefectColorProvider();
        /// <summary>
        /// Null until the setter or Deserialize fills it; the element subscribes to this object's
        /// Changed event and unsubscribes from it in the setter before replacing it.
        /// </summary>
        private DefectColorProviderBase _DefectColorProvider;

        /// <summary>
        /// Starts at z and is overwritten whenever Direction is set to a fixed axis.
        /// </summary>
        private PiWeb.Volume.Direction _SelectedDirection = PiWeb.Volume.Direction.z;

        private VolumeItem _Volume;
        private IReadOnlyCollection<DefectItem> _Defects;

        /// <summary>
        /// Dynamic maps to null through FromVolumeDirection, which leaves SelectedDirection free to
        /// change independently.
        /// </summary>
        private DefectVolumeDirection _Direction;
        private DefectImageSourceType _DynamicType;
        private bool _Invert;
        private bool _FitDefects;

        #endregion

        #region Constructors

        /// <summary>
        /// New elements start at 80 by 80 millimetres.
        /// </summary>
        public DefectVolumeElement(IRawDataAssetProvider<DefectItem> defectProvider, IRawDataAssetProvider<VolumeItem> volumeProvider) : base(new UnitSize(80.0, 80.0, PageUnit.Mm), AllowedTransformation.Default)
        {
            // Both providers are rejected when null, so UpdateDefects and UpdateVolume can call
            // them without guards.
            _DefectProvider = defectProvider ?? throw new ArgumentNullException(nameof(defectProvider));
            _VolumeProvider = volumeProvider ?? throw new ArgumentNullException(nameof(volumeProvider));

            DataSourcePropertyVisible = true;
            SupportsHyperRefs = false;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override bool AllowDesignTimeInterAction { get; } = true;

        /// <inheritdoc />
        public override bool TabStopEnabled { get; } = false;

        /// <inheritdoc />
        public override MeasurementDataType RequestedMeasurementDataOnUpdate => MeasurementDataType.Measurements;

        /// <summary>
        /// DefectColorProvider
        /// </summary>
        [Style(false)]
        [I18NName("Prop.DefectColorProvider", typeof(DefectVolumeElement))]
        [I18NDescription("DefectColorProvider", typeof(DefectVolumeElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(DefectColorProviderPropertyViewModel))]
        public DefectColorProviderBase DefectColorProvider
        {
            // Never returns null: with no provider set, the shared default instance is returned
            // instead.
            get => _DefectColorProvider ?? _DefaultDefectColorProvider;
            set
            {
                // Compares against the getter's result, so assigning the default instance while
                // none is set does nothing.
                if (ReferenceEquals(value, DefectColorProvider))
                {
                    return;
                }

                // Unsubscribe the old provider so its later changes no longer raise OnChanged on
                // this element.
                if (_DefectColorProvider != null)
                {
                    _DefectColorProvider.Changed -= OnDefectColorProviderChanged;
                }

                // The field holds what InMemorySnapshot.Clone returns rather than value itself,
                // and the subscription is made on that object.
                _DefectColorProvider = InMemorySnapshot.Clone<DefectColorProviderBase>(value, null);
                _DefectColorProvider.Changed += OnDefectColorProviderChanged;

                OnChanged();
            }
        }

        /// <summary>
        /// Direction
        /// </summary>
        [I18NName("Prop.Direction", typeof(DefectVolumeElement))]
        [I18NDescription("Direction", typeof(DefectVolumeElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [EnumPropertyMetadata(Default = DefectVolumeDirection.Dynamic)]
        public DefectVolumeDirection Direction
        {
            get => _Direction;
            set
            {
                // The selected axis is touched only when Set reports a change.
                if (Set(ref _Direction, value))
                {
                    // Dynamic yields null and keeps SelectedDirection; X, Y or Z forces it. For
                    // example, setting Direction to Y sets SelectedDirection to Direction.y, which
                    // raises a second change notification.
                    if (_Direction.FromVolumeDirection().HasValue)
                    {
                        SelectedDirection = _Direction.FromVolumeDirection().Value;
                    }                  
                }
            }
        }

        /// <summary>
        /// DynamicType
        /// </summary>
        [I18NName("Prop.DynamicType", typeof(DefectVolumeElement))]
        [I18NDescription("DynamicType", typeof(DefectVolumeElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true, Position = 2)]
        [EnumPropertyMetadata(ResourceType = typeof(DefectImageSourceType))]
        public DefectImageSourceType DynamicType
        {
            get => _DynamicType;
            set
            {
                if (value == _DynamicType)
                {
                    return;
                }

                _DynamicType = value;
                // Both lists are fetched again because GetOptions builds its Source from
                // DynamicType, so a new type can select a different volume. OnChanged runs once,
                // after both fetches.
                UpdateDefects();
                UpdateVolume();
                OnChanged();
            }
        }

        /// <summary>
        /// Invert
        /// </summary>
        [I18NName("Prop.Invert", typeof(DefectVolumeElement))]
        [I18NDescription("Invert", typeof(DefectVolumeElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty(RefreshEditorOnChange = true)]
        public bool Invert
        {
            get => _Invert;
            set
            {
                if (value == _Invert)
                {
                    return;
                }

                // Invert only raises OnChanged; no data is fetched again.
                _Invert = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Fit for all defects
        /// </summary>
        [I18NName("Prop.FitDefects", typeof(DefectVolumeElement))]
        [I18NDescription("FitDefects", typeof(DefectVolumeElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public bool FitDefects
        {
            get => _FitDefects;
            // Like Invert, this causes no new fetch of defects or volume.
            set => Set(ref _FitDefects, value);
        }

        public VolumeItem Volume
        {
            get => _Volume;
            private set
            {
                // VolumeItem defines no equality operator, so this is a reference comparison;
                // fetching the same instance again raises nothing.
                if (_Volume == value)
                {
                    return;
                }

                _Volume = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Selected direction
        /// </summary>
        public PiWeb.Volume.Direction SelectedDirection
        {
            get => _SelectedDirection;
            set
            {
                if (_SelectedDirection == value)
                {
                    return;
                }

                _SelectedDirection = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Selected slice-index
        /// </summary>
        public ushort SelectedSliceIndex { get; set; }

        /// <summary>
        /// last mouse click position @x-axes
        /// </summary>
        public double X { get; set; } = 0;

        /// <summary>
        /// last mouse click position @y-axes
        /// </summary>
        public double Y { get; set; } = 0;

        /// <summary>
        /// Zoom factor
        /// </summary>
        public double Zoom { get; set; } = 1.0;

        /// <summary>
        /// Defects
        /// </summary>
        public IReadOnlyCollection<DefectItem> Defects
        {
            get => _Defects;
            // Written only by UpdateDefects, which replaces the whole collection on every fetch.
            private set => Set(ref _Defects, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the current defects list
        /// </summary>
        private void UpdateDefects()
        {
            // The provider receives this element as its consumer; whatever it returns replaces the
            // previous list.
            Defects = _DefectProvider.GetAssetList(this);
        }

        /// <inheritdoc />
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Interaction is enabled only outside design mode, and this is re-evaluated each time
            // a parent is set.
            Enabled = !DesignMode;
        }

        /// <summary>
        /// Updates the current <see cref="Volume"/>
        /// </summary>
        private void UpdateVolume()
        {
            // Only the first volume is used; an empty list gives null, which makes DoRender draw
            // the placeholder icon at design time.
            Volume = _VolumeProvider.GetAssetList(this).FirstOrDefault();
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override void DoUpdateData()
        {
            // Called on data updates; it runs the same two fetches, in the same order, as the
            // DynamicType setter, but raises no extra OnChanged of its own.
            UpdateDefects();
            UpdateVolume();
        }

        /// <inheritdoc />
        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // Drawing happens here only for the designer placeholder when no volume is loaded;
            // otherwise this method draws nothing.
            if (DesignMode && Volume == null)
            {
                RenderIcon(dc, IconAttribute.GetIconFor(typeof(DefectVolumeElement)).IconWpf32);
            }
        }

        /// <summary>
        /// By overriding this method, inheritors are able to serialize additional content to the given XML element (<paramref name="node"/>).<br />
        /// Use the target-specific extension methods in <see cref="WritableNodeExtensions" /> to write additional data.
        /// </summary>
        /// <param name="node">The target XML <paramref name="node" />.</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // Each element name written here must match a case in Deserialize, or that value is
            // silently ignored when loading.
            node.WriteEnumElement("DynamicType", DynamicType);
            node.WriteEnumElement("DataSource", DataSource);

            node.WriteEnumElement("Direction", Direction);
            node.WriteEnumElement("SelectedDirection", SelectedDirection);
            node.WriteIntegerElement("SelectedSliceIndex", SelectedSliceIndex);

            // The provider goes into its own child node, preceded by type info, so that
            // Deserialize can recreate the concrete type through CreateObjectFromTypeInfo. Because
            // the getter is used, the default provider is written when none was set.
            node.PushNode("DefectColorProvider");
            node.WriteTypeInfo(DefectColorProvider);
            DefectColorProvider.Serialize(node);
            node.PopNode();

            // Zoom, X and Y are written last, after the colour provider's child node has been
            // popped.
            node.WriteBooleanElement("Invert", Invert);
            node.WriteBooleanElement("FitDefects", FitDefects);

            node.WriteDoubleElement("Zoom", Zoom);
            node.WriteDoubleElement("X", X);
            node.WriteDoubleElement("Y", Y);
        }

        /// <summary>
        /// OnChange handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDefectColorProviderChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises any change inside the colour provider as a change of the
            // DefectColorProvider property.
            OnChanged(nameof(DefectColorProvider));
        }

        /// <summary>
        /// By overriding this method, implementors are able to deserialize additional content from the given XML element (<paramref name="node" />).<br />
        /// Use the target-specific extension methods in <see cref="ReadableNodeExtensions" /> to read additional data.
        /// </summary>
        /// <param name="node">The source XML <paramref name="node" />.</param>
        public override bool Deserialize(IReadableNode node)
        {
            // Elements the base class recognises are consumed there; only the remaining ones reach
            // the switch below.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "DynamicType":
                    // Writing the field directly skips the setter, so loading neither fetches data
                    // nor raises OnChanged.
                    _DynamicType = node.ReadEnumElement<DefectImageSourceType>();
                    return true;
                case "Direction":
                    // Mirrors the Direction setter. If elements arrive in the order Serialize
                    // writes them, a stored SelectedDirection element follows and replaces the
                    // value set here.
                    _Direction = node.ReadEnumElement<DefectVolumeDirection>();
                    if (_Direction.FromVolumeDirection().HasValue)
                    {
                        SelectedDirection = _Direction.FromVolumeDirection().Value;
                    }
                    return true;
                case "SelectedDirection":
                    SelectedDirection = node.ReadEnumElement<PiWeb.Volume.Direction>();
                    return true;
                case "SelectedSliceIndex":
                    // The cast keeps only the low 16 bits, so a stored value of 70000 would become
                    // 4464.
                    SelectedSliceIndex = (ushort)node.ReadIntegerElement();
                    return true;
                case "DataSource":
                    // Set without change notification, unlike the property path.
                    SetDataSourceTypeSilent(DataSourceTypeHelper.Deserialize(node));
                    return true;
                case "DefectColorProvider":
                    // If no object is created, the field stays null and the getter falls back to
                    // the default provider. An object that is not a DefectColorProviderBase makes
                    // the cast throw InvalidCastException.
                    _DefectColorProvider = (DefectColorProviderBase)node.CreateObjectFromTypeInfo();
                    if (_DefectColorProvider != null)
                    {
                        node.Deserialize(_DefectColorProvider);
                        // Subscribed only after its content has been read, so later edits raise
                        // OnChanged on this element.
                        _DefectColorProvider.Changed += OnDefectColorProviderChanged;
                    }

                    return true;
                case "Invert":
                    _Invert = node.ReadBooleanElement();
                    return true;
                case "FitDefects":
                    _FitDefects = node.ReadBooleanElement();
                    return true;
                case "Zoom":
                    Zoom = node.ReadDoubleElement();
                    return true;
                case "X":
                    X = node.ReadDoubleElement();
                    return true;
                case "Y":
                    Y = node.ReadDoubleElement();
                    return true;
            }

            // False tells the caller this element name was not recognised here.
            return false;
        }

        /// <inheritdoc />
        protected override void AddDependentVariables(ICollection<string> dependentVariables)
        {
            // After the base entries, the formula text of the active colour provider is added
            // whenever it is non-empty.
            base.AddDependentVariables(dependentVariables);

            if (DefectColorProvider is ThreeColorScaleDefectColorProvider threeColorScaleDefectColorProvider && !string.IsNullOrEmpty(threeColorScaleDefectColorProvider.Formula))
            {
                dependentVariables.Add(threeColorScaleDefectColorProvider.Formula);
            }

            // For the colour-scheme provider, the formula counts only when grouping is by
            // Property; other grouping modes add nothing.
            if (DefectColorProvider is ColorSchemeDefectColorProvider colorSchemeDefectColorProvider &&
                colorSchemeDefectColorProvider.GroupingMode == DefectGroupingMode.Property &&
                !string.IsNullOrEmpty(colorSchemeDefectColorProvider.Formula))
            {
                dependentVariables.Add(colorSchemeDefectColorProvider.Formula);
            }
        }

        /// <inheritdoc />
        protected override void UpdateDependentVariables(Version version)
        {
            // Unlike AddDependentVariables, this rewrites the formula for both provider types
            // regardless of grouping mode or whether the formula is empty.
            base.UpdateDependentVariables(version);

            if (DefectColorProvider is ThreeColorScaleDefectColorProvider threeColorScaleDefectColorProvider)
            {
                threeColorScaleDefectColorProvider.Formula = SystemVarConverter.UpdateExpression(threeColorScaleDefectColorProvider.Formula, version);
            }

            if (DefectColorProvider is ColorSchemeDefectColorProvider colorSchemeDefectColorProvider)
            {
                colorSchemeDefectColorProvider.Formula = SystemVarConverter.UpdateExpression(colorSchemeDefectColorProvider.Formula, version);
            }
        }

        #endregion

        #region Implementation of IRawDataAssetConsumer<DefectItem>

        /// <inheritdoc />
        RawDataAssetConsumerOptions<DefectItem> IRawDataAssetConsumer<DefectItem>.GetOptions()
        {
            // Implemented explicitly because both consumer interfaces declare GetOptions with
            // different return types; the volume variant is the public method below.
            return new DefectConsumerOptions();
        }

        #endregion

        #region Implementation of IRawDataAssetConsumer<VolumeItem>

        /// <inheritdoc />
        [Browsable(false)]
        public RawDataAssetConsumerOptions<VolumeItem> GetOptions()
        {
            // Accepts raw data whose file name matches the *.volx wildcard or which carries the
            // volume MIME type. It is the same condition VolumeConsumerOptions uses, but the
            // source here follows DynamicType instead of being fixed to Measurement.
            var condition = new RawDataOrCondition(new RawDataNameCondition(RegExTools.WildcardToRegex("*.volx", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-volume"));
            // The source is derived from DynamicType on every call, which is why the DynamicType
            // setter fetches the volume again.
            var type = DynamicType.Convert();
            return new RawDataAssetConsumerOptions<VolumeItem>()
            {
                RawDataCondition = condition,
                Source = type
            };
        }

        #endregion
    }
}
