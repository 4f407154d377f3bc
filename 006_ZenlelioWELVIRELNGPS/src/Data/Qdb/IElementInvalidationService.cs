/*
 * Raises an event, with the element and its status flag, when an element is invalidated.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public interface IElementInvalidationService {
		event EventHandler<ElementInvalidationEventArgs> ElementInvalidated;
	}
}
