/*
 * Base view model for floating element editors. Assigning Elements stores the array and
 * immediately hands it to the subclass's OnModelChanged. The protected OnPreAction and
 * OnPostAction overloads raise the PreAction and PostAction events with a label, an undo hint or
 * commit flag, and selected element IDs that default to null.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
	public abstract class FloatyBaseViewModel : ViewModelBase, IFloatyContext
	{
		protected abstract void OnModelChanged(IEnumerable<Element> elements);

		private Element[] _Elements;
		public Element[] Elements
		{
			get { return _Elements; }
			set
			{
				// The field is stored before OnModelChanged runs, so an override that reads
				// Elements already sees the new array.
				_Elements = value;
				OnModelChanged(value);
			}
		}

		protected void OnPostAction(string text, bool commit)
		{
			OnPostAction(text, commit, null);
		}
		protected void OnPostAction(string text, bool commit, ElementID[] selectedElements)
		{
			PostAction?.Invoke(text, commit, selectedElements);
		}

		protected void OnPreAction(string text, UndoRedoHint hint)
		{
			OnPreAction(text, hint, null);
		}

		protected void OnPreAction(string text, UndoRedoHint hint, ElementID[] selectedElements)
		{
			PreAction?.Invoke(text, hint, selectedElements);
		}

		public event PreActionEventHandler PreAction;
		public event PostActionEventHandler PostAction;
	}
}
