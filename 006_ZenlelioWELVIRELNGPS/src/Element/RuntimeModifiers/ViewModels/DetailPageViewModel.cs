/*
 * View model for one page of a report file that is offered as a detail page for a bound data
 * source. The constructor reads the page's localized description and a grayscale static thumbnail
 * from the file. On demand, GenerateLivePreview clones that page into a caller-supplied report and
 * binds it to the model's entities. It then adds hidden measurement-requesting elements, updates
 * the page, relabels generated pages and renders a small frozen preview image. The base report
 * loaded for the clone is kept until Cleanup disposes it.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

using Image = System.Drawing.Image;
using PointF = System.Windows.Point;

#endregion

namespace Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels
{
	public class DetailPageViewModel : ViewModelBase<IDataBindingSource>
	{
		#region Fields

		private readonly IDataBindingService _DataBindingService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;
		private readonly Page _Page;

		private string _Group;
		private bool _IsGeneratingPreview;
		private ImageSource _LivePreview;

		/// <summary>
		/// Loaded from Filename by GenerateLivePreview and released only in Cleanup.
		/// </summary>
		private Report _DetailPageBaseReport;

		/// <summary>
		/// Target size for the live preview, rendered with FitAndCrop so the image fills the
		/// 180×180 box.
		/// </summary>
		private readonly System.Drawing.Size _PreviewThumbnailSize = new System.Drawing.Size(180, 180);

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Detail Page");

		#endregion

		#region Constructors

		public DetailPageViewModel(
			IDataBindingService dataBindingService,
			ISearchCriteriaManager searchCriteriaManager,
			IDataBindingSource model,
			Page page,
			ICommand openDetailPageCommand,
			ReportAttributes reportAttributes,
			string file,
			int pageIndex = 0,
			IMessenger messenger = null)
			: base(model, messenger)
		{
			// The services and the page are required; the command, attributes and file are stored
			// unchecked.
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			_Page = page ?? throw new ArgumentNullException(nameof(page));

			this.Filename = file;
			this.OpenDetailPageCommand = openDetailPageCommand;
			this.ReportAttributes = reportAttributes;
			this.PageIndex = pageIndex;

			// pageIndex must lie within PageDescriptions, or this indexing throws; a null entry at
			// that index falls back to the report-wide description.
			var rawDescription = reportAttributes.PageDescriptions[pageIndex]?.Description ?? reportAttributes.Description;
			this.Description = reportAttributes.GetLocalizedPageDescriptionWithAttributes(rawDescription);
			// A report with one page description uses the file's general preview thumbnail, and
			// one with several uses the thumbnail of the specific page.
			this.PreviewThumbnail = reportAttributes.PageDescriptions.Length > 1 ? LoadThumbnail(file, pageIndex) : LoadThumbnail(file);
		}

		#endregion

		#region Properties

		public ICommand OpenDetailPageCommand { get; }
		public ReportAttributes ReportAttributes { get; }
		public Page DetailPage { get; private set; }

		public ImageSource PreviewThumbnail { get; }

		public ImageSource LivePreview
		{
			get => _LivePreview;
			private set
			{
				// Set returns false when the value is unchanged, so the dependent
				// IsLivePreviewGenerated notification is raised only on a real change.
				if(!Set(ref _LivePreview, value))
					return;

				RaisePropertyChanged(nameof(IsLivePreviewGenerated));
			}
		}

		public bool IsLivePreviewGenerated => LivePreview != null;

		public string Group
		{
			get => _Group;
			set => Set(ref _Group, value);
		}

		public string Description { get; }

		public string Filename { get; }
		public int PageIndex { get; }

		public bool IsGeneratingPreview
		{
			get => _IsGeneratingPreview;
			set => Set(ref _IsGeneratingPreview, value);
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// OnLoad makes EndInit read the whole stream into memory, and Freeze lets the image be
		/// shared across threads; the result is a frozen Gray16 conversion of it.
		/// </summary>
		private static ImageSource LoadThumbnail(string fileName, int? pageIndex = null)
		{
			var thumbnail = pageIndex.HasValue
				? ReportHelper.GetThumbnailChunkedMemoryStream(fileName, pageIndex.Value)
				: ReportHelper.GetPreviewThumbnailChunkedMemoryStream(fileName);
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			bitmapImage.StreamSource = thumbnail;
			bitmapImage.EndInit();
			bitmapImage.Freeze();

			return new FormatConvertedBitmap(bitmapImage, System.Windows.Media.PixelFormats.Gray16, null, 0).GetAsFrozen() as ImageSource;
		}

		/// <summary>
		/// Failures are logged rather than rethrown, so LivePreview keeps its previous value and
		/// IsGeneratingPreview is always reset in finally.
		/// </summary>
		public void GenerateLivePreview(Report detailPageReport)
		{
			var stopwatch = Stopwatch.StartNew();

			try
			{
				IsGeneratingPreview = true;

				// The file is reloaded into the target report's context on each call.
				_DetailPageBaseReport = Report.LoadFrom(detailPageReport.Context, Filename, null, false, false);
				// Cloning the page leaves the loaded base report's page unchanged when the copy is
				// added to detailPageReport.
				this.DetailPage = InMemorySnapshot.Clone(_DetailPageBaseReport.Pages[PageIndex], detailPageReport.ServiceContainer.InstanceResolver);
				this.DetailPage.MakeUniqueLinkIDRecursively();

				// Use the localized strings of the detail page for the live preview.
				detailPageReport.Attributes.LocalizedStrings = _DetailPageBaseReport.Attributes.LocalizedStrings;

				detailPageReport.Pages.Add(this.DetailPage);

				// Each entity path of the model becomes one data name, so the page root binds to
				// every entity returned for the model.
				var dataNames = _DataBindingService.GetEntities(Model, true)
				                                   .Select(e => new DataName(e.Path))
				                                   .ToList();

				this.DetailPage.PageRoot.DataBinding = new DataBinding(dataNames);

				// The proxy elements are added before UpdatePage, so the update covers their
				// bindings.
				AdjustDetailPage();

				detailPageReport.UpdatePage(this.DetailPage, new Notifier(), CancellationToken.None);

				// This reads the pages that the page generator produced for DetailPage, so it
				// comes after the update.
				AdjustPageNames(detailPageReport);

				// Rendering runs synchronously on the report's synchronization context via Send.
				ImageSource previewImage = detailPageReport.SynchronizationContext
				                                            .Send(
					                                             () => ThumbnailHelper.RenderPageThumbnail(
						                                                                                            this.DetailPage, _PreviewThumbnailSize,
						                                                                                            ImageFitType.FitAndCrop))
				                                            .GetImageSource(UnitSize.Empty, ReportRenderOptions.Display);

				previewImage.Freeze(); // Freeze the image to improve performance significantly

				LivePreview = previewImage;

				Log.DebugFormat("Generated live preview for detail page '{0}' in {1} ms.", System.IO.Path.GetFileNameWithoutExtension(Filename), stopwatch.ElapsedMilliseconds);

			}
			catch(Exception e)
			{
				Log.Error($"Error rendering live preview for detail page '{Filename}' (page {PageIndex}): {e.Message}", e);
			}
			finally
			{
				IsGeneratingPreview = false;
			}
		}

		private void AdjustDetailPage()
		{
			var resultingSearchCriteria = _SearchCriteriaManager.GetResultingSearchCriteria(SearchCriteriaSelector.Create(_Page, Model));

			// Without resulting criteria or an effective primary measurement key, no proxy
			// elements are added.
			if(resultingSearchCriteria?.GetEffectivePrimaryMeasurementKey() is null)
			{
				return;
			}

			var dataBindingInformation = _Page.GetPageDataBindingInformationForAllLayer(RequestDataMode.None, false);
			var parentParts = dataBindingInformation.AllParentParts;

			// One hidden ProxyElement is added per parent part, each bound to that part with
			// SelectedOnly multi-characteristic handling.
			foreach(var parentPart in parentParts)
			{
				var measurementHistoryTable = new ProxyElement
				{
					DataBinding = new DataBinding(new[] { new DataName(parentPart) }) { MultiType = MultiCharacteristic.MultiCharacteristicType.SelectedOnly }
				};
				DetailPage.Content.Children.Add(measurementHistoryTable);
			}
		}

		/// <summary>
		/// Example: if DetailPage binds 3 checked data names and the generator produced 2 further
		/// pages, the counts match at 3. Each of those pages whose binding resolves to exactly one
		/// characteristic takes that characteristic's name as its description. Any count mismatch
		/// leaves all descriptions unchanged.
		/// </summary>
		private void AdjustPageNames(Report detailPageReport)
		{
			var pages = new List<Page> { DetailPage };
			pages.AddRange(detailPageReport.PageGenerator.GetGeneratedPages(DetailPage));

			var detailPageDataNames = DetailPage.PageRoot.DataBinding.CheckedDataNames.ToArray();
			if(pages.Count != detailPageDataNames.Length)
			{
				return;
			}

			var pageDatanamesLookups = pages.ToDictionary(p => p, p => p.GetPageDataBindingInformationForAllLayer(RequestDataMode.Update, false).CharacteristicsFromDataBinding);
			foreach(var page in pages)
			{
				var datanames = pageDatanamesLookups[page];
				if(datanames.Length == 1)
				{
					page.PageDescription = datanames.Single().Name;
				}
			}
		}

		public override void Cleanup()
		{
			base.Cleanup();
			// Disposes the report loaded in GenerateLivePreview; the null-conditional covers a
			// preview that was never generated.
			_DetailPageBaseReport?.Dispose();
			_DetailPageBaseReport = null;
		}

		#endregion

		/// <summary>
		/// Invisible element which requests measurements for its data binding.
		/// </summary>
		private class ProxyElement : Element
		{
			/// <summary>
			/// Asks for measurement data whenever the owning page is updated.
			/// </summary>
			public override Data.MeasurementDataType RequestedMeasurementDataOnUpdate { get; } = Data.MeasurementDataType.Measurements;

			public ProxyElement()
			{
				// Turning the expression off makes the fixed false value apply, so the element
				// never shows.
				Visible.UseExpression = false;
				Visible.Value = false;
			}
		}
	}
}
