/*
 * A read-only page collection with a change event and lookup or containment by PageID.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS {
	public interface IReadOnlyPageCollection : IReadOnlyCollection<Page> {
		event EventHandler Changed;

		Page this[PageID pageID] { get; }

		bool Contains(PageID pageId);
	}
}
