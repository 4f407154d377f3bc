/*
 * Wraps a form plot in an enlarged detail view, with zoom, a mini map thumbnail, a properties
 * panel and PDF export. ApplyContext must run first: it builds the detail Model from the element,
 * sizes the available page area and looks for a per-type detail report file. When that file exists
 * and the model qualifies, Initialize loads the report in the background and exposes its first
 * page and first form plot. UpdateDetailFormplot then refreshes the target plot, resolves its
 * runtime modifier and can render the thumbnail. Export goes through a save dialog message, whose
 * callback writes the PDF and reports the result through further dialog messages.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.NGPS.TooltipHighlightingService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.Report.Printing;
using Zenlelio.WELVIREL.PiWeb.Report.Printing.Export;



namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
    public class PlotDetailViewModel : ViewModelBase, IRuntimeModifier
    {
        #region Fields

        /// <summary>
        /// Resolves the runtime modifier for the detail report's target plot in
        /// UpdateDetailFormplot.
        /// </summary>
        private readonly IRuntimeModifierProvider _RuntimeModifierProvider;
        private ITooltipHighlightingService _TooltipHighlightingService;
        private ITooltipProviderFactory _TooltipProviderFactory;

        /// <summary>
        /// Full path of the per-type report file, built in ApplyContext and read by
        /// LoadFormplotDetailReport.
        /// </summary>
        private string _DetailReportPath;
        /// <summary>
        /// Stays false when loading returns false early, so a later Initialize call tries again;
        /// set after a successful load or after an exception.
        /// </summary>
        private bool _IsInitialized;
        private bool _ShowMiniMap;
        private bool _ShowPlotProperties;
        /// <summary>
        /// Loaded report owned by this view model and disposed in Cleanup.
        /// </summary>
        private Report _Report;
        private Page _Page;

        /// <summary>
        /// Messenger passed to ApplyContext; when it is null the MessengerInstance property falls
        /// back to the base one.
        /// </summary>
        private IMessenger _MessengerInstance;
        private ImageSource _MiniMapThumbnail;
        private Rect _SelectionRect;

        private FormplotBaseViewModel _BasePlotViewModel;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Model stays null until ApplyContext, so Zoom and the page-size properties must not be
        /// read before that call.
        /// </summary>
        public PlotDetailViewModel(IRuntimeModifierProvider runtimeModifierProvider)
        {
            _RuntimeModifierProvider = runtimeModifierProvider ?? throw new ArgumentNullException(nameof(runtimeModifierProvider));
            SelectionRect = new Rect(0, 0, 0, 0);
            ShowMiniMap = false;
            ShowPlotProperties = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each read of a command property returns a new RelayCommand instance.
        /// </summary>
        public ICommand ExportAsPdfCommand => new RelayCommand(ExecuteExportAsPdf, false);

        public ICommand ShowMiniMapCommand => new RelayCommand(() => ShowMiniMap = !ShowMiniMap);

        public ICommand ShowPlotPropertiesCommand => new RelayCommand(() => ShowPlotProperties = !ShowPlotProperties);

        protected IMessenger MessengerInstance => _MessengerInstance ?? base.MessengerInstance;

        public FormplotDetailModel Model
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed once in ApplyContext; LoadFormplotDetailReport refuses to load while it is
        /// false.
        /// </summary>
        public bool HasDetailedView
        {
            get;
            private set;
        }

        /// <summary>
        /// Page, created during the report initialization.
        /// </summary>
        public Page Page
        {
            get => _Page;
            set => Set(ref _Page, value);
        }

        public FormplotBaseViewModel BasePlotViewModel
        {
            get => _BasePlotViewModel;
            set => Set(ref _BasePlotViewModel, value);
        }

        /// <summary>
        /// Flag, is set to true, when the report is initialized
        /// </summary>
        public bool IsInitialized
        {
            get => _IsInitialized;
            protected set => Set(ref _IsInitialized, value);
        }

        /// <summary>
        /// Setting a value equal within the IsEqualTo tolerance does nothing; otherwise pinned and
        /// visible tooltips are cleared before the model's zoom changes.
        /// </summary>
        public double Zoom
        {
            get => Model.Zoom;
            set
            {
                if (!value.IsEqualTo(Zoom))
                {
                    TooltipService?.RemoveAllPinnedTooltips();
                    TooltipService?.HideTooltip();

                    Model.Zoom = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Indicator, if the mini map is visible
        /// </summary>
        public bool ShowMiniMap
        {
            get => _ShowMiniMap;
            set => Set(ref _ShowMiniMap, value);
        }

        /// <summary>
        /// Page width that is available for the detail plot on the screen. This is based on global factors like the screen resolution. 
        /// </summary>
        public UnitValue AvailableReportPageWidth
        {
            get => Model.AvailableReportPageWidth;
            set => Model.AvailableReportPageWidth = value;
        }

        /// <summary>
        /// Page height that is available for the detail plot on the screen. This is based on global factors like the screen resolution. 
        /// </summary>
        public UnitValue AvailableReportPageHeight
        {
            get => Model.AvailableReportPageHeight;
            set => Model.AvailableReportPageHeight = value;
        }

        public double MaximumZoom => Model.MaximumZoom;

        public double MinimumZoom => Model.MinimumZoom;

        public ITooltipService TooltipService { get; set; }
        public ITooltipHighlightingService TooltipHighlightingService
        {
            get => _TooltipHighlightingService;
            private set => Set(ref _TooltipHighlightingService, value);
        }

        public ITooltipProviderFactory TooltipProviderFactory
        {
            get => _TooltipProviderFactory;
            private set => Set(ref _TooltipProviderFactory, value);
        }

        public ImageSource MiniMapThumbnail
        {
            get => _MiniMapThumbnail;
            set => Set(ref _MiniMapThumbnail, value);
        }


        public Rect SelectionRect
        {
            get => _SelectionRect;
            set => Set(ref _SelectionRect, value);
        }

        /// <summary>
        /// Indicator, if the plot properties are visible
        /// </summary>
        public bool ShowPlotProperties
        {
            get => _ShowPlotProperties;
            set => Set(ref _ShowPlotProperties, value);
        }


        public IMessenger Messenger => MessengerInstance;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs as fire-and-forget from ApplyContext, so callers continue before the report is
        /// loaded.
        /// </summary>
        private async void Initialize()
        {
            if (_IsInitialized)
            {
                return;
            }

            try
            {
                // Loading runs on a thread-pool task; a null context or service container makes
                // the task throw, and that exception surfaces at the await and ends in the catch
                // below.
                if (!await Task.Run(() => LoadFormplotDetailReport(Model.SourceFormplot.Page?.Report.Context, Model.SourceFormplot.Page?.Report.ServiceContainer)))
                {
                    return;
                }

                Model.TargetReport = _Report;

                // Takes the first FormplotBase found in the page content as the target; it is null
                // when the page holds none.
                var targetFormplot = _Page.Content.FindAll<FormplotBase>(false, true).FirstOrDefault();
                Model.TargetFormplot = targetFormplot;
            }
            catch (Exception)
            {
            }
            // Reached after a successful load or after an exception, so Page is announced and the
            // flag set in both cases.
            RaisePropertyChanged(nameof(Page));
            _IsInitialized = true;
        }

        /// <summary>
        /// Returns false when no detail view is allowed or the loaded report has no pages; on
        /// success Page holds the first page.
        /// </summary>
        private bool LoadFormplotDetailReport(ReportContext context, Zenlelio.WELVIREL.PiWeb.Common.Components.IContainer serviceContainer)
        {
            if (!HasDetailedView)
            {
                return false;
            }

            // Assigned to the fields rather than the private setters, so no change notification is
            // raised for these two services.
            _TooltipHighlightingService = context.TooltipHighlightingService;
            _TooltipProviderFactory = serviceContainer.GetInstance<ITooltipProviderFactory>();

            _Report = Report.LoadFrom(context, _DetailReportPath);

            // Remove Inspection Plan, to not spoiler the recommended plan by the detail plot view.
            _Report.InspectionPlanService.InspectionPlanModel.Disconnect();

            // An empty report leaves _Report loaded but Page unset.
            if (_Report.Pages.IsEmpty())
            {
                return false;
            }

            Page = _Report.Pages[0];

            // Only for square paper: the available width takes the available height's value, so
            // with the sample sizes from ApplyContext both become about 161.7 mm.
            if (Page.PaperSize.AsMm.Width.IsEqualTo(Page.PaperSize.AsMm.Height))
            {
                // Set page height to width of page, this allows the detail plot to use the available width instead of height
                AvailableReportPageWidth = AvailableReportPageHeight;
            }

            return true;
        }

        /// <summary>
        /// Does nothing until a page is loaded or after it is disposed; pass true to also rebuild
        /// the mini map thumbnail.
        /// </summary>
        public void UpdateDetailFormplot(bool createPreview)
        {
            if (_Page == null || _Page.IsDisposed)
            {
                return;
            }

            Model.UpdateTargetPlot();

            // Modifier lookup happens only for plot types carrying RuntimeModifierAttribute,
            // inherited attributes included; otherwise BasePlotViewModel keeps its previous value.
            if (Model.TargetFormplot != null
            && Attribute.IsDefined(Model.TargetFormplot.GetType(), typeof(RuntimeModifierAttribute), true))
            {
                var baseModifier = _RuntimeModifierProvider.GetRuntimeModifier(Model.TargetFormplot, MessengerInstance);
                // A modifier that is not a FormplotBaseViewModel yields null here.
                BasePlotViewModel = baseModifier as FormplotBaseViewModel;
            }

            if (createPreview)
            {
                CreatePreview();
            }
        }

        /// <summary>
        /// Cleans up the references in this view model.
        /// </summary>
        public override void Cleanup()
        {
            // Disposes the loaded report before base cleanup; Page still refers to one of its
            // pages afterwards.
            _Report?.Dispose();
            base.Cleanup();
        }

        /// <summary>
        /// Renders the whole page that holds the target plot as a drawing and shows it as the mini
        /// map; skipped when either page is missing.
        /// </summary>
        private void CreatePreview()
        {
            if (_Page == null || Model.TargetFormplot?.Page == null)
            {
                return;
            }

            MiniMapThumbnail = new DrawingImage(
                Model.TargetFormplot.Page.Report.Render(Model.TargetFormplot.Page, ReportRenderOptions.Display));
        }

        /// <summary>
        /// Exports the report as PDF
        /// </summary>
        private void ExecuteExportAsPdf()
        {
            // Default name is the first checked data entity of the source plot, then of the target
            // plot, then the source plot's type name; the extension is removed, so "part.txt"
            // becomes "part".
            string defaultFileName = Model.SourceFormplot?.DataBinding.CheckedDataNames.FirstOrDefault().Entity?.Name;

            if (string.IsNullOrEmpty(defaultFileName))
            {
                defaultFileName = Model.TargetFormplot?.DataBinding.CheckedDataNames.FirstOrDefault().Entity?.Name;
            }
            SaveFileDialogMessage saveFileDialogMessage = new SaveFileDialogMessage(SavePdfDialogCallback)
            {
                Filters = new[] { FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.Pdf) },
                FileName = Path.GetFileNameWithoutExtension(!string.IsNullOrEmpty(defaultFileName)
                    ? defaultFileName
                    : Model.SourceFormplot?.GetType().Name)
            };

            // The dialog result arrives later in SavePdfDialogCallback.
            MessengerInstance.Send(saveFileDialogMessage);
        }

        /// <summary>
        /// Only an explicit confirmation (true) exports; false and null both return.
        /// </summary>
        private void SavePdfDialogCallback(bool? result, string file)
        {
            if (result != true)
            {
                return;
            }

            // Page is null while the exporter runs and is put back in both the success and the
            // error path.
            var page = Page;
            Page = null;

            try
            {
                // The current SelectionRect is passed to the exporter along with the whole loaded
                // report.
                new PdfReportExporter(file, false, SelectionRect).ExportReport(_Report);

                Page = page;
                ShowExportedReport(ResourceHelper.Get(typeof(ReportPdfPrinter), "ExportSuccess_Caption"),
                                   ResourceHelper.Format(typeof(ReportPdfPrinter), "ExportSuccessOpenFile_Text", file), file);
            }
            catch (Exception e)
            {
                // Any export failure is shown as an error dialog with the exception message
                // instead of propagating.
                Page = page;
                MessengerInstance.Send(
                    new DialogMessage(e.Message)
                    {
                        Icon = MessageBoxImage.Error
                    });
            }
        }

        /// <summary>
        /// Asks a Yes/No question; only Yes opens the exported file.
        /// </summary>
        private void ShowExportedReport(string caption, string message, string file)
        {
            DialogMessage dialogMessage = new DialogMessage(message,
                                                            delegate(MessageBoxResult dialogResult)
                                                            {
                                                                if (dialogResult == MessageBoxResult.Yes)
                                                                {
                                                                    PrinterHelper.OpenAndDisplayExportedReport(file);
                                                                }
                                                            })
            {
                Button = MessageBoxButton.YesNo,
                Caption = caption,
                Icon = MessageBoxImage.Question
            };

            MessengerInstance.Send(dialogMessage);
        }

        /// <summary>
        /// Entry point for this modifier; any element that is not a FormplotBase is rejected with
        /// ArgumentException.
        /// </summary>
        public void ApplyContext(Element element, IMessenger messenger)
        {
            if (!(element is FormplotBase formplot))
            {
                throw new ArgumentException(
                    "Only elements inherit from \"" + typeof(FormplotBase).FullName + "\" supported.", nameof(element));
            }

            Model = formplot.CreateDetailModel();
            _MessengerInstance = messenger;

            // Pixel sizes minus the scroll bar are scaled by a fixed factor into millimetres; with
            // a scroll bar size of 17, width is (900 − 17) × 0.26458 ≈ 233.6 mm and height (628 −
            // 17) × 0.26458 ≈ 161.7 mm.
            const double allowedMargin = 900;
            AvailableReportPageWidth = new UnitValue(
                (allowedMargin - SystemParameters.VerticalScrollBarWidth) * 0.26458333333333334, PageUnit.Mm);

            AvailableReportPageHeight = new UnitValue((628 - SystemParameters.HorizontalScrollBarHeight) * 0.26458333333333334, PageUnit.Mm);

            // The file name comes from the source plot's runtime type, so a type named
            // CircleFormplot maps to DetailFormplots\CircleFormplot.ptx under the global settings
            // directory.
            _DetailReportPath = Zenlelio.WELVIREL.PiWeb.Common.Environment.Directories.PiWebGlobalSettingsDir + @"DetailFormplots\" +
                                Model.SourceFormplot.GetType().Name + ".ptx";

            // All three conditions must hold; otherwise no report is loaded and Page stays null.
            HasDetailedView = Model.SupportsDetailView && File.Exists(_DetailReportPath) && Model.HasActiveDatabinding;
            if (HasDetailedView)
                Initialize();
        }

        #endregion Methods
    }
}
