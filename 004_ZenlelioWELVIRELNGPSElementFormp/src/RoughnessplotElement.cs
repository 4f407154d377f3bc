/*
 * A roughness line-plot element that switches between two views. When the first bound inspection
 * plan entity's characteristic specification matches "Roughness.Abt", ignoring case, it is drawn
 * as an Abbott curve with a percent X axis. Otherwise it is drawn as a zero-centred profile in the
 * global length unit. Every OnChanged re-checks that entity and sets IsAbbottCurve. The axis unit
 * text, scale labels, tick unit and position formatter all read that flag. Tolerance and peak pens
 * are drawn transparent, and several property groups are hidden. Assigning entities fills in a
 * default description and info table when none exist.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows;

    using Attributes;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
    using Zenlelio.WELVIREL.NGPS.Data.RawData;

    using PiWeb.Common.Attributes;
    using PiWeb.Common.Collections;
    using PiWeb.Common.Localization;
    using PiWeb.InspectionPlan;
    using PiWeb.PropertyGrid;

    using Property;

    /// <summary>
    /// The <see cref="RoughnessplotElement"/> represents a formplot element with links to any application model item data.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(RoughnessplotElement))]
    [I18NTooltip("Tooltip", typeof(RoughnessplotElement))]
    [I18NDescription("Description", typeof(RoughnessplotElement))]
    [TooltipHandler(typeof(RoughnessPlotElementTooltipProvider))]
    public sealed class RoughnessplotElement : LineplotElement
    {
        #region private field...
        /// <summary>
        /// Characteristic specification that selects the Abbott view; IsEntityAbbottCurve compares
        /// it ignoring case.
        /// </summary>
        private const String RoughnessAsAbbott = "Roughness.Abt";

        private readonly IDataBindingService _DataBindingService;

        /// <summary>
        /// Backing field for IsAbbottCurve. It is written only through the private setter, so plot
        /// area mode and extreme points are updated along with it.
        /// </summary>
        private Boolean _IsAbbottCurve;
        #endregion

        #region public RoughnessplotElement constructor...
        /// <summary>
        /// Initializes a new instance of the <see cref="RoughnessplotElement"/> class.
        /// </summary>
        public RoughnessplotElement(IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, IDataBindingService dataBindingService)
            : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // The service is stored because IsEntityAbbottCurve queries the bound entities through
            // it. A null service throws here, after the base constructor has already received it.
            this._DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            PeaksVisible = false;
        }
        #endregion

        #region protected override...
        protected override Boolean SupportsColoredVisualizationStyleOnPeak => false;

        /// <summary>
        /// Abbott curves and evenly spread points use integer ticks on the X axis. Otherwise ticks
        /// follow the global length unit, millimetres or inches.
        /// </summary>
        protected override ScaleTickBoundingUnit BoundingUnitXAxis =>
            IsAbbottCurve || SpreadPointsEvenly
                ? ScaleTickBoundingUnit.Integer
                : GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? ScaleTickBoundingUnit.Mm : ScaleTickBoundingUnit.Inch;
        #endregion

        #region public properties...
        /// <summary>
        /// Gets a value indicating whether the roughness is plotted as Abbott, or roughness is plotted
        /// as profile depending on the label of the dimension.
        /// </summary>
        public Boolean IsAbbottCurve
        {
            get => this._IsAbbottCurve;
            private set
            {
                this._IsAbbottCurve = value;
                // Abbott curves span from minimum to maximum, while profiles are centred on zero.
                // Extreme points are switched off for Abbott curves, but switching back to a
                // profile does not turn them on again.
                PlotAreaMode = this.IsAbbottCurve ? PlotAreaMode.MinToMax : PlotAreaMode.CenterZero;
                if (this._IsAbbottCurve)
                {
                    ShowExtremePoints = false;
                }
            }
        }

        /// <summary>
        /// Returns false without any lookup when the element is not on a page. Otherwise only the
        /// first entity from the data binding service is checked, and an empty binding also gives
        /// false.
        /// </summary>
        private Boolean IsEntityAbbottCurve()
        {
            if (Page == null)
            {
                return false;
            }

            IInspectionPlanEntity dataSource = this._DataBindingService.GetEntities(this, true).FirstOrDefault<IInspectionPlanEntity>();
            return dataSource != null && String.Equals(dataSource.CharacteristicSpecification(), RoughnessAsAbbott, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #region public override FormplotDetailModel CreateDetailModel...
        /// <inheritdoc />
        public override FormplotDetailModel CreateDetailModel()
        {
            return new RoughnessFormplotDetailModel(this);
        }
        #endregion

        #region protected override void OnChanged...
        /// <inheritdoc />
        protected override void OnChanged([CallerMemberName] String? propertyName = null)
        {
            // Base handling runs first. Then the X axis is set back to the bottom and the Abbott
            // flag is re-evaluated, so a changed binding switches the view on the next change
            // notification.
            base.OnChanged(propertyName);

            XAxisPosition = XAxisPositionLocation.Bottom;

            IsAbbottCurve = IsEntityAbbottCurve();
        }
        #endregion

        #region protected override void InitializePenMagazine...
        /// <inheritdoc />
        protected override void InitializePenMagazine()
        {
            // All three pens take the tolerances pen's style but a transparent brush, so tolerance
            // lines and both peak markers draw invisibly. The peak pens copy the tolerances pen's
            // style, not their own.
            base.InitializePenMagazine();
            PenMagazine.UpdatePen(TolerancesPen, new PenStyle(PenMagazine.GetPenStyle(TolerancesPen), System.Windows.Media.Brushes.Transparent));
            PenMagazine.UpdatePen(NegativePeakPen, new PenStyle(PenMagazine.GetPenStyle(TolerancesPen), System.Windows.Media.Brushes.Transparent));
            PenMagazine.UpdatePen(PositivePeakPen, new PenStyle(PenMagazine.GetPenStyle(TolerancesPen), System.Windows.Media.Brushes.Transparent));
        }
        #endregion

        #region protected override String GetXAxisUnitText...
        /// <inheritdoc />
        protected override String GetXAxisUnitText()
        {
            return GetXAxisUnitText(this);
        }

        /// <summary>
        /// Abbott curves return " %" with a leading space. Profiles use the position formatter's
        /// destination description, which InitializeValueFormatter sets.
        /// </summary>
        internal static String GetXAxisUnitText(RoughnessplotElement element)
        {
            return element.IsAbbottCurve
                ? " %"
                : element.PositionFormatter.DestinationDescription;
        }
        #endregion

        #region protected override String ConvertXAxisScaleLabel...
        /// <inheritdoc />
        protected override String ConvertXAxisScaleLabel(double value, int minimalPrecision, Boolean correctPrecision)
        {
            // Abbott labels go straight through the position formatter, and minimalPrecision and
            // correctPrecision are ignored. Profile labels use the base formatting.
            return IsAbbottCurve
                ? this.PositionFormatter.FormatValue(value, false, 0, false)
                : base.ConvertXAxisScaleLabel(value, minimalPrecision, correctPrecision);
        }
        #endregion

        #region protected override void InitializeValueFormatter...
        /// <inheritdoc />
        protected override void InitializeValueFormatter()
        {
            base.InitializeValueFormatter();
            // The position formatter is replaced after base initialisation and converts from
            // millimetre values. Abbott curves get percent with no prefix; metric settings give
            // metre with milli prefix, that is millimetres; other settings give inches. It reads
            // IsAbbottCurve at call time, so it reflects the flag as it stood then.
            this.PositionFormatter = ValueRepresentationFormatter.CreateConverterForMillimeterValues(true);
            this.PositionFormatter.DestinationMeasuringUnit = this.IsAbbottCurve
                ? MeasuringUnit.Percent
                : GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm
                    ? MeasuringUnit.Meter
                    : MeasuringUnit.Inch;
            this.PositionFormatter.DestinationPrefix = this.IsAbbottCurve
                ? UnitPrefix.None
                : GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? UnitPrefix.Milli : UnitPrefix.None;
            this.DeviationValueFormatter.DestinationPrefix = UnitPrefix.Nano;
        }
        #endregion

        #region public override void SetAttributesFor...
        /// <inheritdoc />
        public override void SetAttributesFor<T>(T item)
        {
            // Collections of inspection plan entities get roughness defaults from the nested
            // setter. Any other item type falls back to the base handling.
            if (item is IEnumerable<IInspectionPlanEntity> source)
            {
                new InspectionPlanElementAttributeSetter().SetAttributes(this, source);
            }
            else
            {
                base.SetAttributesFor(item);
            }
        }
        #endregion

        #region public override void AdjustProperties...
        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors[AxisTextGroup].IsVisible = false;
            // XAxisPosition is removed from the grid; OnChanged resets it to Bottom on every
            // change anyway.
            propertyDescriptors.Remove(nameof(this.XAxisPosition));
            propertyDescriptors.Remove(nameof(this.SpreadPointsEvenly));

            // Extreme-point settings are shown only for profiles. The bound entity is checked
            // fresh here rather than through the cached flag.
            propertyDescriptors[ExtremePointsGroup].IsVisible = !IsEntityAbbottCurve();
            propertyDescriptors[ColoredVisualizationGroup].IsVisible = false;

            // The tolerances pen and its group are hidden, which fits the transparent brush set in
            // InitializePenMagazine.
            PenMagazine.SetVisibility(TolerancesPen, false);
            propertyDescriptors[TolerancesGroup].IsVisible = false;
        }
        #endregion

        #region class InspectionPlanElementAttributeSetter...
        /// <summary>
        /// Fills in defaults only where the element has none. An existing description or a
        /// non-empty info table is left untouched, and an empty entity set changes nothing.
        /// </summary>
        private class InspectionPlanElementAttributeSetter : ElementAttributeSetter<RoughnessplotElement, IEnumerable<IInspectionPlanEntity>>
        {
            /// <inheritdoc />
            protected override void OnSetAttributes(RoughnessplotElement element,
                IEnumerable<IInspectionPlanEntity> data)
            {
                if (data.IsEmpty())
                {
                    return;
                }

                if (String.IsNullOrEmpty(element.PlotDescription.Description))
                {
                    // The description becomes a placeholder for the entity name, keeping the
                    // existing font, visibility and position.
                    element.PlotDescription = new PlotDescription(
                        "${Qdb.InspectionPlanEntity.Name}", element.PlotDescription.Font,
                        element.PlotDescription.Visible, element.PlotDescription.Position);
                }

                if (element.InfoTableSetup.IsEmpty)
                {
                    // In each SetItem call the first index separates a localized label (0) from
                    // its placeholder (1). The second index separates the nominal entry (0) from
                    // the actual entry (1).
                    var infoTable = new InfoTableSetup(2, 2);
                    infoTable.SetItem(0, 0, ResourceHelper.Get(typeof(QdbResources), "InfoTable_Nominal"));
                    infoTable.SetItem(1, 0, "${Qdb.Characteristic(2101)}");

                    infoTable.SetItem(0, 1, ResourceHelper.Get(typeof(QdbResources), "InfoTable_Actual"));
                    infoTable.SetItem(1, 1, "${Qdb.MeasurementValue(1, -1)}");

                    element.InfoTableSetup = infoTable;
                    // The location is set only when the default table is created here. An info
                    // table that already has content keeps its position.
                    element.InfoTable.Location = new Point(0.9, 0);
                }
            }
        }
        #endregion
    }
}
