/*
 * Gives interactive elements that implement ILabelElement one label in-place editor, created on
 * first request and then reused; all other elements get null.
 */
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Label;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public class InteractiveElementModificationHelper : ModificationHelper
	{
		private LabelInplaceEditor _InplaceEditor;

		public InteractiveElementModificationHelper( InteractiveElement element ) : base( element ) { }

		public override InplaceEditor InplaceEditor => this.Element is ILabelElement ? this._InplaceEditor ?? ( this._InplaceEditor = new LabelInplaceEditor() ) : (InplaceEditor)null;
	}
}
