using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.NGPS.HyperRef;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	/// Extends IContainer with separate resolvers for instances and for elements.
	/// </summary>
	public interface IReportContainer : IContainer {
		Zenlelio.WELVIREL.PiWeb.Common.Components.IInstanceResolver InstanceResolver { get; }
		IElementResolver ElementResolver { get; }
	}

	public interface IReportInitializer {
		void InitializeReport(Report report);
	}

	/// <summary>
	/// A report: its pages and master page, paper settings, attributes and the data provider that
	/// feeds the pages. Each report owns a service container; pages and elements are created
	/// through it. A report file is a zip archive holding the report as Template.xml, its
	/// attributes as ReportAttributes.xml and the page thumbnails.
	/// </summary>
	public class Report : IDisposable {
		#region Constants

		/// <summary>
		/// The format version written; files of a newer major or minor version are refused.
		/// </summary>
		public static readonly Version SaveVersion = new Version(7, 4);

		/// <summary>
		/// The oldest format the readers of this version still convert.
		/// </summary>
		private static readonly Version MinimumVersion = new Version(4, 0);

		private static readonly UnitSize DefaultPaperSize = new UnitSize(210, 297, PageUnit.Mm);

		private const string TemplateEntryName = "Template.xml";
		internal const string AttributesEntryName = "ReportAttributes.xml";
		internal const string PreviewEntryName = "Thumbnail.png";
		private const string ThumbnailsFolder = "Thumbnails/";
		private const string MasterThumbnailName = "Master";

		private static readonly ILog Log = LogManager.GetLogger(typeof(Report));

		#endregion

		#region Fields

		private readonly SimpleSingletonInstanceContainer _Container;
		private readonly DataProviderFactory _DataProviderFactory;
		private readonly SystemVarMonitor _SystemVarMonitor;
		private readonly QdbDataProviderSystemVars _QdbDataProviderSystemVars;
		private ReportPageThumbnailTracker _ThumbnailTracker;
		private UnitSize _PaperSize = DefaultPaperSize;
		private bool _IsDisposed;

		#endregion

		#region Constructors

		/// <summary>
		/// A new, empty report in design mode. Call it on the thread of the context's dispatcher.
		/// </summary>
		public Report(ReportContext context) : this(context, true) {
		}

		private Report(ReportContext context, bool designMode) {
			Context = context ?? throw new ArgumentNullException(nameof(context));
			DesignMode = designMode;
			Version = SaveVersion;

			SynchronizationContext = new ReportSynchronizationContext(context.Dispatcher);
			Attributes = new ReportAttributes();
			Margins = new PaperMargins();
			UserData = new ConcurrentDictionary<string, ISerializable>();
			ElementStatusInfoHandler = new Dictionary<string, ElementStatusInfoDelegate>();
			ActiveElementStatusInfoHandler = new List<ElementStatusInfoDelegate>();
			HyperRefActionHandler = new HyperRefActionHandler();
			SystemInformation = new CompoundSystemVarCollection(new ReportSystemVars(this), new ReportAttributesSystemVars(), SystemVarCollectionHelper.CreateStandardCollection());

			// The container hands out the report's services; everything else it builds on request.
			_Container = new SimpleSingletonInstanceContainer();
			ServiceContainer = new ReportContainer(_Container);
			var layoutProvider = new LayoutProvider(_Container);
			_Container.RegisterService(this);
			_Container.RegisterService(ServiceContainer);
			_Container.RegisterService(ServiceContainer.ElementResolver);
			_Container.RegisterService<ILayoutProvider>(layoutProvider);
			_Container.RegisterService(SynchronizationContext);
			_Container.RegisterService(HyperRefActionHandler);
			_Container.RegisterService<ISystemVarCollection>(SystemInformation);
			_Container.RegisterSingleton<IElementStyleProvider, ElementStyleProvider>();
			_Container.RegisterSingleton<ILabelDataConditionResolver, LabelDataConditionResolver>();
			_Container.RegisterSingleton<ICadDataProvider, CadDataProvider>();
			_Container.RegisterSingleton<IRuntimeModifierProvider, RuntimeModifierProvider>();
			context.RegisterService(this, _Container);

			Pages = new PageCollection(this);
			_DataProviderFactory = new DataProviderFactory(this);
			DataProvider = _DataProviderFactory.CreateDataProvider(_Container);
			_Container.RegisterService(DataProvider);

			MasterPage = _Container.Resolve<MasterPage>();
			MasterPage.SetReport(this);
			MasterPage.SetLoaded(true);

			_SystemVarMonitor = new SystemVarMonitor(SystemInformation);
			_SystemVarMonitor.SystemVarChanged += SystemVarMonitor_SystemVarChanged;
			PageGenerator = new PageGenerator(this, layoutProvider, _Container, _SystemVarMonitor);

			// The data provider variables depend on the inspection plan configuration, so they are
			// published again whenever the plan changes.
			_QdbDataProviderSystemVars = _Container.Resolve<QdbDataProviderSystemVars>();
			InitializeDataProviderSystemVars();
			DataProvider.InspectionPlanService.Changed += InspectionPlanService_Changed;
			DataProvider.InspectionPlanService.ConnectionStateChanged += InspectionPlanService_Changed;

			InitializeFromInitializers();
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised before the data of pages is fetched, once for each step of an update.
		/// </summary>
		public event EventHandler<UpdateDataEventArgs> UpdateDataStarted;

		/// <summary>
		/// Raised when the thumbnail of a page was rendered or became outdated.
		/// </summary>
		public event ThumbnailEventHandler ThumbnailUpdated;

		#endregion

		#region Properties

		public ReportContext Context { get; }

		public IReportContainer ServiceContainer { get; }

		public ReportSynchronizationContext SynchronizationContext { get; }

		public PageCollection Pages { get; }

		public MasterPage MasterPage { get; }

		public PageGenerator PageGenerator { get; }

		public DataProvider DataProvider { get; }

		public IInspectionPlanService InspectionPlanService => DataProvider?.InspectionPlanService;

		public IRawDataService RawDataService => DataProvider?.RawDataService;

		public HyperRefActionHandler HyperRefActionHandler { get; }

		/// <summary>
		/// All variables the expressions of this report can use; initializers and the data
		/// provider add their own collections.
		/// </summary>
		public CompoundSystemVarCollection SystemInformation { get; }

		public ReportAttributes Attributes { get; set; }

		/// <summary>
		/// Settings of elements and modules stored with the report, by name.
		/// </summary>
		public ConcurrentDictionary<string, ISerializable> UserData { get; }

		/// <summary>
		/// The status texts that can be shown on elements instead of their content, by name.
		/// </summary>
		public Dictionary<string, ElementStatusInfoDelegate> ElementStatusInfoHandler { get; }

		/// <summary>
		/// The status texts currently shown on the elements.
		/// </summary>
		public List<ElementStatusInfoDelegate> ActiveElementStatusInfoHandler { get; }

		public bool DesignMode { get; private set; }

		/// <summary>
		/// The format version the report was read in; the save version for new reports.
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// True while the report is read from a file.
		/// </summary>
		public bool IsDeserializing { get; private set; }

		public string FileName {
			get => Attributes.FileName;
			set => Attributes.FileName = value;
		}

		public PaperMargins Margins { get; private set; }

		public UnitSize PaperSize {
			get => _PaperSize;
			set {
				if (_PaperSize == value)
					return;

				_PaperSize = value;
				foreach (var page in Pages.AllPages.Append(MasterPage))
					page.OnSizeChanged();
			}
		}

		public bool Landscape => PaperSize.Width > PaperSize.Height;

		#endregion

		#region Loading and saving

		public static FileExtensionFilter GetFileExtensionFilter() {
			return new FileExtensionFilter(ResourceHelper.Get<Report>("FileFilter"), "*.ptx", true);
		}

		/// <summary>
		/// Reads a report file. With <paramref name="initializeDataProvider"/> the inspection plan
		/// is connected to the database the report was saved with.
		/// </summary>
		public static Report LoadFrom(ReportContext context, string fileName, INotifier notifier = null, bool designMode = false, bool initializeDataProvider = true) {
			if (fileName == null)
				throw new ArgumentNullException(nameof(fileName));

			Report report;
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				report = Read(context, stream, notifier ?? new Notifier(), designMode);

			report.FileName = fileName;

			if (initializeDataProvider)
				report.DataProvider.Initialize(null, null, LoginRequestHandlerFactory.CreateWithoutContext());

			return report;
		}

		/// <summary>
		/// Writes the report to <paramref name="fileName"/> and records the name, the paper size,
		/// the page descriptions and who saved it in the attributes.
		/// </summary>
		public void Save(string fileName, INotifier notifier) {
			if (fileName == null)
				throw new ArgumentNullException(nameof(fileName));

			var now = DateTime.Now;
			if (Attributes.Created == default(DateTime)) {
				Attributes.Created = now;
				Attributes.Creator = Environment.UserName;
			}

			Attributes.LastModified = now;
			Attributes.LastModifiedBy = Environment.UserName;
			Attributes.FileName = fileName;
			Attributes.PaperSize = PaperSize;
			Attributes.PageDescriptions = Pages.AllPages.Where(p => !PageCollection.IsIgnoredPage(p)).Select(p => new PageDescription(p)).ToArray();

			// Written to memory first, so a failure does not leave a broken file behind.
			using (var memoryStream = new MemoryStream()) {
				Write(memoryStream, notifier ?? new Notifier());
				File.WriteAllBytes(fileName, memoryStream.ToArray());
			}

			Version = SaveVersion;
		}

		/// <summary>
		/// A copy of the report made by writing and reading it; the copy's data provider is not
		/// connected.
		/// </summary>
		public Report Clone(INotifier notifier) {
			using (var memoryStream = new MemoryStream()) {
				Write(memoryStream, notifier ?? new Notifier());
				memoryStream.Position = 0;
				var clone = Read(Context, memoryStream, notifier ?? new Notifier(), DesignMode);
				clone.FileName = FileName;
				return clone;
			}
		}

		/// <summary>
		/// Gives <paramref name="target"/> the connection, inspection plan settings and search
		/// criteria of this report.
		/// </summary>
		public void CopyDataProviderTo(Report target) {
			if (target == null)
				throw new ArgumentNullException(nameof(target));

			using (var memoryStream = new MemoryStream()) {
				using (var serializer = Serializer.CreateXmlStreamSerializer(memoryStream)) {
					serializer.WriteStartElementWithVersion("DataProvider", SaveVersion);
					_DataProviderFactory.Serialize(serializer);
					serializer.PopNode();
				}

				memoryStream.Position = 0;
				var node = Deserializer.CreateXmlStreamDeserializer(memoryStream);
				node.Context.InstanceResolver = target._Container;
				node.Deserialize(target._DataProviderFactory);
			}
		}

		private static Report Read(ReportContext context, Stream stream, INotifier notifier, bool designMode) {
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true, Encoding.UTF8)) {
				var templateEntry = archive.GetEntry(TemplateEntryName) ?? throw new InvalidDataException("The file is no report: " + TemplateEntryName + " is missing.");

				IReadableNode root;
				using (var templateStream = templateEntry.Open())
					root = Deserializer.CreateXmlStreamDeserializer(templateStream);

				var version = root.HasAttribute("Version") ? new Version(root.ReadStringAttribute("Version")) : MinimumVersion;
				if (version.Major > SaveVersion.Major || (version.Major == SaveVersion.Major && version.Minor > SaveVersion.Minor))
					throw new ReportTooNewException(version, SaveVersion);
				if (version < MinimumVersion)
					throw new ReportTooOldException(version, MinimumVersion);

				var report = new Report(context, designMode) { Version = version };
				try {
					report.IsDeserializing = true;
					root.Context.SetVersion(version);
					root.Context.InstanceResolver = report._Container;
					report.Deserialize(root, notifier);
				} finally {
					report.IsDeserializing = false;
				}

				report.ReadThumbnails(archive);
				report._Container.Resolve<IDataBindingRepairer>().Repair(report);
				return report;
			}
		}

		private void Write(Stream stream, INotifier notifier) {
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true, Encoding.UTF8)) {
				using (var templateStream = archive.CreateEntry(TemplateEntryName).Open())
				using (var serializer = Serializer.CreateXmlStreamSerializer(templateStream)) {
					serializer.WriteStartElementWithVersion("Report", SaveVersion);
					Serialize(serializer, notifier);
					serializer.PopNode();
				}

				using (var attributesStream = archive.CreateEntry(AttributesEntryName).Open())
					Attributes.Serialize(attributesStream);

				WriteThumbnails(archive);
			}
		}

		private void Serialize(IWritableNode node, INotifier notifier) {
			node.PushNode("Attributes");
			Attributes.Serialize(node);
			node.PopNode();

			node.WriteStringElement("PaperSize", PaperSize.ToString(CultureInfo.InvariantCulture));
			node.WriteStringElement("Margins", Margins.ToInvariantString());

			node.PushNode("MasterPage");
			MasterPage.Serialize(node);
			node.PopNode();

			node.PushNode("Pages");
			Pages.Serialize(node, notifier);
			node.PopNode();

			node.PushNode("DataProvider");
			_DataProviderFactory.Serialize(node);
			node.PopNode();

			node.PushNode("UserData");
			foreach (var pair in UserData) {
				node.PushNode("Item");
				node.WriteStringAttribute("Key", pair.Key);
				node.WriteTypeInfo(pair.Value);
				pair.Value.Serialize(node);
				node.PopNode();
			}
			node.PopNode();
		}

		private void Deserialize(IReadableNode root, INotifier notifier) {
			foreach (var node in root.ReadNodes()) {
				switch (node.Name) {
					case "Attributes":
						var attributes = new ReportAttributes();
						node.Deserialize(attributes);
						Attributes = attributes;
						break;
					case "PaperSize":
						_PaperSize = UnitSize.Parse(node.ReadStringElement(), CultureInfo.InvariantCulture);
						break;
					case "Margins":
						Margins = PaperMargins.ParseInvariant(node.ReadStringElement());
						break;
					case "MasterPage":
						node.Deserialize(MasterPage);
						break;
					case "Pages":
						Pages.Deserialize(node, notifier, _Container);
						break;
					case "DataProvider":
						node.Deserialize(_DataProviderFactory);
						break;
					case "UserData":
						foreach (var item in node.ReadNodes("Item")) {
							// Entries of types that are not available here are skipped.
							if (item.CreateObjectFromTypeInfo() is ISerializable value) {
								item.Deserialize(value);
								UserData[item.ReadStringAttribute("Key")] = value;
							}
						}
						break;
				}
			}

			foreach (var page in Pages.AllPages.Append(MasterPage))
				page.OnSizeChanged();
		}

		/// <summary>
		/// Stores the page thumbnails as "Thumbnails/&lt;page index&gt;.png" and the first one as
		/// the preview. Pages whose thumbnail cannot be drawn are left out.
		/// </summary>
		private void WriteThumbnails(ZipArchive archive) {
			var pages = Pages.AllPages.Where(p => !PageCollection.IsIgnoredPage(p)).ToArray();
			for (var i = 0; i < pages.Length; i++) {
				var thumbnail = TryGetThumbnail(pages[i]);
				if (thumbnail == null)
					continue;

				WriteEntry(archive, ThumbnailsFolder + i.ToString(CultureInfo.InvariantCulture) + ".png", thumbnail);
				if (i == 0)
					WriteEntry(archive, PreviewEntryName, thumbnail);
			}

			var masterThumbnail = TryGetThumbnail(MasterPage);
			if (masterThumbnail != null)
				WriteEntry(archive, ThumbnailsFolder + MasterThumbnailName + ".png", masterThumbnail);
		}

		private static MemoryEfficientImage TryGetThumbnail(Page page) {
			try {
				return page.ThumbnailHandler.GetThumbnail(true);
			} catch (Exception ex) {
				Log.Info("Unable to draw the thumbnail of page " + page.PageIndex + ": " + ex.Message);
				return null;
			}
		}

		private static void WriteEntry(ZipArchive archive, string name, MemoryEfficientImage image) {
			using (var entryStream = archive.CreateEntry(name).Open())
				image.SerializedImage.WriteToStream(entryStream);
		}

		private void ReadThumbnails(ZipArchive archive) {
			var pages = Pages.AllPages.ToArray();
			for (var i = 0; i < pages.Length; i++)
				ReadThumbnail(archive, i.ToString(CultureInfo.InvariantCulture), pages[i]);

			ReadThumbnail(archive, MasterThumbnailName, MasterPage);
		}

		private static void ReadThumbnail(ZipArchive archive, string name, Page page) {
			var entry = archive.GetEntry(ThumbnailsFolder + name + ".png") ?? archive.GetEntry(ThumbnailsFolder + name + ".jpg");
			if (entry == null)
				return;

			using (var entryStream = entry.Open())
				page.ThumbnailHandler.SetInternalThumbnail(new ChunkedMemoryBuffer(entryStream));
		}

		#endregion

		#region Updating data

		/// <summary>
		/// Fetches the data of the page and of the pages generated from it and hands it to their
		/// elements: the elements are prepared, pages they generate are filled, and then all
		/// elements take over their data.
		/// </summary>
		public void UpdatePage(Page page, INotifier notifier, CancellationToken cancellationToken) {
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			var basePage = page.GetBasePage();
			if (basePage.IsDisposed)
				return;

			var pages = new[] { basePage };
			try {
				using (notifier?.PushMessage(ResourceHelper.Format<Report>("UpdatingPage", basePage.PageIndex + 1))) {
					UpdateDataStarted?.Invoke(this, new UpdateDataEventArgs(pages, PageUpdateMode.Prepare));
					DataProvider.UpdateData(pages, RequestDataMode.Prepare, cancellationToken);
					SynchronizationContext.Send(() => basePage.Prepare());

					var allPages = pages.Concat(PageGenerator.GetGeneratedPages(basePage)).ToArray();
					SynchronizationContext.Send(() => {
						foreach (var generatedPage in allPages.OfType<GeneratedPage>())
							generatedPage.GenerateContent();
					});

					if (cancellationToken.IsCancellationRequested) {
						SetDataState(allPages, PageDataState.Cancelled);
						return;
					}

					UpdateDataStarted?.Invoke(this, new UpdateDataEventArgs(allPages, PageUpdateMode.Update));
					DataProvider.UpdateData(allPages, RequestDataMode.Update, cancellationToken);

					if (cancellationToken.IsCancellationRequested) {
						SetDataState(allPages, PageDataState.Cancelled);
						return;
					}

					SynchronizationContext.Send(() => {
						foreach (var updatedPage in allPages.Where(p => !p.IsDisposed))
							updatedPage.UpdateData();
					});

					SetDataState(allPages, PageDataState.HasData);
				}
			} catch (Exception ex) {
				Log.Error("Updating the data of page " + (basePage.PageIndex + 1) + " failed: " + ex.Message, ex);
				SetDataState(new[] { basePage }, PageDataState.Error);
			}
		}

		private static void SetDataState(IEnumerable<Page> pages, PageDataState state) {
			foreach (var page in pages) {
				page.DataState = state;
				page.Invalidate();
			}
		}

		/// <summary>
		/// A page asked for an update: it is updated on the report's thread, unless it already has
		/// data and the update is not forced.
		/// </summary>
		internal void OnPageUpdateRequested(Page page, RequestUpdateEventArgs e) {
			if (_IsDisposed || (!e.ForceUpdate && page.DataState == PageDataState.HasData))
				return;

			SynchronizationContext.Post(o => UpdatePage(page, new Notifier(), CancellationToken.None), null);
		}

		/// <summary>
		/// A writable variable changed: the pages with elements that use it are updated.
		/// </summary>
		private void SystemVarMonitor_SystemVarChanged(object sender, SystemVarChangedEventArgs e) {
			var name = e.SystemVar?.Name;
			if (name == null)
				return;

			foreach (var page in Pages.AllPages.Where(p => p.IsLoaded && !(p is GeneratedPage))) {
				if (page.FindAll(true).Append<Element.Element>(page.PageRoot).Any(element => element.DependentVariables.Contains(name)))
					page.RequestUpdate(true);
			}
		}

		private void InspectionPlanService_Changed(object sender, EventArgs e) {
			InitializeDataProviderSystemVars();
		}

		private void InitializeDataProviderSystemVars() {
			try {
				_QdbDataProviderSystemVars.InitializeSystemVars(this);
				_SystemVarMonitor.Refresh();
			} catch (Exception ex) {
				Log.Error("Unable to publish the data provider variables: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Lets the initializers of the element assemblies add their variables. An initializer that
		/// cannot be created or fails is skipped.
		/// </summary>
		private void InitializeFromInitializers() {
			Type[] initializerTypes;
			try {
				initializerTypes = new ReportInitializerScanner().Scan();
			} catch (Exception ex) {
				Log.Info("Unable to scan for report initializers: " + ex.Message);
				return;
			}

			foreach (var type in initializerTypes) {
				try {
					((IReportInitializer)_Container.Resolve(type)).InitializeReport(this);
				} catch (Exception ex) {
					Log.Error("Report initializer " + type.FullName + " failed: " + ex.Message, ex);
				}
			}

			_SystemVarMonitor.Refresh();
		}

		#endregion

		#region Thumbnails and status texts

		/// <summary>
		/// Draws <paramref name="page"/> for <paramref name="renderOptions"/> into a drawing, in mm.
		/// </summary>
		public System.Windows.Media.Drawing Render(Page page, ReportRenderOptions renderOptions) {
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			var drawing = new System.Windows.Media.DrawingGroup();
			using (var dc = drawing.Open())
				page.Render(dc, renderOptions);

			return drawing;
		}

		/// <summary>
		/// Switches the background update of outdated page thumbnails on or off.
		/// </summary>
		public void SetPageThumbnailTracking(bool enabled) {
			if (_IsDisposed)
				return;

			if (_ThumbnailTracker == null) {
				if (!enabled)
					return;

				_ThumbnailTracker = new ReportPageThumbnailTracker(this, Context.Dispatcher);
			}

			_ThumbnailTracker.IsEnabled = enabled;
		}

		internal void RaiseThumbnailUpdated(Page page) {
			ThumbnailUpdated?.Invoke(page);
		}

		/// <summary>
		/// Joins the values found for an element into one status line; repeated values are shown
		/// once.
		/// </summary>
		public static string BuildElementInfoHandlerText(IEnumerable<string> values) {
			return string.Join(", ", values.Where(value => !string.IsNullOrEmpty(value)).Distinct());
		}

		#endregion

		#region IDisposable

		public void Dispose() {
			if (_IsDisposed)
				return;

			_IsDisposed = true;
			_ThumbnailTracker?.Dispose();
			_SystemVarMonitor.SystemVarChanged -= SystemVarMonitor_SystemVarChanged;
			_SystemVarMonitor.Dispose();
			DataProvider.InspectionPlanService.Changed -= InspectionPlanService_Changed;
			DataProvider.InspectionPlanService.ConnectionStateChanged -= InspectionPlanService_Changed;

			foreach (var page in Pages.AllPages.ToArray())
				page.Dispose();

			MasterPage.Dispose();
			ServiceContainer.Dispose();
		}

		#endregion

		#region Nested types

		/// <summary>
		/// The report's service container with separate resolvers for objects and for elements.
		/// </summary>
		private sealed class ReportContainer : IReportContainer {
			private readonly SimpleSingletonInstanceContainer _Container;

			public ReportContainer(SimpleSingletonInstanceContainer container) {
				_Container = container;
				ElementResolver = new ReportElementResolver(container);
			}

			public IInstanceResolver InstanceResolver => _Container;

			public IElementResolver ElementResolver { get; }

			public T GetInstance<T>() {
				return _Container.GetInstance<T>();
			}

			public void Dispose() {
				_Container.Dispose();
			}
		}

		private sealed class ReportElementResolver : IElementResolver {
			private readonly IInstanceResolver _InstanceResolver;

			public ReportElementResolver(IInstanceResolver instanceResolver) {
				_InstanceResolver = instanceResolver;
			}

			public T Create<T>() where T : Element.Element {
				return (T)Create(typeof(T));
			}

			public Element.Element Create(Type elementType) {
				return (Element.Element)_InstanceResolver.Resolve(elementType);
			}

			public object Resolve(Type type) {
				return _InstanceResolver.Resolve(type);
			}

			public T Resolve<T>() {
				return _InstanceResolver.Resolve<T>();
			}
		}

		#endregion
	}
}
