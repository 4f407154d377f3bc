/*
 * Draws a fillet on a curve plot: the nominal and actual profile polylines, the inlet, outlet and
 * center points of each fillet, the full fillet circle, and a radius label on the line from the
 * center to the inlet. InitializeFilletSpecialInfo reads the nominal and actual FilletGeometry of
 * the current formplot and maps their points into plot space with CreatePlotPoint. It stores them
 * per segment type in _SegmentFilletPointDict, along with the two radii, and drawing, cropping,
 * page positions and tooltip data all read that dictionary. The cropped ProjectionRect is cached
 * in _ProjectionRect until OnChanged or the CropFilletPlot setter clears it. When both profiles
 * are shown and the actual geometry is valid, the nominal fillet markers are left out so only the
 * actual ones appear. Serialize and Deserialize round-trip the display flags and the label font,
 * and AdjustProperties reorders and hides entries in the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using PageUnit = Zenlelio.WELVIREL.Globals.PageUnit;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using UnitValue = Zenlelio.WELVIREL.Globals.UnitValue;
using Vector = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Vector;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    /// <summary>
    /// Provides a fillet plot element for visualizing fillet geometry with nominal and actual profiles.
    /// </summary>
    [ToolboxVisible(true)]
    [Icon(typeof(FilletPlotElement))]
    [RuntimeModifier(typeof(FilletPlotViewModel))]
    [I18NTooltip("Tooltip", typeof(FilletPlotElement))]
    [I18NDescription("Description", typeof(FilletPlotElement))]
    [TooltipHandler(typeof(FilletPlotElementTooltipProvider))]
    public class FilletPlotElement : CurveplotElementBase<FilletPlot, FilletPoint, FilletGeometry>
    {
        #region Constants

        /// <summary>
        /// Keys under which pens and peaks are registered in PenMagazine. The property grid groups
        /// further down bind to them by path, for example "PenMagazine.RadiusInletPoint" and
        /// "PenMagazine.FilletCenterPeak", so changing a value here also needs the matching path
        /// string changed.
        /// </summary>
        private const string RadiusInletPointPeakPen = "RadiusInletPoint";
        private const string RadiusInletPointPeak = "RadiusInletPointPeak";
        private const string RadiusOutletPointPeakPen = "RadiusOutletPoint";
        private const string RadiusOutletPointPeak = "RadiusOutletPointPeak";
        private const string FilletCenterPointPen = "FilletCenterPointPen";
        private const string FilletCenterPeak = "FilletCenterPeak";
        private const string FilletCirclePen = "FilletCirclePen";
        private const string InletCenterConnectionLinePen = "InletCenterConnectionLinePen";
        private const string NominalProfilePen = "NominalProfilePen";
        private const string ActualProfilePen = "ActualProfilePen";
        /// <summary>
        /// Keys of formplot data properties read by CalculateExtremePoints, each holding a
        /// "segmentName;pointIndex" reference to a profile point.
        /// </summary>
        private const string DistanceOfMinPt = "curveDistanceMinPt";
        private const string DistanceOfMaxPt = "curveDistanceMaxPt";

        /// <summary>
        /// Number of chords used to draw a fillet circle: 70 steps of 2π/70 ≈ 0.0898 rad (about
        /// 5.14°) each, so the last step lands back on angle 2π and closes the circle.
        /// </summary>
        private const int FilletResolution = 70;
        private const double TwoPiByFilletResolution = 2 * Math.PI / FilletResolution;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Property grid category shared by the profile pens, the peak pens and every group
        /// descriptor this element adds.
        /// </summary>
        private readonly PropertyCategory _ProfileCategory = new PropertyCategory(new I18NCategoryAttribute("Profile_Group", typeof(FilletPlotElement)));
        /// <summary>
        /// Radius of the nominal fillet circle, set only when the nominal geometry is valid, so an
        /// invalid geometry leaves the last valid value in place.
        /// </summary>
        private double _NominalRadiusValue;
        /// <summary>
        /// Radius of the actual fillet circle, set the same way as the nominal one but from the
        /// actual geometry.
        /// </summary>
        private double _ActualRadiusValue;
        /// <summary>
        /// Special points per profile: outer key NominalProfile or ActualProfile, inner keys Inlet,
        /// Outlet and Center. Each inner dictionary is created with all three keys, so indexer
        /// lookups on an existing profile always succeed. The dictionary is cleared and rebuilt on
        /// every InitializeFilletSpecialInfo call.
        /// </summary>
        private readonly Dictionary<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> _SegmentFilletPointDict = new Dictionary<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>>();
        /// <summary>
        /// Default label font is white, Arial, size 6; the text is drawn on a rounded rectangle
        /// filled with the connection line pen's brush.
        /// </summary>
        private FontStyle _FilletLabelFontStyle = new FontStyle(Brushes.White, new Typeface("Arial"), 6);

        private bool _ShowCurvePoints;
        private bool _ShowFilletLabel;
        /// <summary>
        /// Cached projection rectangle; Rect.Empty marks it as stale so the ProjectionRect getter
        /// recomputes it.
        /// </summary>
        private Rect _ProjectionRect = Rect.Empty;
        private bool _ShowActualProfile = true;
        private bool _ShowNominalProfile = true;
        private bool _CropFilletPlot = true;
        private bool _ShowFillet = true;
        /// <summary>
        /// Set by InitializeFilletSpecialInfo. It decides whether nominal markers are superseded by
        /// actual ones and which suffix the legend entries get.
        /// </summary>
        private bool _HasValidActualGeometry;
        private bool _HasValidNominalGeometry;

        /// <summary>
        /// Default peaks: a 1.5 mm diamond for inlet and outlet points, and a 1.5 mm circle for the
        /// center point.
        /// </summary>
        private static readonly Peak DefaultRadiusInletPointPeak = new Peak(PeakType.Diamond, new UnitValue(1.5, PageUnit.Mm, false), false);
        private static readonly PenStyle DefaultRadiusInletPointPeakPen = new PenStyle(Brushes.Purple, 0.3);
        private static readonly Peak DefaultRadiusOutletPointPeak = new Peak(PeakType.Diamond, new UnitValue(1.5, PageUnit.Mm, false), false);
        private static readonly PenStyle DefaultRadiusOutletPointPeakPen = new PenStyle(Brushes.Orange, 0.3);
        private static readonly Peak DefaultFilletCenterPointPeak = new Peak(PeakType.Circle, new UnitValue(1.5, PageUnit.Mm, false), true);
        private static readonly PenStyle DefaultFilletCenterPointPeakPen = new PenStyle(Brushes.Black, 0.3);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FilletPlotElement"/> class.
        /// </summary>
        /// <param name="inspectionPlanService"></param>
        /// <param name="formplotProvider"></param>
        /// <param name="dataBindingService"></param>
        public FilletPlotElement(Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IInspectionPlanService inspectionPlanService, IRawDataAssetProvider<FormplotItem> formplotProvider, Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService.IDataBindingService dataBindingService) : base(inspectionPlanService, formplotProvider, dataBindingService)
        {
            // The scale, info table and coordinate system are hidden by default. The origin is
            // fixed to Standard here and again in EndDeserialization, because the grid no longer
            // offers LocationOfOrigin.
            FormplotScale.ScaleVisible = false;
            InfoTable.Visible = false;
            LocationOfOrigin = LocationOfOrigin.Standard;
            ShowCoordinateSystem = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the enum of available fillet geometry types for styling.
        /// </summary>
        private enum FilletGeometryType
        {
            /// <summary>
            /// Nominal geometry.
            /// </summary>
            Nominal,

            /// <summary>
            /// Actual geometry.
            /// </summary>
            Actual
        }

        /// <summary>
        /// Gets a value indicating whether Peaks are visible.
        /// </summary>
        [Browsable(false)]
        public override bool PeaksVisible => false;

        /// <summary>
        /// Gets a value indicating whether supports segment selection.
        /// </summary>
        public override bool SupportsSegmentSelection => false;

        /// <summary>
        /// Gets a value indicating whether supports segment connection.
        /// </summary>
        public override bool SupportsSegmentConnection => false;

        /// <summary>
        /// Gets a value indicating whether supports extended colored visualization style.
        /// </summary>
        protected override bool SupportsExtendedColoredVisualizationStyle => false;

        /// <summary>
        /// Gets or sets a value indicating whether the nominal profile is shown.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.ShowNominalProfile", typeof(FilletPlotElement))]
        [I18NDescription("ShowNominalProfile", typeof(FilletPlotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        public bool ShowNominalProfile
        {
            get { return _ShowNominalProfile; }
            set { Set(ref _ShowNominalProfile, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the actual profile is shown.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.ShowActualProfile", typeof(FilletPlotElement))]
        [I18NDescription("ShowActualProfile", typeof(FilletPlotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        public bool ShowActualProfile
        {
            get { return _ShowActualProfile; }
            set { Set(ref _ShowActualProfile, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show curve points.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.ShowCurvePoints", typeof(FilletPlotElement))]
        [I18NDescription("ShowCurvePoints", typeof(FilletPlotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        public bool ShowCurvePoints
        {
            get { return _ShowCurvePoints; }
            set { Set(ref _ShowCurvePoints, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show fillet.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.ShowFillet", typeof(FilletPlotElement))]
        [I18NDescription("ShowFillet", typeof(FilletPlotElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        public bool ShowFillet
        {
            get { return _ShowFillet; }
            set { Set(ref _ShowFillet, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fillet plot is cropped.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.CropFilletPlot", typeof(FilletPlotElement))]
        [I18NDescription("CropFilletPlot", typeof(FilletPlotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        public bool CropFilletPlot
        {
            get { return _CropFilletPlot; }
            set
            {
                // The projection cache is reset only when Set reports that the value changed;
                // switching back to cropping then recomputes the extents from the data.
                if (Set(ref _CropFilletPlot, value))
                {
                    _ProjectionRect = Rect.Empty; // reset projection rect when switching to full plot
                }
            }
        }

        /// <summary>
        /// Gets or sets the font style of the label.
        /// </summary>
        [Style(false)]
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.FilletLabelFontStyle", typeof(FilletPlotElement))]
        [I18NDescription("FilletLabelFontStyle", typeof(FilletPlotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        public FontStyle FilletLabelFontStyle
        {
            get { return _FilletLabelFontStyle; }
            set { Set(ref _FilletLabelFontStyle, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the label on fillet circle.
        /// </summary>
        [EditorProperty(RefreshEditorOnChange = true)]
        [I18NName("Prop.ShowFilletLabel", typeof(FilletPlotElement))]
        [I18NDescription("ShowFilletLabel", typeof(FilletPlotElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        public bool ShowFilletLabel
        {
            get { return _ShowFilletLabel; }
            set { Set(ref _ShowFilletLabel, value); }
        }

        /// <summary>
        /// Gets a value indicating whether supports colored visualization.
        /// </summary>
        protected override bool SupportsColoredVisualization => true;

        /// <summary>
        /// Gets a value indicating whether supports colored visualization style on peak.
        /// </summary>
        protected override bool SupportsColoredVisualizationStyleOnPeak => true;

        /// <summary>
        /// Gets or sets the page scaling.
        /// </summary>
        [Browsable(true)]
        [EditorProperty]
        public override AutoValue PaperScaling
        {
            get { return base.PaperScaling; }
            set { base.PaperScaling = value; }
        }

        /// <summary>
        /// Gets the projection rectangle depending on if it should be cropped.
        /// </summary>
        protected override Rect ProjectionRect
        {
            get
            {
                // If we want to show the complete plot we have to return the default projection rect.
                if (!CropFilletPlot)
                {
                    // Without cropping, the base rectangle is copied into the cache on every read,
                    // so a later switch back to cropping first finds a non-empty cache until the
                    // setter clears it.
                    _ProjectionRect = base.ProjectionRect;
                    return _ProjectionRect;
                }

                // A non-empty cache is returned as is; OnChanged and the CropFilletPlot setter are
                // what set it back to Rect.Empty.
                if (_ProjectionRect != Rect.Empty)
                {
                    return _ProjectionRect;
                }

                // Starting from the default rectangle means every early return below still yields
                // a usable, cached value.
                _ProjectionRect = DefaultProjectionRect;

                if (Data == null)
                {
                    return _ProjectionRect;
                }

                // The dictionary may not have been built yet if ProjectionRect is read before the
                // first DrawPlot.
                if (_SegmentFilletPointDict.IsEmpty())
                {
                    InitializeFilletSpecialInfo();
                }

                // Bounding box of all special points, with each center widened by its circle's
                // radius; both profiles count, whether or not they are shown.
                CurveplotElementBase<FilletPlot, FilletPoint, FilletGeometry>.MinimumMaximumPoints minimumMaximumPoints = GetCroppedProjectionRectDimensions();
                if (minimumMaximumPoints.IsEmpty || !minimumMaximumPoints.IsValidX || !minimumMaximumPoints.IsValidY)
                {
                    _ProjectionRect = DefaultProjectionRect;
                }
                else
                {
                    // Only X and Y are used for the paper projection; the Z extents are ignored
                    // here.
                    _ProjectionRect = new Rect(minimumMaximumPoints.MinimumX, minimumMaximumPoints.MinimumY,
                        minimumMaximumPoints.MaximumX - minimumMaximumPoints.MinimumX, minimumMaximumPoints.MaximumY - minimumMaximumPoints.MinimumY);
                }

                // Adds a fifth of the width and height on each side. Example: extents 10 × 4
                // become 14 × 5.6 (2 and 0.8 added per side), so the circle does not touch the
                // plot border.
                _ProjectionRect.Inflate(_ProjectionRect.Width / 5, _ProjectionRect.Height / 5);

                // A zero-sized box, for example a single point with radius 0, gives width 0 even
                // after inflating, because Inflate adds a fraction of 0; such cases and NaN or
                // infinite sizes fall back to the default rectangle without inflation.
                if (double.IsNaN(_ProjectionRect.Width)
                    || double.IsNaN(_ProjectionRect.Height)
                    || double.IsInfinity(_ProjectionRect.Width)
                    || double.IsInfinity(_ProjectionRect.Height)
                    || _ProjectionRect.Width.IsEqualTo(0, 1e-12)
                    || _ProjectionRect.Height.IsEqualTo(0, 1e-12))
                {
                    _ProjectionRect = DefaultProjectionRect;
                }

                return _ProjectionRect;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Event when element has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // Any property change can affect the extents or the crop flag, so the cache is cleared
            // before the base handles the change.
            _ProjectionRect = Rect.Empty;

            base.OnChanged(propertyName);
        }

        /// <summary>
        /// Overriden initialization of the pen magazine. Needed to set the correct pen style for the nominal and actual profiles and fillet specific points.
        /// </summary>
        protected override void InitializePenMagazine()
        {
            // The base pens are set up first, so the auxiliary line pen already exists when it is
            // restyled below.
            base.InitializePenMagazine();

            // Update the pens for Auxiliary lines to have more distinct styling.
            PenMagazine.UpdatePen(AuxiliaryLinesPen, new PenStyle(Brushes.LightGray, 0.1, DashStyle.Solid));

            // Profile pens get a "Nominal" or "Actual" suffix in the legend through GetLegendText;
            // the nominal pen is solid dark gray and the actual pen is black and dotted.
            PenMagazine.CreatePen(NominalProfilePen, new PenStyle(Brushes.DarkGray, 0.3), typeof(FilletPlotElement), _ProfileCategory, true, PenLegendCategory.Profile);
            PenMagazine.SetLegendText(NominalProfilePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.NominalProfilePen"), FilletGeometryType.Nominal));

            PenMagazine.CreatePen(ActualProfilePen, new PenStyle(Brushes.Black, 0.3, DashStyle.Dot), typeof(FilletPlotElement), _ProfileCategory, true, PenLegendCategory.Profile);
            PenMagazine.SetLegendText(ActualProfilePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.ActualProfilePen"), FilletGeometryType.Actual));

            // Each peak is created from the style of its matching pen, so the pen must be created
            // just before its peak.
            PenMagazine.CreatePen(RadiusInletPointPeakPen, DefaultRadiusInletPointPeakPen, typeof(FilletPlotElement), _ProfileCategory, false);
            PenMagazine.CreatePeak(
                RadiusInletPointPeak,
                DefaultRadiusInletPointPeak,
                PenMagazine.GetPenStyle(RadiusInletPointPeakPen),
                typeof(FilletPlotElement),
                WellKnownCategories.Appearance,
                false,
                true,
                PenLegendCategory.Profile
            );
            // Legend texts for the peaks start without a suffix; AdjustPlot replaces them with
            // suffixed texts that match the profile whose markers are drawn.
            PenMagazine.SetLegendText(RadiusInletPointPeak, ResourceHelper.Get<FilletPlotElement>("Prop.RadiusInletPointPeak"));

            PenMagazine.CreatePen(RadiusOutletPointPeakPen, DefaultRadiusOutletPointPeakPen, typeof(FilletPlotElement), _ProfileCategory, false);
            PenMagazine.CreatePeak(
                RadiusOutletPointPeak,
                DefaultRadiusOutletPointPeak,
                PenMagazine.GetPenStyle(RadiusOutletPointPeakPen),
                typeof(FilletPlotElement),
                WellKnownCategories.Appearance,
                false,
                true,
                PenLegendCategory.Profile
            );
            PenMagazine.SetLegendText(RadiusOutletPointPeak, ResourceHelper.Get<FilletPlotElement>("Prop.RadiusOutletPointPeak"));

            PenMagazine.CreatePen(FilletCenterPointPen, DefaultFilletCenterPointPeakPen, typeof(FilletPlotElement), _ProfileCategory, false);
            PenMagazine.CreatePeak(
                FilletCenterPeak,
                DefaultFilletCenterPointPeak,
                PenMagazine.GetPenStyle(FilletCenterPointPen),
                typeof(FilletPlotElement),
                WellKnownCategories.Appearance,
                false,
                true,
                PenLegendCategory.Profile
            );
            PenMagazine.SetLegendText(FilletCenterPeak, ResourceHelper.Get<FilletPlotElement>("Prop.FilletCenterPointPeak"));

            // The connection line and circle legends start with the Actual suffix; AdjustPlot
            // switches them to Nominal when no valid, visible actual geometry is present.
            PenMagazine.CreatePen(InletCenterConnectionLinePen, new PenStyle(Brushes.LightSkyBlue, 0.3), typeof(FilletPlotElement), _ProfileCategory, true, PenLegendCategory.Profile);
            PenMagazine.SetLegendText(InletCenterConnectionLinePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.InletCenterConnectionLinePen"), FilletGeometryType.Actual));

            PenMagazine.CreatePen(FilletCirclePen, new PenStyle(Brushes.LightCoral, 0.3), typeof(FilletPlotElement), _ProfileCategory, true, PenLegendCategory.Profile);
            PenMagazine.SetLegendText(FilletCirclePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.FilletCirclePen"), FilletGeometryType.Actual));
        }

        /// <summary>
        /// Overriden adjustment of the plot. Needed to set the correct styling for the plot.
        /// </summary>
        protected override void AdjustPlot()
        {
            // The base nominal value line and tolerance band are not used by this plot, so both
            // they and their legend entries are hidden.
            PenMagazine.SetVisibility(NominalValuePen, false);
            PenMagazine.SetVisibility(TolerancesPen, false);
            PenMagazine.SetLegendVisibility(NominalValuePen, false);
            PenMagazine.SetLegendVisibility(TolerancesPen, false);

            // The drawn markers belong to the actual profile exactly when its geometry is valid
            // and shown; otherwise they come from the nominal one. This matches
            // IsNominalPartOfActualEvaluation.
            FilletGeometryType profile = _HasValidActualGeometry && ShowActualProfile ? FilletGeometryType.Actual : FilletGeometryType.Nominal;
            PenMagazine.SetLegendText(RadiusInletPointPeak, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.RadiusInletPointPeak"), profile));
            PenMagazine.SetLegendText(RadiusOutletPointPeak, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.RadiusOutletPointPeak"), profile));
            PenMagazine.SetLegendText(FilletCenterPeak, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.FilletCenterPointPeak"), profile));
            PenMagazine.SetLegendText(InletCenterConnectionLinePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.InletCenterConnectionLinePen"), profile));
            PenMagazine.SetLegendText(FilletCirclePen, GetLegendText(ResourceHelper.Get<FilletPlotElement>("Prop.FilletCirclePen"), profile));
        }

        /// <summary>
        /// Builds "&lt;entry&gt; &lt;localized nominal or actual text&gt;", for example the circle
        /// pen's entry followed by a space and the localized actual text. Any other enum value
        /// returns the entry unchanged.
        /// </summary>
        private string GetLegendText(string legendEntry, FilletGeometryType profile)
        {
            switch (profile)
            {
                case FilletGeometryType.Nominal:
                    return new StringBuilder(legendEntry)
                        .Append(" ")
                        .Append(ResourceHelper.Get<FilletPlotElement>("Prop.NominalData"))
                        .ToString();
                case FilletGeometryType.Actual:
                    return new StringBuilder(legendEntry)
                        .Append(" ")
                        .Append(ResourceHelper.Get<FilletPlotElement>("Prop.ActualData"))
                        .ToString();
            }

            return legendEntry;
        }

        /// <summary>
        /// Only the two profile segment types have a pen; any other type returns null, and
        /// DrawActualAndNominalProfile skips it.
        /// </summary>
        private Pen GetPenForSegment(Segment segment)
        {
            switch (segment.SegmentType)
            {
                case SegmentTypes.NominalProfile:
                    return PenMagazine.GetPen(NominalProfilePen);
                case SegmentTypes.ActualProfile:
                    return PenMagazine.GetPen(ActualProfilePen);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The same three markers are used for both profiles, so the segment type only filters out
        /// non-profile segments; a null result makes DrawFilletSpecialPoints skip the point.
        /// </summary>
        private Pen GetPenForFilletSpecialPoints(SegmentTypes segmentType, FilletPointType pointType)
        {
            switch (segmentType)
            {
                case SegmentTypes.NominalProfile:
                case SegmentTypes.ActualProfile:
                    {
                        switch (pointType)
                        {
                            case FilletPointType.Inlet:
                                return PenMagazine.GetPen(RadiusInletPointPeakPen);
                            case FilletPointType.Outlet:
                                return PenMagazine.GetPen(RadiusOutletPointPeakPen);
                            case FilletPointType.Center:
                                return PenMagazine.GetPen(FilletCenterPointPen);

                            default:
                                return null;
                        }
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Peak counterpart of GetPenForFilletSpecialPoints, using the same mapping of point types
        /// to peak keys.
        /// </summary>
        private Peak GetPeakForFilletSpecialPoints(SegmentTypes segmentType, FilletPointType pointType)
        {
            switch (segmentType)
            {
                case SegmentTypes.NominalProfile:
                case SegmentTypes.ActualProfile:
                    {
                        switch (pointType)
                        {
                            case FilletPointType.Inlet:
                                return PenMagazine.GetPeak(RadiusInletPointPeak, true);
                            case FilletPointType.Outlet:
                                return PenMagazine.GetPeak(RadiusOutletPointPeak, true);
                            case FilletPointType.Center:
                                return PenMagazine.GetPeak(FilletCenterPeak, true);

                            default:
                                return null;
                        }
                    }

                default:
                    return null;
            }
        }

        /// <summary> Calculate extreme points. Overrides default implementation
        /// by returning extreme points of the current fillet circle <br />
        /// or default implementation if points are not found. </summary>
        /// <returns> Extreme points. </returns>
        protected override DirPoint<FilletPoint, FilletGeometry>[] CalculateExtremePoints()
        {
            // The result stays null unless both referenced points are found in CachedPlotPoints;
            // every failure falls back to the base calculation.
            DirPoint<FilletPoint, FilletGeometry>[] result = null;

            if (Data?.CurrentData == null)
            {
                return base.CalculateExtremePoints();
            }

            // get extreme points for current fillet circle
            var minimumPropertyValue = Data.CurrentData.Formplot.Data.Properties[DistanceOfMinPt];
            // Both referenced points must be present and non-empty, because the extreme points are
            // always returned as a pair.
            var maximumPropertyValue = Data.CurrentData.Formplot.Data.Properties[DistanceOfMaxPt];

            string minValue = minimumPropertyValue?.GetStringValue();
            string maxValue = maximumPropertyValue?.GetStringValue();

            if (string.IsNullOrEmpty(minValue) || string.IsNullOrEmpty(maxValue))
            {
                return base.CalculateExtremePoints();
            }

            // "segmentName;pointIndex" format to search for corresponding points in plot data
            var minParts = minValue.Split(';');
            // Example: "Profile;12" gives segment name "Profile" and index 12. A value with no ';'
            // or with more than one ';' does not give exactly two parts and falls back to the base
            // calculation.
            var maxParts = maxValue.Split(';');

            if (minParts.Length != 2 ||
                maxParts.Length != 2)
            {
                return base.CalculateExtremePoints();
            }

            // Both indices are parsed with the invariant culture before the flag is checked, so
            // the method makes a single fallback decision.
            bool parseError = false;

            var minSegmentName = minParts[0];
            if (!int.TryParse(minParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var minPointIndex))
            {
                parseError = true;
            }

            var maxSegmentName = maxParts[0];
            if (!int.TryParse(maxParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var maxPointIndex))
            {
                parseError = true;
            }

            if (parseError)
            {
                return base.CalculateExtremePoints();
            }

            // Find the FilletPoint in data for given segment and index
            FilletPoint minFilletPoint = null;
            FilletPoint maxFilletPoint = null;
            // A reference resolves only when a segment with that name exists and the index is
            // within 0..Count-1; otherwise its point stays null and the method falls back to the
            // base calculation. The loop stops once both points are found.
            foreach (var segment in Data.CurrentData.Formplot.Data.Segments)
            {
                if (segment.Name == minSegmentName)
                {
                    if (minPointIndex >= 0 && minPointIndex < segment.Points.Count)
                    {
                        minFilletPoint = segment.Points[minPointIndex];
                    }
                }

                if (segment.Name == maxSegmentName)
                {
                    if (maxPointIndex >= 0 && maxPointIndex < segment.Points.Count)
                    {
                        maxFilletPoint = segment.Points[maxPointIndex];
                    }
                }

                if (minFilletPoint != null && maxFilletPoint != null)
                    break;
            }

            if (minFilletPoint == null || maxFilletPoint == null)
            {
                return base.CalculateExtremePoints();
            }

            // Now find the corresponding DirPoint in CachedPlotPoints
            DirPoint<FilletPoint, FilletGeometry>? minDirPoint = null;
            DirPoint<FilletPoint, FilletGeometry>? maxDirPoint = null;
            // Matching uses reference equality, so a cached plot point counts only if it wraps the
            // very FilletPoint instance stored in the segment; an equal copy does not match.
            foreach (var dirPoint in CachedPlotPoints)
            {
                if (ReferenceEquals(dirPoint.Value, minFilletPoint))
                {
                    minDirPoint = dirPoint;
                }

                if (ReferenceEquals(dirPoint.Value, maxFilletPoint))
                {
                    maxDirPoint = dirPoint;
                }

                if (minDirPoint.HasValue && maxDirPoint.HasValue)
                {
                    break;
                }
            }

            if (minDirPoint.HasValue && maxDirPoint.HasValue)
            {
                // The order is fixed: the minimum point first, then the maximum point.
                result = new[]
                {
                    minDirPoint.Value,
                    maxDirPoint.Value
                };
            }

            return result ?? base.CalculateExtremePoints();
        }

        /// <summary>
        /// Draws the profiles, the special fillet points and, if enabled, the fillet circles with their labels.
        /// </summary>
        /// <param name="g3">The transformation object between plot coordinates and measuring coordinates.</param>
        /// <param name="dc">The drawing context of the current visualisation.</param>
        protected override void DrawPlot(ThreeDGraphics g3, DrawingContext dc)
        {
            // With no cached points there is nothing to draw, and the method returns before the
            // clip is pushed.
            if (CachedPlotPoints == null || CachedPlotPoints.IsEmpty())
            {
                return;
            }

            // Clips all drawing to the paper area in millimetres, so circles and labels from the
            // full geometry do not spill outside the plot.
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, Transform.Size.AsMm.Width, Transform.Size.AsMm.Height)));

            // Initialize the fillet special points.
            if (!InitializeFilletSpecialInfo())
            {
                return;
            }

            // Draw the actual and nominal profiles.
            DrawActualAndNominalProfile(g3, dc);

            // Markers are drawn after the profiles so they sit on top of the lines; the circle and
            // label are then drawn over both.
            DrawFilletSpecialPoints(g3, dc);

            if (ShowFillet)
            {
                DrawFillet(g3, dc);
                DrawLabelAndConnectionLine(g3, dc);
            }

            // Page positions are generated from the special points of the visible profiles, after
            // drawing, using the dictionary rebuilt above.
            GeneratePagePositions(g3);

            // Pops the clip pushed at the start of DrawPlot.
            dc.Pop();
        }

        private void DrawActualAndNominalProfile(ThreeDGraphics g3, DrawingContext dc)
        {
            // Groups points by the Segment object they belong to; points without a segment form a
            // null group, which is skipped.
            var pointGroupsBySegment = CachedPlotPoints.GroupBy(GetSegmentFromDirPoint);

            foreach (var group in pointGroupsBySegment)
            {
                Segment profileSegment = group.Key;

                if (profileSegment == null)
                {
                    continue;
                }

                // Visibility is decided by the enum name. Any segment type whose name contains
                // "Actual" or "Nominal" follows the matching toggle, and any other type then
                // depends on GetPenForSegment returning a pen.
                string profileSegmentType = profileSegment.SegmentType.ToString();

                // Skip segments that shouldn't be shown.
                if (profileSegmentType.Contains("Actual") && !ShowActualProfile ||
                    profileSegmentType.Contains("Nominal") && !ShowNominalProfile)
                {
                    continue;
                }

                Pen pen = GetPenForSegment(profileSegment);

                if (pen == null)
                {
                    continue;
                }

                List<DirPoint<FilletPoint, FilletGeometry>> plotPointsOfSegment = group.ToList();
                // The polyline is filtered to the crop area by default, so parts of the profile
                // far from the fillet are not drawn when cropping is on.
                DrawPolyLine(g3, dc, plotPointsOfSegment, pen);
            }
        }

        private void DrawFillet(ThreeDGraphics g3, DrawingContext dc)
        {
            // A single point buffer is reused for each circle and cleared after that circle is
            // drawn.
            List<Point> fillet = new List<Point>();

            foreach (var profile in _SegmentFilletPointDict.Keys)
            {
                // Skip hidden profiles and the nominal profile when it is part of the actual evaluation.
                if (IsNominalPartOfActualEvaluation(profile) ||
                    profile.Equals(SegmentTypes.NominalProfile) && !ShowNominalProfile ||
                    profile.Equals(SegmentTypes.ActualProfile) && !ShowActualProfile)
                {
                    continue;
                }

                // Only the Center entry is needed here; the circle is rebuilt from it and the
                // profile's radius.
                IReadOnlyCollection<KeyValuePair<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> pointList = _SegmentFilletPointDict[profile].Where(p => p.Key == FilletPointType.Center).ToList();

                // Draw the full fillet circle around the center point.
                foreach (KeyValuePair<FilletPointType, DirPoint<FilletPoint, FilletGeometry>> entry in pointList)
                {
                    Point3D circleCenter = entry.Value.Position;
                    double radius = GetRadiusOfProfile(profile);

                    // The circle is sampled in the XY plane around the center, starting at angle
                    // 0. Each step adds the previous and current paper points as a pair, so 70
                    // steps give 140 points with shared ends.
                    Point prevPoint = g3.TransformToPaper(circleCenter + VectorTools.FromCylinder(radius, 0, 0));
                    for (int i = 1; i <= FilletResolution; i++)
                    {
                        Point curPoint = g3.TransformToPaper(circleCenter + VectorTools.FromCylinder(radius, i * TwoPiByFilletResolution, 0));

                        fillet.Add(prevPoint);
                        fillet.Add(curPoint);

                        prevPoint = curPoint;
                    }

                    // Stop if there are not at least two points to draw.
                    if (!fillet.IsMultiple())
                    {
                        return;
                    }

                    // The circle is drawn if either base check accepts the point list; the null
                    // brush draws an outline with no fill.
                    if (ShouldDrawGeometryWithPoints(fillet) ||
                        IsCharacteristicOfCurrentDataLastOfIdenticalCharacteristics())
                    {
                        dc.DrawGeometry(null, PenMagazine.GetPen(FilletCirclePen), WpfTools.CreatePolygonGeometry(false, true, fillet));
                    }

                    // Clearing here keeps points of one circle out of the next profile's circle.
                    fillet.Clear();
                }
            }
        }

        private void DrawLabelAndConnectionLine(ThreeDGraphics g3, DrawingContext dc)
        {
            // Uses the same visibility and nominal-suppression rules as DrawFillet, so the label
            // and connection line appear only on circles that are drawn.
            foreach (SegmentTypes profileSegment in _SegmentFilletPointDict.Keys)
            {
                // Skip hidden profiles and the nominal profile when it is part of the actual evaluation.
                if (IsNominalPartOfActualEvaluation(profileSegment) ||
                    profileSegment.Equals(SegmentTypes.NominalProfile) && !ShowNominalProfile ||
                    profileSegment.Equals(SegmentTypes.ActualProfile) && !ShowActualProfile)
                {
                    continue;
                }

                // Both lookups are safe, because InitializeWith...GeometryData always adds Center
                // and Inlet entries, and HasValidGeometryData rejects geometry with a null center
                // or inlet.
                DirPoint<FilletPoint, FilletGeometry> centerPoint = _SegmentFilletPointDict[profileSegment][FilletPointType.Center];
                DirPoint<FilletPoint, FilletGeometry> radiusInletPoint = _SegmentFilletPointDict[profileSegment][FilletPointType.Inlet];

                // The line runs from the center to the inlet, which is the radius the label shows.
                var plotPointsOfSegment = new List<DirPoint<FilletPoint, FilletGeometry>>() { centerPoint, radiusInletPoint }.ToList();

                Pen pen = PenMagazine.GetPen(InletCenterConnectionLinePen);

                // DrawPolyLine filters to the crop area. If either end lies outside the shrunk
                // rectangle, fewer than two points remain and no line is drawn, but the label is
                // still placed.
                DrawPolyLine(g3, dc, plotPointsOfSegment, pen);
                DrawLabelOnConnectionLine(g3, dc, profileSegment, centerPoint, radiusInletPoint);
            }
        }

        private void DrawLabelOnConnectionLine(ThreeDGraphics g3, DrawingContext dc, SegmentTypes profile, DirPoint<FilletPoint, FilletGeometry> centerPoint, DirPoint<FilletPoint, FilletGeometry> radiusInletPoint)
        {
            if (!ShowFilletLabel)
            {
                return;
            }

            // Formats the profile's radius with the label formatter settings in the current UI
            // culture.
            string radiusText = new FloatLabelDataFormatter { UseSettings = true }.FormatValue(GetRadiusOfProfile(profile), CultureInfo.CurrentCulture, null);

            FormattedText labelData = FilletLabelFontStyle.CreateFormattedText(radiusText, Size.Empty);

            // Both ends are converted to paper coordinates first, so the label midpoint is in
            // paper space.
            Point center = g3.TransformToPaper(centerPoint.Position);
            Point inlet = g3.TransformToPaper(radiusInletPoint.Position);

            // Get the place between the center and radius inlet point to place the label.
            Point labelPoint = center + 0.5 * (inlet - center);

            // calculate the size of the rounded rectangle to place the label
            double rectWidth = labelData.Width + 1;
            // One unit of padding is added to the text size. Example: a center at (10, 20) and an
            // inlet at (30, 20) put the label center at (20, 20).
            double rectHeight = labelData.Height + 1;

            // Draw the label as rounded rectangle.
            Pen pen = PenMagazine.GetPen(InletCenterConnectionLinePen);
            // The background is filled with the connection line pen's brush and has no outline, so
            // the label reads as a tag on that line.
            dc.DrawRoundedRectangle(pen.Brush, null,
                new Rect(labelPoint.X - 0.5 * rectWidth, labelPoint.Y - 0.5 * rectHeight, rectWidth, rectHeight), 0.5, 0.5);

            // Draw the text on top of the rounded rectangle.
            dc.DrawText(labelData, new Point(labelPoint.X, labelPoint.Y - 0.5 * labelData.Height));
        }

        /// <summary>
        /// Empty DirPoint entries split the sequence into separate polylines. Example: A, B, Empty,
        /// C, D draws A-B and C-D, while a lone point between two breaks is dropped.
        /// </summary>
        private void DrawPolyLine(ThreeDGraphics g3, DrawingContext dc, ICollection<DirPoint<FilletPoint, FilletGeometry>> plotPoints, Pen pen, bool filter = true)
        {
            // At least two points are needed for any line.
            if (plotPoints == null || !plotPoints.IsMultiple())
            {
                return;
            }

            var pointsToDraw = new List<Point>(plotPoints.Count);

            // Filtering removes points outside the crop rectangle but keeps Empty markers, so the
            // points that remain on each side of a removed run are joined directly.
            IEnumerable<DirPoint<FilletPoint, FilletGeometry>> filteredPoints = plotPoints;
            if (filter)
            {
                filteredPoints = FilterToCropArea(plotPoints);
            }

            foreach (var plotPoint in filteredPoints)
            {
                if (plotPoint == DirPoint<FilletPoint, FilletGeometry>.Empty)
                {
                    // A transparent brush means the pen is effectively hidden, so no geometry is
                    // emitted.
                    if (pointsToDraw.IsMultiple() && !pen.Brush.IsTransparentBrush())
                    {
                        dc.DrawPolygonAsConnectedLines(pen, pointsToDraw);
                    }

                    pointsToDraw.Clear();
                    continue;
                }

                Point p = g3.TransformToPaper(plotPoint.Position);

                pointsToDraw.Add(p);
            }

            // Flushes the last run, which is not followed by an Empty marker.
            if (pointsToDraw.IsMultiple() && !pen.Brush.IsTransparentBrush())
            {
                dc.DrawPolygonAsConnectedLines(pen, pointsToDraw);
            }
        }

        private void DrawFilletSpecialPoints(ThreeDGraphics g3, DrawingContext dc)
        {
            foreach (KeyValuePair<SegmentTypes, Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>> profile in _SegmentFilletPointDict)
            {
                SegmentTypes profileSegmentType = profile.Key;

                // Skips hidden profiles, and the nominal profile while the actual one supersedes
                // it.
                if (!IsFilletSpecialPoint(profileSegmentType))
                {
                    continue;
                }

                foreach (KeyValuePair<FilletPointType, DirPoint<FilletPoint, FilletGeometry>> point in profile.Value)
                {
                    FilletPointType type = point.Key;

                    // Center markers follow ShowFillet, and inlet and outlet markers follow
                    // ShowCurvePoints.
                    if (!IsDrawableSpecialPoint(type))
                    {
                        continue;
                    }

                    Pen pen = GetPenForFilletSpecialPoints(profileSegmentType, type);
                    Peak peak = GetPeakForFilletSpecialPoints(profileSegmentType, type);

                    // A marker needs both a pen and a peak; either one missing skips the point
                    // without error.
                    if (peak != null && pen != null)
                    {
                        // Special points are not filtered to the crop area; only the paper clip in
                        // DrawPlot limits them.
                        DrawPoints(g3, dc, new List<DirPoint<FilletPoint, FilletGeometry>>() { point.Value }, peak, pen);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one peak per point at its paper position; it does nothing for a null or empty
        /// collection.
        /// </summary>
        private void DrawPoints(ThreeDGraphics g3, DrawingContext dc, ICollection<DirPoint<FilletPoint, FilletGeometry>> plotPoints, Peak peak, Pen pen)
        {
            if (plotPoints == null || plotPoints.IsEmpty())
            {
                return;
            }

            foreach (var plotPoint in plotPoints)
            {
                Point pt = g3.TransformToPaper(plotPoint.Position);

                peak.DrawPeak(pen, dc, pt);
            }
        }

        /// <summary>
        /// Generates the page positions for the special points of the visible profiles.
        /// </summary>
        /// <param name="g3">The transformation object between plot coordinates and measuring coordinates.</param>
        private void GeneratePagePositions(ThreeDGraphics g3)
        {
            var dirPoints = new List<DirPoint<FilletPoint, FilletGeometry>>();
            // Only visible profiles contribute. All three point types are included, whatever
            // ShowFillet and ShowCurvePoints are set to.
            foreach (var segmentType in _SegmentFilletPointDict.Keys.Where(k =>
                k.Equals(SegmentTypes.ActualProfile) && ShowActualProfile ||
                k.Equals(SegmentTypes.NominalProfile) && ShowNominalProfile))
            {
                // The nominal points are left out when the actual profile is also shown and valid,
                // matching what is drawn.
                if (IsNominalPartOfActualEvaluation(segmentType))
                {
                    continue;
                }

                Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>.KeyCollection commonCharacteristics = _SegmentFilletPointDict[segmentType].Keys;
                dirPoints.AddRange(commonCharacteristics.Select(filletPointType => _SegmentFilletPointDict[segmentType][filletPointType]));
            }

            // Passes the collected points to the base overload together with a false flag.
            GeneratePagePositions(g3, dirPoints.ToArray(), false);
        }

        /// <summary>
        /// Calculates the extents of the special fillet points including the fillet circles.
        /// </summary>
        /// <returns>Minimum and maximum coordinates</returns>
        private MinimumMaximumPoints GetCroppedProjectionRectDimensions()
        {
            // Rebuilds the dictionary from the current data before measuring it.
            if (!InitializeFilletSpecialInfo())
            {
                return MinimumMaximumPoints.Empty;
            }

            // Each minimum is seeded with double.MaxValue and each maximum with double.MinValue,
            // so the first point processed replaces them.
            MinimumMaximumPoints minMaxPoints = new MinimumMaximumPoints(double.MaxValue, double.MinValue,
                double.MaxValue, double.MinValue,
                double.MaxValue, double.MinValue);

            // Both profiles count, whatever their visibility, so toggling a profile does not move
            // the crop.
            foreach (var profile in _SegmentFilletPointDict)
            {
                double radius = GetRadiusOfProfile(profile.Key);

                foreach (var point in profile.Value.Select(v => v))
                {
                    // Inlet and outlet contribute their own position, while a center contributes a
                    // box of ±radius. Example: center (0,0) with radius 5, inlet (5,0) and outlet
                    // (0,5) give X and Y ranges of -5..5.
                    var minX = point.Key != FilletPointType.Center ? point.Value.Position.X : point.Value.Position.X - radius;
                    var maxX = point.Key != FilletPointType.Center ? point.Value.Position.X : point.Value.Position.X + radius;
                    var minY = point.Key != FilletPointType.Center ? point.Value.Position.Y : point.Value.Position.Y - radius;
                    var maxY = point.Key != FilletPointType.Center ? point.Value.Position.Y : point.Value.Position.Y + radius;
                    var minZ = point.Key != FilletPointType.Center ? point.Value.Position.Z : point.Value.Position.Z - radius;
                    var maxZ = point.Key != FilletPointType.Center ? point.Value.Position.Z : point.Value.Position.Z + radius;

                    // Taking the min and max of each pair keeps the bounds correct even if a
                    // radius is negative.
                    minMaxPoints.MinimumX = Math.Min(minMaxPoints.MinimumX, Math.Min(minX, maxX));
                    minMaxPoints.MaximumX = Math.Max(minMaxPoints.MaximumX, Math.Max(minX, maxX));
                    minMaxPoints.MinimumY = Math.Min(minMaxPoints.MinimumY, Math.Min(minY, maxY));
                    minMaxPoints.MaximumY = Math.Max(minMaxPoints.MaximumY, Math.Max(minY, maxY));
                    minMaxPoints.MinimumZ = Math.Min(minMaxPoints.MinimumZ, Math.Min(minZ, maxZ));
                    minMaxPoints.MaximumZ = Math.Max(minMaxPoints.MaximumZ, Math.Max(minZ, maxZ));
                }
            }

            return minMaxPoints;
        }

        /// <summary>
        /// Filters the plot list to the crop area if the plot is cropped by filtering out items outside of the crop area.
        /// </summary>
        /// <param name="plotPoints">Plot points</param>
        /// <returns>Plot points or filtered plot points</returns>
        private IEnumerable<DirPoint<FilletPoint, FilletGeometry>> FilterToCropArea(IEnumerable<DirPoint<FilletPoint, FilletGeometry>> plotPoints)
        {
            // Without cropping, the input sequence is returned unchanged.
            if (!CropFilletPlot)
            {
                return plotPoints;
            }

            Rect projectionRect = ProjectionRect;

            // Shrinks the crop rectangle by a twentieth of its size on each side. Example: 100 ×
            // 50 becomes 90 × 45, so lines stop a little before the plot border.
            projectionRect.Inflate(-(ProjectionRect.Width / 20), -(ProjectionRect.Height / 20));

            // Empty markers are always kept, so DrawPolyLine still sees the breaks; only X and Y
            // are tested against the rectangle.
            List<DirPoint<FilletPoint, FilletGeometry>> pointsInRect = plotPoints.Where(dirPt => dirPt.Equals(DirPoint<FilletPoint, FilletGeometry>.Empty) || projectionRect.Contains(new Point(dirPt.Position.X, dirPt.Position.Y))).ToList();

            return pointsInRect;
        }

        /// <summary>
        /// Returns the stored radius for a profile type, or 0 for any other segment type.
        /// </summary>
        private double GetRadiusOfProfile(SegmentTypes profile)
        {
            switch (profile)
            {
                case SegmentTypes.NominalProfile:
                    return _NominalRadiusValue;

                case SegmentTypes.ActualProfile:
                    return _ActualRadiusValue;
            }

            return 0;
        }

        /// <summary>
        /// Checks if the point object should be drawn, depending on the specified option for showing curve points.
        /// </summary>
        /// <param name="pointType">Type of fillet point</param>
        /// <returns>Drawable point</returns>
        private bool IsDrawableSpecialPoint(FilletPointType pointType)
        {
            // Example: with ShowFillet on and ShowCurvePoints off, only Center is drawn; with both
            // off, no markers are drawn.
            return (ShowFillet && pointType == FilletPointType.Center) || (ShowCurvePoints && (pointType == FilletPointType.Inlet || pointType == FilletPointType.Outlet));
        }

        /// <summary>
        /// Checks if the special points of the segment profile should be drawn.
        /// </summary>
        /// <param name="segment">Profile segment</param>
        /// <returns>Special points of the profile are drawn</returns>
        private bool IsFilletSpecialPoint(SegmentTypes segment)
        {
            // A hidden profile is rejected at once; segment types other than the two profiles pass
            // through to the check below.
            switch (segment)
            {
                case SegmentTypes.ActualProfile:
                    if (!ShowActualProfile)
                    {
                        return false;
                    }
                    break;

                case SegmentTypes.NominalProfile:
                    if (!ShowNominalProfile)
                    {
                        return false;
                    }
                    break;

                default:
                    break;
            }

            // A visible profile is still rejected when it is the nominal one and the actual
            // profile supersedes it.
            return !IsNominalPartOfActualEvaluation(segment);
        }

        private bool IsNominalPartOfActualEvaluation(SegmentTypes segmentType)
        {
            // True only for the nominal profile while both profiles are shown and the actual
            // geometry is valid. In that case the nominal markers, circle, label and page
            // positions are suppressed, but its polyline is still drawn.
            return segmentType == SegmentTypes.NominalProfile && ShowNominalProfile && _HasValidActualGeometry && ShowActualProfile;
        }

        /// <summary>
        /// This method will fill all special fillet points with a value.
        /// </summary>
        private bool InitializeFilletSpecialInfo()
        {
            // Missing data gives an empty FilletGeometry, which fails the validity check and
            // leaves the dictionary empty.
            var filletNominalGeometry = Data?.CurrentData?.Formplot.Data?.Nominal ?? new FilletGeometry();
            var filletActualGeometry = Data?.CurrentData?.Formplot.Data?.Actual ?? new FilletGeometry();

            _HasValidNominalGeometry = HasValidGeometryData(filletNominalGeometry);
            _HasValidActualGeometry = HasValidGeometryData(filletActualGeometry);

            // Clearing is required before the Add calls below, which would otherwise fail on keys
            // that already exist.
            _SegmentFilletPointDict.Clear();

            // Nominal is added before actual. A profile whose geometry is invalid gets no entry,
            // and its radius keeps its last value.
            if (_HasValidNominalGeometry)
            {
                InitializeWithNominalGeometryData(filletNominalGeometry);
            }

            if (_HasValidActualGeometry)
            {
                InitializeWithActualGeometryData(filletActualGeometry);
            }

            // The method always returns true, so callers checking the result continue even when
            // neither geometry is valid.
            return true;
        }

        /// <summary>
        /// Checks if the current fillet geometry is valid.
        /// </summary>
        private static bool HasValidGeometryData(FilletGeometry geometry)
        {
            // Requires a circle center, an inlet and an outlet; the radius is not checked, so 0 or
            // a negative value passes.
            return geometry?.Circle?.Center != null && geometry.Inlet != null && geometry.Outlet != null;
        }

        /// <summary>
        /// Initializes the radius and the points of the fillet and adds it to the dictionary.
        /// </summary>
        private void InitializeWithActualGeometryData(FilletGeometry filletActualGeometry)
        {
            // Stores the radius that DrawFillet, the label and the crop extents use for the actual
            // profile.
            _ActualRadiusValue = filletActualGeometry.Circle.Radius;

            _SegmentFilletPointDict.Add(
                SegmentTypes.ActualProfile,
                new Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>()
                {
                    { FilletPointType.Inlet, CreatePlotPoint(filletActualGeometry.Inlet) },
                    { FilletPointType.Outlet, CreatePlotPoint(filletActualGeometry.Outlet) },
                    { FilletPointType.Center, CreatePlotPoint(filletActualGeometry.Circle.Center) }
                }
            );
        }

        /// <summary>
        /// Initializes the radius and the points of the nominal profile.
        /// </summary>
        private void InitializeWithNominalGeometryData(FilletGeometry filletNominalGeometry)
        {
            // Stores the nominal radius in the same way, before the nominal points are added.
            _NominalRadiusValue = filletNominalGeometry.Circle.Radius;

            _SegmentFilletPointDict.Add(
                SegmentTypes.NominalProfile,
                new Dictionary<FilletPointType, DirPoint<FilletPoint, FilletGeometry>>
                {
                    { FilletPointType.Inlet, CreatePlotPoint(filletNominalGeometry.Inlet) },
                    { FilletPointType.Outlet, CreatePlotPoint(filletNominalGeometry.Outlet) },
                    { FilletPointType.Center, CreatePlotPoint(filletNominalGeometry.Circle.Center) }
                }
            );
        }

        /// <summary>
        /// Adjusts the value by the axis scaling and transforms it with the plot point transformation matrix.
        /// </summary>
        private DirPoint<FilletPoint, FilletGeometry> CreatePlotPoint(FilletPoint point)
        {
            // A null point becomes DirPoint.Empty, the marker DrawPolyLine treats as a break.
            if (point == null)
            {
                return DirPoint<FilletPoint, FilletGeometry>.Empty;
            }

            // The position, direction and deviation are copied into a new FilletPoint, so the
            // DirPoint wraps that new instance and not the one from the data.
            FilletPoint filletPoint = new FilletPoint(
                new Vector(point.Position.X, point.Position.Y, point.Position.Z),
                new Vector(point.Direction.X, point.Direction.Y, point.Direction.Z),
                point.Deviation);

            // The direction is divided by the axis scaling so it stays perpendicular after the
            // position is scaled. Example: (1,1,0) with X scaling 2 and Y scaling 1 becomes
            // (0.5,1,0), which normalizes to about (0.447,0.894,0).
            Vector3D direction = filletPoint.Direction.ToVector3D().ScaleVector(1 / XAxisScaling, 1 / YAxisScaling, 1 / ZAxisScaling);
            // A zero-length direction is not normalized, because normalizing it would produce NaN
            // components.
            if (!direction.Length.IsEqualTo(0, 1e-12))
            {
                direction.Normalize();
            }

            Matrix3D matrix = CreatePlotPointTransformationMatrix();
            Vector3D normal = matrix.Transform(direction);
            // The Z component is dropped, so the normal lies in the paper plane.
            normal = new Vector3D(normal.X, normal.Y, 0);

            // The position is scaled about BaryCentre and then passed through the same matrix as
            // the direction, so the point and its normal stay consistent.
            Point3D position = matrix.Transform(filletPoint.Position.ToPoint3D().ScalePoint(BaryCentre, XAxisScaling, YAxisScaling, ZAxisScaling));

            // The deviation also feeds the tolerance usage and the point type that the base
            // styling uses.
            return new DirPoint<FilletPoint, FilletGeometry>(position, normal, filletPoint, filletPoint.Deviation, GetToleranceUsage(filletPoint, filletPoint.Deviation), GetDirPointType(filletPoint, filletPoint.Deviation));
        }

        /// <summary>
        /// Key selector for grouping profile points; a point without a value or segment yields
        /// null, which the caller skips.
        /// </summary>
        private static Segment GetSegmentFromDirPoint(DirPoint<FilletPoint, FilletGeometry> dirPt) => dirPt.Value?.Segment;

        /// <summary>
        /// Overriden serialization.
        /// </summary>
        /// <param name="node">XML item node.</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // These element names must match the case labels in Deserialize.
            node.WriteBooleanElement("ShowNominalProfile", ShowNominalProfile);
            node.WriteBooleanElement("ShowActualProfile", ShowActualProfile);
            node.WriteBooleanElement("CropFilletPlot", CropFilletPlot);
            node.WriteBooleanElement("ShowCurvePoints", ShowCurvePoints);
            node.WriteBooleanElement("ShowFillet", ShowFillet);
            node.WriteBooleanElement("ShowFilletLabel", ShowFilletLabel);

            // The font style is written inside its own child node, which Deserialize reads under
            // the "FilletLabelFontStyle" case.
            node.PushNode("FilletLabelFontStyle");
            FilletLabelFontStyle.Serialize(node);
            node.PopNode();
        }

        /// <summary>
        /// Deserializes an XML stream.
        /// </summary>
        /// <param name="node">XML item node.</param>
        /// <returns>Boolean value if stream could be deserialize or not.</returns>
        public override bool Deserialize(IReadableNode node)
        {
            // The base gets the first chance at each node; only names it does not consume reach
            // the cases below.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "ShowNominalProfile":
                    // Values are assigned through the properties, so each one goes through Set.
                    // Loading CropFilletPlot can therefore clear the projection cache.
                    ShowNominalProfile = node.ReadBooleanElement();
                    return true;

                case "ShowCurvePoints":
                    ShowCurvePoints = node.ReadBooleanElement();
                    return true;

                case "ShowActualProfile":
                    ShowActualProfile = node.ReadBooleanElement();
                    return true;

                case "CropFilletPlot":
                    CropFilletPlot = node.ReadBooleanElement();
                    return true;

                case "ShowFillet":
                    ShowFillet = node.ReadBooleanElement();
                    return true;

                case "ShowFilletLabel":
                    ShowFilletLabel = node.ReadBooleanElement();
                    return true;

                case "FilletLabelFontStyle":
                    FilletLabelFontStyle = FontStyle.Deserialize(node);
                    return true;

                default:
                    // Unknown names return false, which tells the caller this element did not
                    // handle the node.
                    return false;
            }
        }

        /// <summary>
        /// Overload to set the location of origin to the old standard to prevent inconsistent datasource properties.
        /// </summary>
        /// <param name="version">Version of the element when it was saved</param>
        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);

            // Runs after the base has restored saved values, so any stored origin is overridden
            // with Standard.
            LocationOfOrigin = LocationOfOrigin.Standard;
        }

        /// <summary>
        /// Overriden method to display the new added properties for this element.
        /// </summary>
        /// <param name="propertyDescriptors">Descriptors with this object's properties.</param>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // Positions count up from 100: the three flags take 100 to 102, the five groups 103 to
            // 107, and CropFilletPlot gets 109 through the pre-increment.
            int index = 100;
            propertyDescriptors["ShowNominalProfile"].EditorProperties.Position = index++;
            propertyDescriptors["ShowActualProfile"].EditorProperties.Position = index++;
            propertyDescriptors["ShowFillet"].EditorProperties.Position = index++;

            // Pen visibility in the grid follows the current flags; the center peak, connection
            // line and circle pens are tied to ShowFillet.
            PenMagazine.SetVisibility(NominalProfilePen, ShowNominalProfile);
            PenMagazine.SetVisibility(ActualProfilePen, ShowActualProfile);
            PenMagazine.SetVisibility(FilletCenterPointPen, ShowFillet);
            PenMagazine.SetVisibility(FilletCenterPeak, ShowFillet);
            PenMagazine.SetVisibility(InletCenterConnectionLinePen, ShowFillet);
            PenMagazine.SetVisibility(FilletCirclePen, ShowFillet);

            // The group order here sets the grid order: nominal, actual, fillet, label, curve
            // points.
            CreateProfileGroup(propertyDescriptors, FilletGeometryType.Nominal, index++);
            CreateProfileGroup(propertyDescriptors, FilletGeometryType.Actual, index++);
            CreateFilletGroup(propertyDescriptors, index++);
            CreateFilletLabelGroup(propertyDescriptors, index++);
            CreateCurvePointGroup(propertyDescriptors, index++);

            propertyDescriptors["CropFilletPlot"].EditorProperties.Position = ++index;

            // remove extreme points, scaling and location of origin
            propertyDescriptors.Remove("XAxisScaling");
            // These settings are fixed for this plot, since the origin is forced to Standard and
            // the scaling properties are removed from the grid.
            propertyDescriptors.Remove("YAxisScaling");
            propertyDescriptors.Remove("ZAxisScaling");
            propertyDescriptors.Remove("ZAxisScaling");
            propertyDescriptors.Remove("LocationOfOrigin");
            propertyDescriptors.Remove("ShowExtremePoints");

            // hide inherited properties that are not used for fillet plot
            propertyDescriptors[PeakGroup].IsVisible = false;
            // These inherited groups and properties have no effect on how this element draws, so
            // they are hidden instead of removed.
            propertyDescriptors[ColoredVisualizationGroup].IsVisible = false;
            propertyDescriptors[ConnectionLineColorSchemeGroup].IsVisible = false;
            propertyDescriptors[ConnectionLineGroup].IsVisible = false;
            propertyDescriptors["ErrorScaling"].IsVisible = false;
            propertyDescriptors["FormplotScale"].IsVisible = false;
            propertyDescriptors["InfoTable"].IsVisible = false;
            propertyDescriptors["Filter"].IsVisible = false;
            propertyDescriptors["SegmentSelection"].IsVisible = false;
            propertyDescriptors["ToleranceVisible"].IsVisible = false;
            propertyDescriptors["NominalLineVisible"].IsVisible = false;
            propertyDescriptors[ExtremePointsGroup].IsVisible = false;
        }

        /// <summary>
        /// Adds a group that pairs a profile's visibility flag with its pen. GroupProperty links
        /// the group to that flag, and the two profiles use distinct descriptor names.
        /// </summary>
        private void CreateProfileGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, FilletGeometryType geometry, int index)
        {
            if (geometry == FilletGeometryType.Nominal)
            {
                // Shows the nominal flag together with "PenMagazine.NominalProfilePen", the path
                // of the pen created in InitializePenMagazine.
                var result = new PropertyDescriptor("Nominal_Profile_Group")
                {
                    Name = ResourceHelper.Get<FilletPlotElement>("Prop.ShowNominalProfile"),
                    Description = ResourceHelper.Get<FilletPlotElement>("ShowNominalProfile"),
                    Category = _ProfileCategory,
                    EditorProperties = new CompositeEditorPropertyAttribute("ShowNominalProfile", "PenMagazine.NominalProfilePen")
                    {
                        Position = index,
                        GroupProperty = "ShowNominalProfile",
                        CollapseChildrenByDefault = false,
                        SortChildren = false
                    }
                };

                propertyDescriptors.Add(result);
            }
            else
            {
                // Same layout for the actual profile, bound to "PenMagazine.ActualProfilePen".
                var result = new PropertyDescriptor("Actual_Profile_Group")
                {
                    Name = ResourceHelper.Get<FilletPlotElement>("Prop.ShowActualProfile"),
                    Description = ResourceHelper.Get<FilletPlotElement>("ShowActualProfile"),
                    Category = _ProfileCategory,
                    EditorProperties = new CompositeEditorPropertyAttribute("ShowActualProfile", "PenMagazine.ActualProfilePen")
                    {
                        Position = index,
                        GroupProperty = "ShowActualProfile",
                        CollapseChildrenByDefault = false,
                        SortChildren = false
                    }
                };

                propertyDescriptors.Add(result);
            }
        }

        private void CreateCurvePointGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int index)
        {
            // Each peak descriptor edits a peak and its pen together through a
            // PeakPropertyViewModel, and is visible only while ShowCurvePoints is set.
            var radiusInletPointPeak = new PropertyDescriptor("RadiusInletPointPeak_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.RadiusInletPointPeak"),
                Description = ResourceHelper.Get<FilletPlotElement>("RadiusInletPointPeakPen"),
                Category = _ProfileCategory,
                IsVisible = ShowCurvePoints,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.RadiusInletPointPeak", "PenMagazine.RadiusInletPoint") { EntryType = EditorPropertyEntryType.NoValue, PresenterType = typeof(PeakPropertyViewModel) }
            };

            propertyDescriptors.Add(radiusInletPointPeak);

            var radiusOutletPointPeak = new PropertyDescriptor("RadiusOutletPointPeak_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.RadiusOutletPointPeak"),
                Description = ResourceHelper.Get<FilletPlotElement>("RadiusOutletPointPeakPen"),
                Category = _ProfileCategory,
                IsVisible = ShowCurvePoints,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.RadiusOutletPointPeak", "PenMagazine.RadiusOutletPoint") { EntryType = EditorPropertyEntryType.NoValue, PresenterType = typeof(PeakPropertyViewModel) }
            };

            propertyDescriptors.Add(radiusOutletPointPeak);

            // The parent group lists its children by their PropertyName, so the group is tied to
            // the two peak descriptors added above.
            var curvePointGroup = new PropertyDescriptor("Point_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.ShowCurvePoints"),
                Description = ResourceHelper.Get<FilletPlotElement>("ShowCurvePoints"),
                Category = _ProfileCategory,

                EditorProperties = new CompositeEditorPropertyAttribute("ShowCurvePoints", radiusInletPointPeak.PropertyName, radiusOutletPointPeak.PropertyName)
                {
                    Position = index,
                    CollapseChildrenByDefault = false,
                    GroupProperty = "ShowCurvePoints",
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(curvePointGroup);
        }

        private void CreateFilletGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int index)
        {
            // The center peak editor is visible only while ShowFillet is set, matching when
            // DrawFilletSpecialPoints draws center markers.
            var filletCenterPointPeak = new PropertyDescriptor("FilletCenterPointPeak_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.FilletCenterPointPeak"),
                Description = ResourceHelper.Get<FilletPlotElement>("FilletCenterPointPeakPen"),
                Category = _ProfileCategory,
                IsVisible = ShowFillet,
                EditorProperties = new CompositeEditorPropertyAttribute("PenMagazine.FilletCenterPeak", "PenMagazine.FilletCenterPointPen") { EntryType = EditorPropertyEntryType.NoValue, PresenterType = typeof(PeakPropertyViewModel) }
            };

            propertyDescriptors.Add(filletCenterPointPeak);

            // Groups the center peak, the connection line pen and the circle pen under the
            // ShowFillet toggle, since all three are drawn only when it is on.
            var filletPointGroup = new PropertyDescriptor("Fillet_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.Fillet_Group"),
                Description = ResourceHelper.Get<FilletPlotElement>("ShowFillet_Group"),
                Category = _ProfileCategory,

                EditorProperties = new CompositeEditorPropertyAttribute("ShowFillet", filletCenterPointPeak.PropertyName, "PenMagazine.InletCenterConnectionLinePen", "PenMagazine.FilletCirclePen")
                {
                    Position = index,
                    GroupProperty = "ShowFillet",
                    CollapseChildrenByDefault = false,
                    SortChildren = false
                }
            };

            propertyDescriptors.Add(filletPointGroup);
        }

        private void CreateFilletLabelGroup(DescriptorCollection<PropertyDescriptor> propertyDescriptors, int index)
        {
            // Visible only while ShowFillet is set, because DrawPlot draws the label only inside
            // the ShowFillet branch.
            var filletLabel = new PropertyDescriptor("FilletLabel_Group")
            {
                Name = ResourceHelper.Get<FilletPlotElement>("Prop.ShowFilletLabel"),
                Description = ResourceHelper.Get<FilletPlotElement>("ShowFilletLabel"),
                Category = _ProfileCategory,
                IsVisible = ShowFillet,
                EditorProperties = new CompositeEditorPropertyAttribute("ShowFilletLabel", "FilletLabelFontStyle")
                {
                    Position = index,
                    GroupProperty = "ShowFilletLabel",
                    CollapseChildrenByDefault = false,
                    SortChildren = false
                }
            };
            propertyDescriptors.Add(filletLabel);
        }

        /// <summary>
        /// Gives the tooltip provider the element's dictionary and radii as they stand after the
        /// last InitializeFilletSpecialInfo call, so the tooltip reflects the last draw or crop
        /// computation.
        /// </summary>
        internal static FilletPlotTooltipData CreateTooltipData(FilletPlotElement element) => new FilletPlotTooltipData()
        {
            SegmentFilletPointDict = element._SegmentFilletPointDict,
            NominalRadiusValue = element._NominalRadiusValue,
            ActualRadiusValue = element._ActualRadiusValue,
        };

        #endregion Methods
    }
}
