/*
 * Exposes every page in a PageCollection's AllPages list as a read-only collection and forwards
 * Changed subscriptions straight to that collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Layout;

namespace Zenlelio.WELVIREL.NGPS
{
	public class ReadOnlyAllPagesCollectionAdapter : IReadOnlyPageCollection
	{
		private readonly PageCollection _PageCollection;

		public ReadOnlyAllPagesCollectionAdapter( PageCollection pageCollection )
		{
			this._PageCollection = pageCollection ?? throw new ArgumentNullException( "pageCollection" );
		}

		/// <summary>
		/// Handlers are attached to the underlying collection itself, so removing one through this
		/// adapter detaches it there as well.
		/// </summary>
		public event EventHandler Changed
		{
			add
			{
				this._PageCollection.Changed += value;
			}

			remove
			{
				this._PageCollection.Changed -= value;
			}
		}

		/// <summary>
		/// Lookups scan AllPages one page at a time, and the indexer returns null when no page has
		/// the ID.
		/// </summary>
		public Page this[PageID pageID] => this._PageCollection.AllPages.FirstOrDefault( p => p.ID == pageID );

		public bool Contains( PageID pageId ) => this._PageCollection.AllPages.Any( p => p.ID == pageId );

		public IEnumerator<Page> GetEnumerator() => this._PageCollection.AllPages.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public int Count => this._PageCollection.AllPages.Count;
	}
}
