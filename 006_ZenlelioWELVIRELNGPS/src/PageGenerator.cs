/*
 * Inserts generated pages after a parent page for elements that sit directly in a page part,
 * reusing pages already generated for that parent where it can. It removes them again by element,
 * by parent page or all at once. Four maps share the bookkeeping: generated pages per parent page
 * ID, the parent page of each element, the elements per parent page, and the pages each element
 * was given. Removal runs between BeginUpdate and EndUpdate, so the report's page collection holds
 * back its events until the whole change is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS
{
	public sealed class PageGenerator
	{
		internal PageGenerator( Report report, ILayoutProvider layoutProvider, IInstanceResolver instanceResolver, ISystemVarMonitor systemVarMonitor )
		{
			this._Report = report ?? throw new ArgumentNullException( "report" );
			this._LayoutProvider = layoutProvider ?? throw new ArgumentNullException( "layoutProvider" );
			this._InstanceResolver = instanceResolver ?? throw new ArgumentNullException( "instanceResolver" );
			this._SystemVarMonitor = systemVarMonitor ?? throw new ArgumentNullException( "systemVarMonitor" );
		}

		public GeneratedPage[] AllGeneratedPages
		{
			get
			{
				return this._AddedPages.Values.ToArray();
			}
		}

		/// <summary>
		/// Each call must be matched by EndUpdate, because page collection events stay suspended
		/// until ResumeEvents runs.
		/// </summary>
		public void BeginUpdate()
		{
			this._Report.Pages.SuspendEvents();
		}

		public void EndUpdate()
		{
			this._Report.Pages.ResumeEvents();
		}

		/// <summary>
		/// Returns null rather than throwing when the element has no page or is not a direct child
		/// of a page part; only a null element throws.
		/// </summary>
		public GeneratedPage GeneratePage( Element.Element element,
										   Page referencePage,
										   StaticDataBinding staticDataBinding = null,
										   Action<GeneratedPage> generateHandler = null,
										   Func<IDataBindingSource[]> dataBindingHandler = null )
		{
			if ( element == null )
			{
				throw new ArgumentNullException( "element" );
			}

			if ( element.Page == null )
			{
				return null;
			}

			generateHandler = generateHandler ?? NullGenerateHandler;

			var parentPage = element.Page;
			var pageToEdit = parentPage;

			if ( !( element.ParentContainer is PagePart ) )
			{
				Log.Info( "Page generation may only happen if the element is a direct child of a page part" );
				return null;
			}

			// When the parent page already has a following page, that page gets the static binding
			// and is handed to a new GeneratedPage as the page to edit.
			var followingPageToEdit = parentPage.PageCollection.GetFollowingPage( parentPage );
			var pageIsAlreadyGenerated = followingPageToEdit != null;

			// page already exists, we can edit it
			if ( pageIsAlreadyGenerated )
			{
				staticDataBinding?.ApplyTo( followingPageToEdit.PageRoot );
				pageToEdit = followingPageToEdit;
			}

			GeneratedPage result;

			// Pages are shared by position. If element A already got two pages for parent P and
			// element B now asks for its first, B's count of 0 is below 2, so B reuses P's page at
			// index 0 and only adds its handlers. B's third request finds a count of 2 and creates
			// a new page.
			if ( _ElementGeneratedPages[element].Count < _AddedPages[parentPage.ID].Count )
			{
				result = _AddedPages[parentPage.ID][_ElementGeneratedPages[element].Count];
				result?.Add( generateHandler, dataBindingHandler );
			}
			else
			{
				result = new GeneratedPage( parentPage, pageToEdit, _LayoutProvider, _InstanceResolver, _SystemVarMonitor, generateHandler, dataBindingHandler, pageIsAlreadyGenerated );
				result.MakeUniqueLinkID();
				staticDataBinding?.ApplyTo( result.PageRoot );
				// The new page goes into the parent's collection after referencePage and is
				// recorded under the parent page ID, so later elements of the same parent can
				// reuse it.
				parentPage.PageCollection.InsertAfter( result, referencePage );
				_AddedPages.Add( parentPage.ID, result );
			}

			_ElementPageMap[element] = parentPage;

			// Both the reuse path and the new-page path update these maps, and RemovePages relies
			// on them to find everything to undo.
			_PageElementMap.Add( parentPage, element );
			_ElementGeneratedPages.Add( element, result );

			return result;
		}

		private static void NullGenerateHandler( GeneratedPage page )
		{
		}

		public ICollection<GeneratedPage> GetGeneratedPages( Page parentPage )
		{
			if ( parentPage != null && this._AddedPages.ContainsKey( parentPage.ID ) )
			{
				return this._AddedPages[ parentPage.ID ];
			}
			else
			{
				return new GeneratedPage[0];
			}
		}

		/// <summary>
		/// Removing by element removes every page generated for that element's parent page,
		/// including pages that other elements of the same parent share.
		/// </summary>
		public void RemovePages( Element.Element element )
		{
			if ( element != null && this._ElementPageMap.ContainsKey( element ) )
			{
				this.RemovePages( this._ElementPageMap[ element ] );
			}
		}

		public void RemovePages( Page parentPage )
		{
			if ( ( parentPage?.PageCollection == null ) || !this._AddedPages.ContainsKey( parentPage.ID ) )
			{
				return;
			}

			this.BeginUpdate();

			// Pages leave the collection first and are disposed afterwards. Then the element
			// entries are cleared for every element recorded under this parent.
			parentPage.PageCollection.RemoveRange( this._AddedPages[ parentPage.ID ] );

			foreach ( var addedPage in this._AddedPages[ parentPage.ID ] )
			{
				addedPage.Dispose();
			}

			this._AddedPages.RemoveAll( parentPage.ID );

			foreach ( var element in this._PageElementMap[ parentPage ] )
			{
				this._ElementPageMap.Remove( element );
				this._ElementGeneratedPages.RemoveAll( element );
			}

			this._PageElementMap.RemoveAll( parentPage );

			this.EndUpdate();
		}

		public void RemoveAllPages()
		{
			if ( this._AddedPages.Count == 0 )
			{
				return;
			}

			try
			{
				this.BeginUpdate();
				// Only pages that are not disposed and still belong to a collection are removed
				// and disposed. The maps are cleared either way, and the finally block resumes
				// events even if a removal throws.
				foreach ( var page in this.AllGeneratedPages.Where( PageIsStillValid ) )
				{
					page.PageCollection.Remove( page );
					page.Dispose();
				}

				this._AddedPages.Clear();
				this._ElementPageMap.Clear();
				this._PageElementMap.Clear();
				this._ElementGeneratedPages.Clear();
			}
			finally
			{
				this.EndUpdate();
			}
		}

		private static bool PageIsStillValid( GeneratedPage page )
		{
			return !page.IsDisposed && page.PageCollection != null;
		}

		static readonly ILog Log = LogManager.GetLogger( "PageGenerator" );

		readonly Report _Report;
		readonly ILayoutProvider _LayoutProvider;
		readonly IInstanceResolver _InstanceResolver;
		readonly ISystemVarMonitor _SystemVarMonitor;

		readonly MultiDictionary<PageID, GeneratedPage> _AddedPages = new MultiDictionary<PageID, GeneratedPage>();
		readonly Dictionary<Element.Element, Page> _ElementPageMap = new Dictionary<Element.Element, Page>( default( ReferenceEqualityComparer<Element.Element> ) );
		readonly MultiDictionary<Page, Element.Element> _PageElementMap = new MultiDictionary<Page, Element.Element>( default( ReferenceEqualityComparer<Page> ) );
		readonly MultiDictionary<Element.Element, GeneratedPage> _ElementGeneratedPages = new MultiDictionary<Element.Element, GeneratedPage>( default( ReferenceEqualityComparer<Element.Element> ) );
	}
}
