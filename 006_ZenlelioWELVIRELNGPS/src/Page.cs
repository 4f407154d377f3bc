using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using WellKnownCategories = Zenlelio.WELVIREL.PiWeb.PropertyGrid.WellKnownCategories;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// One page of a report: a root container holding the header, content and footer parts, plus
	/// the page settings shown in the property grid. A page belongs to a report only while it is
	/// in the report's page collection.
	/// </summary>
	public class Page : IExtendedSerializable, IPropertyAdjust
	{
		#region Fields

		/// <summary>
		/// Used for pages that are not part of a report yet: DIN A4 portrait.
		/// </summary>
		private static readonly UnitSize DefaultPaperSize = new UnitSize( 210, 297, PageUnit.Mm );

		private static readonly UnitValue DefaultHeaderHeight = new UnitValue( 20, PageUnit.Mm );
		private static readonly UnitValue DefaultFooterHeight = new UnitValue( 15, PageUnit.Mm );

		private readonly ILayoutProvider _LayoutProvider;

		private string _PageDescription;
		private string _Group;
		private bool _Visible = true;
		private bool _IsFollowingPage;
		private bool _UseMasterPage = true;
		private bool _IsHighlighted;
		private KeywordList _KeywordList = new KeywordList();
		private AdditionalPageInformation _AdditionalPageInformation = new AdditionalPageInformation();
		private Data.PageStatus.PageStatus _PageStatus = new Data.PageStatus.PageStatus();
		private Data.PageStatus.PageStatus _LastMeasurementPageStatus = new Data.PageStatus.PageStatus();

		/// <summary>
		/// Zero or above means events are raised at once; each SuspendEvents lowers it by one.
		/// </summary>
		private int _EventsEnabled;
		private bool _ChangedPending;
		private readonly HashSet<Element.Element> _PendingChildChanges = new HashSet<Element.Element>();

		#endregion

		#region Constructors

		public Page( ILayoutProvider layoutProvider, IDataBindingRepairer dataBindingRepairer )
			: this( layoutProvider, dataBindingRepairer, new PageRootContainer( layoutProvider ), true )
		{
		}

		/// <summary>
		/// A page that is not a report page (the master page) passes false for
		/// <paramref name="isReportPage"/>: it has no data state of its own.
		/// </summary>
		protected Page( ILayoutProvider layoutProvider, IDataBindingRepairer dataBindingRepairer, PageRootContainer pageRoot, bool isReportPage )
		{
			_LayoutProvider = layoutProvider ?? throw new ArgumentNullException( nameof( layoutProvider ) );
			DataBindingRepairer = dataBindingRepairer ?? throw new ArgumentNullException( nameof( dataBindingRepairer ) );
			PageRoot = pageRoot ?? throw new ArgumentNullException( nameof( pageRoot ) );
			IsReportPage = isReportPage;

			ID = PageID.Create();
			ThumbnailHandler = new PageThumbnailHandler( this );

			PageRoot.SetPage( this );
			PageRoot.Transform.Size = DefaultPaperSize;

			Header = HeaderElement.Create( layoutProvider, this, new UnitSize( DefaultPaperSize.Width, DefaultHeaderHeight ) );
			Footer = FooterElement.Create( layoutProvider, this, new UnitSize( DefaultPaperSize.Width, DefaultFooterHeight ) );
			Content = ContentElement.Create( layoutProvider, this, new UnitSize( DefaultPaperSize.Width, DefaultPaperSize.Height - DefaultHeaderHeight - DefaultFooterHeight ) );

			PageRoot.Children.Add( Header );
			PageRoot.Children.Add( Content );
			PageRoot.Children.Add( Footer );
		}

		#endregion

		#region Events

		/// <summary>
		/// A setting of the page itself changed.
		/// </summary>
		public event PropertyChangedEventHandler Changed;

		/// <summary>
		/// An element on the page changed; the sender is the element.
		/// </summary>
		public event PropertyChangedEventHandler ChildElementChanged;

		public event EventHandler Disposed;

		public event EventHandler SizeChanged;

		public event EventHandler TemplateChanged;

		/// <summary>
		/// Raised after the page content is drawn, so overlays such as tooltips can draw on top.
		/// </summary>
		public event EventHandler<RenderedEventArgs> RenderOverlay;

		#endregion

		#region Properties

		[Browsable( false )]
		public PageID ID { get; private set; }

		[Browsable( false )]
		public Report Report { get; private set; }

		[Browsable( false )]
		public PageCollection PageCollection { get; private set; }

		[Browsable( false )]
		public PageRootContainer PageRoot { get; }

		[Browsable( false )]
		public HeaderElement Header { get; }

		[Browsable( false )]
		public ContentElement Content { get; }

		[Browsable( false )]
		public FooterElement Footer { get; }

		[Browsable( false )]
		public PageThumbnailHandler ThumbnailHandler { get; }

		[Browsable( false )]
		public IDataBindingRepairer DataBindingRepairer { get; }

		[Browsable( false )]
		public DataProvider DataProvider => Report?.DataProvider;

		[Browsable( false )]
		public ReportSynchronizationContext SynchronizationContext => Report?.SynchronizationContext;

		/// <summary>
		/// False for the master page, which is drawn on other pages and has no data of its own.
		/// </summary>
		[Browsable( false )]
		public bool IsReportPage { get; }

		/// <summary>
		/// The report's paper size, or DIN A4 portrait while the page is not in a report.
		/// </summary>
		[Browsable( false )]
		public UnitSize PaperSize => Report?.PaperSize ?? DefaultPaperSize;

		/// <summary>
		/// Zero-based position in the report's visible pages, or -1.
		/// </summary>
		[Browsable( false )]
		public int PageIndex => PageCollection?.IndexOf( this ) ?? -1;

		/// <summary>
		/// Zero-based position among all pages of the report, filtered or not, or -1.
		/// </summary>
		public int GetInternalPageIndex()
		{
			return PageCollection?.AllPages.IndexOf( this ) ?? -1;
		}

		[Browsable( false )]
		public bool IsLoaded { get; private set; }

		[Browsable( false )]
		public bool IsDisposed { get; private set; }

		[Browsable( false )]
		public PageDataState DataState { get; set; }

		[Browsable( false )]
		public Data.PageStatus.PageStatus PageStatus
		{
			get => _PageStatus;
			set
			{
				value = value ?? new Data.PageStatus.PageStatus();
				if ( Equals( _PageStatus, value ) )
					return;

				_PageStatus = value;
				OnChanged( nameof( PageStatus ) );
			}
		}

		/// <summary>
		/// The status counting the last measurement only.
		/// </summary>
		[Browsable( false )]
		public Data.PageStatus.PageStatus LastMeasurementPageStatus
		{
			get => _LastMeasurementPageStatus;
			set
			{
				value = value ?? new Data.PageStatus.PageStatus();
				if ( Equals( _LastMeasurementPageStatus, value ) )
					return;

				_LastMeasurementPageStatus = value;
				OnChanged( nameof( LastMeasurementPageStatus ) );
			}
		}

		/// <summary>
		/// The description given to new pages.
		/// </summary>
		public static string DefaultPageName => ResourceHelper.Get<Page>( "DefaultPageName" );

		/// <summary>
		/// The name the page is stored under in the report archive, e.g. its thumbnail
		/// "Thumbnails/3.png".
		/// </summary>
		protected virtual string RawPageName => PageIndex.ToString( CultureInfo.InvariantCulture );

		[I18NName( "Prop.PageDescription", typeof( Page ) )]
		[I18NDescription( "PageDescription", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public virtual string PageDescription
		{
			get => _PageDescription ?? DefaultPageName;
			set
			{
				if ( _PageDescription == value )
					return;

				_PageDescription = value;
				OnChanged( nameof( PageDescription ) );
			}
		}

		/// <summary>
		/// The description with its expressions and localization keys resolved.
		/// </summary>
		[Browsable( false )]
		public string LocalizedPageDescription => this.GetLocalizedPageDescription();

		[I18NName( "Prop.Group", typeof( Page ) )]
		[I18NDescription( "Group", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public string Group
		{
			get => _Group;
			set
			{
				if ( _Group == value )
					return;

				_Group = value;
				OnChanged( nameof( Group ) );
			}
		}

		[I18NName( "Prop.KeywordList", typeof( Page ) )]
		[I18NDescription( "KeywordList", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public KeywordList KeywordList
		{
			get => _KeywordList;
			set
			{
				if ( Equals( _KeywordList, value ) )
					return;

				_KeywordList = value ?? new KeywordList();
				OnChanged( nameof( KeywordList ) );
			}
		}

		[I18NName( "Prop.Visible", typeof( Page ) )]
		[I18NDescription( "Visible", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool Visible
		{
			get => _Visible;
			set
			{
				if ( _Visible == value )
					return;

				_Visible = value;
				OnChanged( nameof( Visible ) );
			}
		}

		/// <summary>
		/// A following page continues the page before it and is not listed on its own.
		/// </summary>
		[I18NName( "Prop.IsFollowingPage", typeof( Page ) )]
		[I18NDescription( "IsFollowingPage", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool IsFollowingPage
		{
			get => _IsFollowingPage;
			set
			{
				if ( _IsFollowingPage == value )
					return;

				_IsFollowingPage = value;
				OnChanged( nameof( IsFollowingPage ) );
			}
		}

		[I18NName( "Prop.UseMasterPage", typeof( Page ) )]
		[I18NDescription( "UseMasterPage", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public virtual bool UseMasterPage
		{
			get => _UseMasterPage;
			set
			{
				if ( _UseMasterPage == value )
					return;

				_UseMasterPage = value;
				OnChanged( nameof( UseMasterPage ) );
			}
		}

		[I18NName( "Prop.AdditionalPageInformation", typeof( Page ) )]
		[I18NDescription( "AdditionalPageInformation", typeof( Page ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public AdditionalPageInformation AdditionalPageInformation
		{
			get => _AdditionalPageInformation;
			set
			{
				_AdditionalPageInformation = value ?? new AdditionalPageInformation();
				OnChanged( nameof( AdditionalPageInformation ) );
			}
		}

		[Browsable( false )]
		public virtual bool IsHighlighted
		{
			get => _IsHighlighted;
			set
			{
				if ( _IsHighlighted == value )
					return;

				_IsHighlighted = value;
				OnChanged( nameof( IsHighlighted ) );
			}
		}

		/// <summary>
		/// Elements of this page by ID, filled by ElementFinder; a null value caches a miss.
		/// </summary>
		[Browsable( false )]
		public Dictionary<ElementID, Element.Element> LinkIDCache { get; } = new Dictionary<ElementID, Element.Element>();

		#endregion

		#region Page collection

		/// <summary>
		/// Called by the page collection when the page is added or removed. A page becomes loaded
		/// when it is attached with its content in place; a generated page whose content is not
		/// generated yet stays unloaded.
		/// </summary>
		internal void SetPageCollection( PageCollection pageCollection, bool isLoaded )
		{
			PageCollection = pageCollection;
			SetReport( pageCollection?.Report );

			var wasLoaded = IsLoaded;
			IsLoaded = pageCollection != null && isLoaded;

			// Newly loaded pages get their data bindings repaired, as elements added later do.
			if ( IsLoaded && !wasLoaded && Report != null && !Report.IsDeserializing )
				DataBindingRepairer.Repair( this );
		}

		/// <summary>
		/// Attaches the page to a report without a page collection, as the master page is.
		/// </summary>
		internal void SetReport( Report report )
		{
			if ( Report == report )
				return;

			Report = report;
			// A new page layout subscribes to the margins of the new report.
			PageRoot.SetPage( this );
			ClearLinkIdCache();
			PerformPageLayout();
			SizeChanged?.Invoke( this, EventArgs.Empty );
		}

		/// <summary>
		/// Marks the page as loaded outside a page collection, e.g. the master page.
		/// </summary>
		internal void SetLoaded( bool isLoaded )
		{
			IsLoaded = isLoaded;
		}

		#endregion

		#region Change notification

		protected virtual void OnChanged( string propertyName )
		{
			ThumbnailHandler.SetDirty();

			if ( _EventsEnabled < 0 )
			{
				_ChangedPending = true;
				return;
			}

			var e = new PropertyChangedEventArgs( propertyName );
			Changed?.Invoke( this, e );
			PageCollection?.OnChildPageChanged( this, e );
		}

		/// <summary>
		/// Called by elements of this page when they change.
		/// </summary>
		public void OnChildChanged( Element.Element element, PropertyChangedEventArgs e )
		{
			ClearLinkIdCache();
			ThumbnailHandler.SetDirty();

			if ( _EventsEnabled < 0 )
			{
				lock ( _PendingChildChanges )
				{
					if ( element != null )
						_PendingChildChanges.Add( element );
				}

				return;
			}

			ChildElementChanged?.Invoke( element, e );
		}

		/// <summary>
		/// Called when an element providing SELRITRA information changed, which may move the
		/// lines connected to it.
		/// </summary>
		public void OnSelritraInfoChanged( Element.Element element, EventArgs e )
		{
			OnChildChanged( element, new PropertyChangedEventArgs( "SelritraInfo" ) );
		}

		/// <summary>
		/// Holds back the change events until the matching ResumeEvents.
		/// </summary>
		public void SuspendEvents()
		{
			if ( _EventsEnabled >= 0 )
				_ChangedPending = false;

			_EventsEnabled--;
		}

		/// <summary>
		/// With <paramref name="raisePendingEvents"/> false, changes made while suspended are
		/// dropped instead of being reported.
		/// </summary>
		public void ResumeEvents( bool raisePendingEvents = true )
		{
			_EventsEnabled++;
			if ( _EventsEnabled < 0 )
				return;

			Element.Element[] pending;
			lock ( _PendingChildChanges )
			{
				pending = _PendingChildChanges.ToArray();
				_PendingChildChanges.Clear();
			}

			var changedPending = _ChangedPending;
			_ChangedPending = false;

			if ( !raisePendingEvents )
				return;

			if ( changedPending )
				OnChanged( string.Empty );

			foreach ( var element in pending )
				ChildElementChanged?.Invoke( element, new PropertyChangedEventArgs( string.Empty ) );
		}

		/// <summary>
		/// Redraws the page without updating its data.
		/// </summary>
		public void Invalidate()
		{
			OnChildChanged( PageRoot, new PropertyChangedEventArgs( string.Empty ) );
		}

		/// <summary>
		/// Asks the report to update the data of this page. Without <paramref name="forceUpdate"/>
		/// a page that already has data is only updated when the report decides so.
		/// </summary>
		public void RequestUpdate( bool forceUpdate = false )
		{
			if ( forceUpdate )
				DataState = PageDataState.NeedsData;

			Report?.OnPageUpdateRequested( this, new RequestUpdateEventArgs( forceUpdate ) );
		}

		internal void OnTemplateChanged()
		{
			TemplateChanged?.Invoke( this, EventArgs.Empty );
		}

		internal void OnSizeChanged()
		{
			PerformPageLayout();
			SizeChanged?.Invoke( this, EventArgs.Empty );
		}

		#endregion

		#region Layout and links

		/// <summary>
		/// Arranges header, content and footer over the paper size.
		/// </summary>
		public void PerformPageLayout()
		{
			PageRoot.Transform.Size = PaperSize;
			PageRoot.Layout.InvalidateLayout();
			PageRoot.Layout.PerformLayout();
		}

		public void ClearLinkIdCache()
		{
			LinkIDCache.Clear();
		}

		/// <summary>
		/// Gives the page a new ID.
		/// </summary>
		public void MakeUniqueLinkID()
		{
			ID = PageID.Create();
		}

		/// <summary>
		/// Gives the page and every element on it new IDs; links between the elements are
		/// remapped.
		/// </summary>
		public void MakeUniqueLinkIDRecursively()
		{
			MakeUniqueLinkID();
			PageRoot.MakeUniqueLinkID();
			ClearLinkIdCache();
		}

		/// <summary>
		/// Moves the end points of the lines connected to the element to their best connection
		/// points.
		/// </summary>
		public void OptimizeLinks( Element.Element element )
		{
			OptimizeLinks( new[] { element } );
		}

		public void OptimizeLinks( IEnumerable<Element.Element> elements )
		{
			var changedElements = elements.Where( e => e != null ).ToArray();
			if ( changedElements.Length == 0 )
				return;

			foreach ( var line in this.FindAll<LineElement>( true ) )
			{
				if ( changedElements.Any( e => e != line && line.IsConnectedTo( e ) ) )
					line.OptimizeConnectionPoints();
			}
		}

		#endregion

		#region Data

		public bool HasGenericElements()
		{
			return this.GetElementsWithGenericDataBinding().Any();
		}

		/// <summary>
		/// The inspection plan entities bound on this page and its generated pages over all
		/// measurement layers. The entities do not depend on
		/// <paramref name="addIrregularTimeStamps"/>.
		/// </summary>
		public PageDataBindingInformation GetPageDataBindingInformationForAllLayer( RequestDataMode requestDataMode, bool addIrregularTimeStamps )
		{
			return GetPageDataBindingInformation( requestDataMode, null );
		}

		/// <summary>
		/// The inspection plan entities bound by the elements of one measurement layer.
		/// </summary>
		public PageDataBindingInformation GetPageDataBindingInformationForSpecificLayer( RequestDataMode requestDataMode = RequestDataMode.None, AmsID amsID = default( AmsID ), bool addIrregularTimeStamps = false )
		{
			return GetPageDataBindingInformation( requestDataMode, amsID );
		}

		/// <summary>
		/// Collects the entities of every element that needs its data binding for the given mode.
		/// The elements of the base page and of the pages generated from it are used, so all of
		/// them see the same entities.
		/// </summary>
		private PageDataBindingInformation GetPageDataBindingInformation( RequestDataMode requestDataMode, AmsID? amsID )
		{
			var dataProvider = DataProvider;
			var lookupService = dataProvider?.InspectionPlanService;
			if ( dataProvider == null )
				return PageDataBindingInformation.Create( lookupService );

			var basePage = this.GetBasePage();
			var pages = new List<Page> { basePage };
			if ( Report != null )
				pages.AddRange( Report.PageGenerator.GetGeneratedPages( basePage ) );

			var entities = new List<IInspectionPlanEntity>();
			foreach ( var page in pages.Distinct() )
			{
				IEnumerable<IDataBindingSource> sources = page.FindAll<Element.Element>( true ).Append<Element.Element>( page.PageRoot );
				if ( page is GeneratedPage generatedPage )
					sources = sources.Concat( generatedPage.GetDataBindingSources() );

				foreach ( var source in sources )
				{
					if ( amsID.HasValue && !SearchCriteriaSelector.Create( basePage, source ).AmsID.Equals( amsID.Value ) )
						continue;

					if ( !source.IsDataBindingEvaluationRequiredFor( requestDataMode ) )
						continue;

					entities.AddRange( dataProvider.DataBindingService.GetEntities( source, false ) );
				}
			}

			return PageDataBindingInformation.Create( lookupService, entities.Distinct().ToArray() );
		}

		/// <summary>
		/// Prepares the elements of the page before their data is fetched.
		/// </summary>
		internal void Prepare()
		{
			PageRoot.Prepare();
			foreach ( var element in this.FindAll( true ) )
				element.Prepare();
		}

		/// <summary>
		/// Lets the elements of the page take over their fetched data.
		/// </summary>
		public virtual void UpdateData()
		{
			PageRoot.UpdateData();
		}

		#endregion

		#region Rendering

		/// <summary>
		/// Draws the page content in millimetres.
		/// </summary>
		public void Render( DrawingContext dc, ReportRenderOptions renderOptions )
		{
			if ( IsDisposed )
				return;

			PerformPageLayout();
			PageRoot.Render( dc, renderOptions );
			OnSuccessfulRender( dc, renderOptions );
		}

		/// <summary>
		/// A page drawn for display schedules its thumbnail; the master page, drawn on other
		/// pages, does not.
		/// </summary>
		protected virtual void OnSuccessfulRender( DrawingContext dc, ReportRenderOptions renderOptions )
		{
			if ( renderOptions == ReportRenderOptions.Display && IsLoaded && Report != null )
				ThumbnailHandler.ScheduleUpdateThumbnail();
		}

		/// <summary>
		/// Lets the overlay listeners draw on top of the page.
		/// </summary>
		public void DoRenderOverlay( DrawingContext dc, ReportRenderOptions renderOptions )
		{
			RenderOverlay?.Invoke( this, new RenderedEventArgs( this, dc, renderOptions ) );
		}

		#endregion

		#region Copy

		/// <summary>
		/// Takes over the settings and parts of another page; the page keeps its own ID. Without
		/// <paramref name="includeContent"/> the content part is left empty, as generated pages
		/// fill it themselves.
		/// </summary>
		public void AssignValues( Page source, bool includeContent, IInstanceResolver instanceResolver )
		{
			if ( source == null )
				throw new ArgumentNullException( nameof( source ) );

			var id = ID;
			SuspendEvents();
			try
			{
				InMemorySnapshot.AssignValues( source, this, instanceResolver );
				ID = id;

				if ( !includeContent )
					Content.Children.Clear();
			}
			finally
			{
				ResumeEvents( false );
			}

			ClearLinkIdCache();
			OnTemplateChanged();
			OnChanged( string.Empty );
		}

		#endregion

		#region IPropertyAdjust

		public virtual void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
		}

		#endregion

		#region IExtendedSerializable

		public virtual void Serialize( IWritableNode node )
		{
			ID.Serialize( node, "Id" );

			if ( _PageDescription != null )
				node.WriteStringElement( "PageDescription", _PageDescription );

			if ( !string.IsNullOrEmpty( _Group ) )
				node.WriteStringElement( "Group", _Group );

			node.WriteBooleanElement( "Visible", _Visible );
			node.WriteBooleanElement( "IsFollowingPage", _IsFollowingPage );
			node.WriteBooleanElement( "UseMasterPage", _UseMasterPage );

			node.PushNode( "KeywordList" );
			_KeywordList.Serialize( node );
			node.PopNode();

			node.PushNode( "AdditionalPageInformation" );
			_AdditionalPageInformation.Serialize( node );
			node.PopNode();

			// Only the page binding of the root is stored; its children are the three parts, which
			// are written below into the existing part instances.
			node.PushNode( "PageDataBinding" );
			PageRoot.DataBinding.Serialize( node );
			node.PopNode();

			node.PushNode( "Header" );
			Header.Serialize( node );
			node.PopNode();

			node.PushNode( "Content" );
			Content.Serialize( node );
			node.PopNode();

			node.PushNode( "Footer" );
			Footer.Serialize( node );
			node.PopNode();
		}

		public virtual bool Deserialize( IReadableNode node )
		{
			switch ( node.Name )
			{
				case "Id":
					ID = PageID.Deserialize( node );
					return true;
				case "PageDescription":
					_PageDescription = node.ReadStringElement();
					return true;
				case "Group":
					_Group = node.ReadStringElement();
					return true;
				case "Visible":
					_Visible = node.ReadBooleanElement();
					return true;
				case "IsFollowingPage":
					_IsFollowingPage = node.ReadBooleanElement();
					return true;
				case "UseMasterPage":
					_UseMasterPage = node.ReadBooleanElement();
					return true;
				case "KeywordList":
					node.Deserialize( _KeywordList );
					return true;
				case "AdditionalPageInformation":
					node.Deserialize( _AdditionalPageInformation );
					return true;
				case "PageDataBinding":
					var dataBinding = new DataBinding();
					node.Deserialize( dataBinding );
					PageRoot.DataBinding = dataBinding;
					return true;
				case "Header":
					node.Deserialize( Header );
					return true;
				case "Content":
					node.Deserialize( Content );
					return true;
				case "Footer":
					node.Deserialize( Footer );
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Resets the values Serialize may leave out, so nothing survives from an earlier load.
		/// </summary>
		public virtual void BeginDeserialization( Version version )
		{
			SuspendEvents();
			_PageDescription = null;
			_Group = null;
			_Visible = true;
			_IsFollowingPage = false;
			_UseMasterPage = true;
			_KeywordList = new KeywordList();
			_AdditionalPageInformation = new AdditionalPageInformation();
		}

		public virtual void EndDeserialization( Version version )
		{
			ResumeEvents( false );
			ClearLinkIdCache();
			ThumbnailHandler.SetDirty();
		}

		#endregion

		#region Dispose

		public void Dispose()
		{
			if ( IsDisposed )
				return;

			IsDisposed = true;
			IsLoaded = false;
			ClearLinkIdCache();
			Disposed?.Invoke( this, EventArgs.Empty );

			Changed = null;
			ChildElementChanged = null;
			SizeChanged = null;
			TemplateChanged = null;
			RenderOverlay = null;
			Disposed = null;
		}

		#endregion

		public override string ToString()
		{
			return RawPageName + ": " + PageDescription;
		}
	}
}
