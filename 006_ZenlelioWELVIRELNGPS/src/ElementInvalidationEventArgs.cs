/*
 * Event data for an invalidated element. Element and flag are set once in the constructor and
 * read-only after that. The flag's ordering gives precedence, where a higher value outranks a
 * lower one.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS {

	public class ElementInvalidationEventArgs : EventArgs {
		public ElementInvalidationEventArgs(Element.Element element, DataBindingStatusFlag flag) {
			this.Element = element;
			this.Flag = flag;
		}

		public Element.Element Element {
			get;
		}

		public DataBindingStatusFlag Flag {
			get;
		}
	}
}
