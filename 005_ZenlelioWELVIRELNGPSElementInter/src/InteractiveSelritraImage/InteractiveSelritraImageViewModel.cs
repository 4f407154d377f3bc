/*
 * Shows measurement data over a CAD view and keeps that overlay in step with the element model.
 * Build and a change of the model's Data both run the same chain: plot data helper, then
 * visualization, then labels, then legend. The order matters because the visualization is built
 * from the helper, and label colors come from the visualization's shape builder. The fields
 * _PlotDataHelper, _CadVisualizationViewModel and _Visualization are shared state that
 * CreatePlotDataHelper and CreateVisualization replace. ModelOnChanged reacts to single model
 * properties with smaller partial rebuilds. The property setters write through to the model and
 * raise a change only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    public class InteractiveSelritraImageViewModel : InteractiveCadElementViewModel<InteractiveSelritraImageElement>
    {
        /// <summary>
        /// The helper is null whenever the model has no Data; the visualization pair below is null
        /// unless the helper reports measurements.
        /// </summary>
        private CadPlotDataHelper _PlotDataHelper;
        private AbstractVisualizationViewModel _CadVisualizationViewModel;
        private AbstractVisualizationFacade _Visualization;
        /// <summary>
        /// Holds one entry per distinct point category, rebuilt by BuildAndUpdateLegend.
        /// </summary>
        private ReadOnlyList<LegendInfoViewModel> _LegendInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveSelritraImageViewModel"/> class.
        /// </summary>
        /// <param name="element"></param>
        public InteractiveSelritraImageViewModel(InteractiveSelritraImageElement element)
            : base(element)
        {
        }

        public PiWeb.MeshModel.ColorScale ColorScale => this.Model.ColorScale;

        public MeasurementsCadVisualizationMode VisualizationMode
        {
            get => this.Model.VisualizationMode;
            set
            {
                // Equal values return early, so no change notification is raised for a no-op
                // assignment.
                if (this.Model.VisualizationMode == value)
                {
                    return;
                }

                this.Model.VisualizationMode = value;
                this.RaisePropertyChanged(nameof(this.VisualizationMode));
            }
        }

        public bool IsShowColorRangeBarApplicable
        {
            get
            {
                // The color range bar is never applicable while measurement data is hidden or the
                // traffic light color mode is active. Otherwise the current visualization decides,
                // and the answer is false when there is no visualization.
                if (!this.ShowMeasurementData || this.Model.ColorMode == InteractiveSelritraImageColorMode.TrafficLight)
                    return false;

                return _CadVisualizationViewModel?.CanShowColorScale ?? false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the measurement data on top of the cad model.
        /// </summary>
        public bool ShowMeasurementData
        {
            get => this.Model.ShowMeasurementData;
            set
            {
                if (this.Model.ShowMeasurementData == value)
                {
                    return;
                }

                this.Model.ShowMeasurementData = value;
                this.RaisePropertyChanged(nameof(this.ShowMeasurementData));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the color range bar when a measurement visualization is shown.
        /// </summary>
        public bool ShowColorRangeBar
        {
            get => this.Model.ShowColorRangeBar;
            set
            {
                if (this.Model.ShowColorRangeBar == value)
                {
                    return;
                }

                this.Model.ShowColorRangeBar = value;
                this.RaisePropertyChanged(nameof(this.ShowColorRangeBar));
            }
        }

        /// <summary>
        /// Gets whether the direction could not be determined.
        /// </summary>
        private bool DirectionMissing => _PlotDataHelper?.DirectionMissing ?? false;

        /// <summary>
        /// Gets whether to show the warning for a missing direction.
        /// </summary>
        public bool ShowDirectionWarning => DirectionMissing && (_CadVisualizationViewModel?.IsDirectionalVisualization ?? false);

        /// <summary>
        /// Gets the legend information
        /// </summary>
        public ReadOnlyList<LegendInfoViewModel> LegendInformation
        {
            get => _LegendInformation;
            // Set stores the new list and passes the property name for the change notification.
            private set => this.Set(ref _LegendInformation, value, nameof(this.LegendInformation));
        }

        /// <summary>
        /// Gets or sets whether to show the legend.
        /// </summary>
        public bool LegendVisible
        {
            get => this.Model.LegendVisible;
            set
            {
                if (this.Model.LegendVisible == value)
                {
                    return;
                }

                this.Model.LegendVisible = value;
                this.RaisePropertyChanged(nameof(this.LegendVisible));
            }
        }

        private void CreatePlotDataHelper()
        {
            // The reset decision is taken before the helper is cleared below. Otherwise the
            // "_PlotDataHelper is null" test would always pass. The view resets only on the first
            // helper with data, when the editor has no CAD data and the model holds no saved
            // camera state or rotation center, so a stored view is kept.
            var resetView = _PlotDataHelper is null && this.Model.Data is not null && !this.CadEditorViewModel.HasCadData
                            && this.Model.CadCameraState == null && !this.Model.CadRotationCenter.HasValue;

            // Points and helper are cleared first, so a model without Data leaves no stale points
            // or helper behind.
            this.CadEditorViewModel.Points = null;
            _PlotDataHelper = null;

            if (this.Model.Data is not null)
            {
                _PlotDataHelper = this.Model.CreateCadPlotDataHelper();
                // The editor receives a list of the helper's characteristic points.
                this.CadEditorViewModel.Points = _PlotDataHelper.CharacteristicPoints.Values.ToList();
                // Status flags depend on the traffic light classification settings and must be set
                // before any visualization or label reads point colors.
                _PlotDataHelper.UpdateStatusFlags(this.Model.QualityTrafficLightClassificationSettings);
            }

            if (resetView)
            {
                this.CadEditorViewModel.ResetView();
            }
        }

        protected override void ModelOnChanged(string propertyName)
        {
            base.ModelOnChanged(propertyName);
            // A change to traffic light settings or color mode only recolors: it updates flags,
            // rebuilds shapes and refreshes labels, whose colors come from the shape builder. A
            // VisualizationMode change rebuilds just the visualization. A Data change reruns the
            // full chain in the same order as Build.
            switch (propertyName)
            {
                case nameof(this.Model.QualityTrafficLightClassificationSettings):
                case nameof(this.Model.ColorMode):
                    _PlotDataHelper?.UpdateStatusFlags(this.Model.QualityTrafficLightClassificationSettings);
                    _CadVisualizationViewModel?.BuildMeasurementShapes();
                    this.CreateLabels();
                    break;
                case nameof(this.Model.VisualizationMode):
                    this.CreateVisualization();
                    break;
                case nameof(this.Model.ShowMeasurementData):
                    if (_CadVisualizationViewModel != null)
                    {
                        _CadVisualizationViewModel.IsVisible = this.Model.ShowMeasurementData;
                    }

                    // CAD points are displayed only while measurement data is hidden, so the two
                    // never show at once.
                    this.CadEditorViewModel.DisplayCadPoints = !this.ShowMeasurementData;
                    break;
                case nameof(this.Model.Data):
                    this.CreatePlotDataHelper();
                    this.CreateVisualization();
                    this.CreateLabels();
                    this.BuildAndUpdateLegend();
                    break;
            }
        }
        protected override void CreateLabels()
        {
            // An empty list is assigned when labels are off, there is no helper or there are no
            // measurements, which clears any earlier labels.
            var labels = new List<InteractiveCadElementLabelViewModel>();

            if (this.Model.ShowLabels && _PlotDataHelper != null)
            {
                if (_PlotDataHelper.HasMeasurements)
                {
                    foreach (var item in _PlotDataHelper.PosToMaxTolUsageMap)
                    {
                        // Without a visualization the label is transparent rather than failing on
                        // a null shape builder.
                        var color = _CadVisualizationViewModel?.ShapeBuilder.GetColor(item.Value) ?? Colors.Transparent;
                        // N3 gives three decimals in the current culture, e.g. 1.23456 becomes
                        // "1.235".
                        var text = $"{item.Value.DataItem.Value.Value:N3}";
                        labels.Add(new InteractiveCadElementLabelViewModel(item.Key.Position, text, color));
                    }
                }
            }

            this.Labels = labels;
        }

        private void BuildAndUpdateLegend()
        {
            // With no helper the legend is an empty list rather than null.
            if (_PlotDataHelper == null)
            {
                this.LegendInformation = new ReadOnlyList<LegendInfoViewModel>();
                return;
            }

            var characteristicPoints = _PlotDataHelper.CharacteristicPoints.Values;
            // The first point of each category sets its legend color. For categories A (red), B
            // (green) and A (blue) in that order, the legend is A red, then B green. Null or empty
            // categories are skipped.
            var determinedLegendInformation = new HashSet<string>();
            var legendInformation = new List<LegendInfoViewModel>();

            foreach (var point in characteristicPoints)
            {
                if (!string.IsNullOrEmpty(point.Category) && !determinedLegendInformation.Contains(point.Category))
                {
                    determinedLegendInformation.Add(point.Category);
                    legendInformation.Add(new LegendInfoViewModel(point.Category, point.Color));
                }
            }

            this.LegendInformation = new ReadOnlyList<LegendInfoViewModel>(legendInformation);
        }

        /// <summary>
        /// Calculates the automatic height scaling factor for the cylinder visualization.
        /// </summary>
        private float CalculateAutoHeightScaling()
        {
            // Only the first mesh model is measured; on an empty dictionary FirstOrDefault yields
            // a default pair whose Value is null.
            var viewModel = this.CadEditorViewModel.MeshModelViewModels.FirstOrDefault().Value;
            if (viewModel == null)
            {
                // With no mesh loaded, a fixed factor of 20 is returned.
                return 20f;
            }

            var bounds = viewModel.SceneNode.ComputeBounds().Size;
            var maxDiameter = (bounds.X + bounds.Y + bounds.Z) / 3f;
            // The factor is the mean of the three bounding-box extents times 0.075. For example,
            // extents 100, 200 and 300 give a mean of 200 and a factor of 15.
            return (float)(maxDiameter * 0.075);
        }

        private void CreateVisualization()
        {
            // The old pair is disposed and nulled before anything new is built, so no previous
            // visualization survives when the helper has no measurements.
            _CadVisualizationViewModel?.Dispose();
            _Visualization?.Dispose();
            _CadVisualizationViewModel = null;
            _Visualization = null;

            if (_PlotDataHelper != null && _PlotDataHelper.HasMeasurements)
            {
                // Each mode pairs a visualization with its matching view model over the same
                // helper, scene and tooltip store. Cylinder gets CalculateAutoHeightScaling as a
                // delegate rather than a computed value, and an unknown mode throws.
                switch (this.VisualizationMode)
                {
                    case MeasurementsCadVisualizationMode.Sphere:
                        var sphereVisualization = new SphereVisualization(this.Model);
                        _Visualization = sphereVisualization;
                        _CadVisualizationViewModel = new SphereViewModel(sphereVisualization, _PlotDataHelper, this.CadEditorViewModel.SceneViewModel, this.Model.Tooltips);
                        break;
                    case MeasurementsCadVisualizationMode.Cylinder:
                        var cylinderVisualization = new CylinderVisualization(this.Model, this.CalculateAutoHeightScaling);
                        _Visualization = cylinderVisualization;
                        _CadVisualizationViewModel = new CylinderViewModel(cylinderVisualization, _PlotDataHelper, this.CadEditorViewModel.SceneViewModel, this.Model.Tooltips);
                        break;
                    case MeasurementsCadVisualizationMode.Line:
                        var bandVisualization = new BandVisualization(this.Model);
                        _Visualization = bandVisualization;
                        _CadVisualizationViewModel = new BandViewModel(bandVisualization, _PlotDataHelper, this.CadEditorViewModel.SceneViewModel, this.Model.Tooltips);
                        break;
                    case MeasurementsCadVisualizationMode.Tube:
                        var tubeVisualization = new TubeVisualization(this.Model);
                        _Visualization = tubeVisualization;
                        _CadVisualizationViewModel = new TubeViewModel(tubeVisualization, _PlotDataHelper, this.CadEditorViewModel.SceneViewModel, this.Model.Tooltips);
                        break;
                    default:
                        throw new InvalidOperationException($"Unknown measurements cad visualization mode: {this.VisualizationMode}");
                }

                // A new visualization starts with the model's current ShowMeasurementData
                // visibility, then builds its shapes.
                _CadVisualizationViewModel.IsVisible = this.Model.ShowMeasurementData;
                _CadVisualizationViewModel?.BuildMeasurementShapes();
            }
        }

        /// <summary>
        /// The base runs first, then the visualization pair is disposed; the method returns true
        /// whatever closing is.
        /// </summary>
        public override bool NavigateFrom(bool closing)
        {
            base.NavigateFrom(closing);
            _CadVisualizationViewModel?.Dispose();
            _Visualization?.Dispose();
            return true;
        }

        #region overrides of InteractiveCadElementViewModel<InteractiveSelritraImageElement>
        /// <summary>
        /// The base build runs first so CadEditorViewModel is ready. Then CAD point display is set
        /// from ShowMeasurementData, and the same chain as a Data change follows.
        /// </summary>
        protected override void Build()
        {
            base.Build();
            this.CadEditorViewModel.DisplayCadPoints = !this.ShowMeasurementData;
            this.CreatePlotDataHelper();
            this.CreateVisualization();
            this.CreateLabels();
            this.BuildAndUpdateLegend();
        }
        #endregion
    }
}
