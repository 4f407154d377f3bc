/*
 * Base class for context menus. It holds the elements a menu acts on, where the menu opened, the
 * owner control, and a MenuItems list for subclasses to fill. Initialize stores these values and
 * then calls EditObjectsChanged, the override point for rebuilding items. Subclasses bracket
 * actions with NotifyPreAction and NotifyPostAction.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    /// <summary>
    /// popup menu for view's context menu
    /// </summary>
    public class PopupMenu
    {
        public PopupMenu()
        {
            PopupLocation = UnitPoint.Zero;
            // An empty array means EditObject returns null before Initialize instead of throwing.
            EditObjects = new Element.Element[] { };

            MenuItems = new ObservableCollection<object>();
        }

        public event PreActionEventHandler PreAction;

        public event PostActionEventHandler PostAction;

        public string Name { get; protected set; }

        public ObservableCollection<object> MenuItems { get; protected set; }

        public virtual System.Windows.Controls.Image Image
        {
            get
            {
                return null;
            }
        }

        public Element.Element EditObject
        {
            get
            {
                // The last element is treated as the single edit object, or null when the array is
                // empty.
                return EditObjects.LastOrDefault();
            }
        }

        public Element.Element[] EditObjects { get; private set; }

        public UnitPoint PopupLocation { get; private set; }

        public Control OwnerForm { get; private set; }

        public SelectionHighlighter SelectionHighlighter { get; set; }

        public SelritraHighlighter SelritraHighlighter { get; set; }

        public void Initialize(System.Windows.Forms.Control owner, UnitPoint popupLocation, Element.Element[] editObjects)
        {
            OwnerForm = owner;
            PopupLocation = popupLocation;
            EditObjects = editObjects;

            // Runs after all three values are stored so overrides see the new owner, location and
            // elements.
            EditObjectsChanged();
        }

        protected virtual void EditObjectsChanged()
        {
        }

        protected void NotifyPreAction(string text, UndoRedoHint hint = UndoRedoHint.None, ElementID[] selectedElements = null)
        {
            // Raises the event only when a handler is attached. hint and selectedElements default
            // to None and null.
            if (PreAction != null)
            {
                PreAction(text, hint, selectedElements);
            }
        }

        protected void NotifyPostAction(string text, bool commit = true, ElementID[] selectedElements = null)
        {
            // commit defaults to true. Like PreAction, the event fires only when subscribed.
            if (PostAction != null)
            {
                PostAction(text, commit, selectedElements);
            }
        }
    }
}
