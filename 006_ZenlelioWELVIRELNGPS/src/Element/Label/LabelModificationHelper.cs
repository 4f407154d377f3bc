/*
 * Modification helper for label elements. It adds a connection handle to the base modification
 * points and can provide a LabelInplaceEditor, which is created once and then reused.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Design;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Modification helper for labels.
    /// </summary>
    public class LabelModificationHelper : ModificationHelper
    {
        private LabelInplaceEditor _InplaceEditor;
        private readonly Color[] _ColorScheme;
        private bool _InplaceEditorEnabled = true;

        /// <inheritdoc />
        public LabelModificationHelper(LabelElement element, Color[] colorScheme = null) : base(element)
        {
            // May be null; it is passed unchanged to the connection handle.
            _ColorScheme = colorScheme;
        }
        
        /// <summary>
        /// Determines whether an <see cref="InplaceEditor"/> is available.
        /// </summary>
        public bool InplaceEditorEnabled
        {
            get => _InplaceEditorEnabled;
            set => _InplaceEditorEnabled = value;
        }

        /// <inheritdoc />
        public override InplaceEditor InplaceEditor
        {
            get
            {
                // When disabled, null is returned, but any editor already created stays cached for
                // later reuse.
                if (InplaceEditorEnabled)
                {
                    if (_InplaceEditor == null)
                    {
                        _InplaceEditor = new LabelInplaceEditor();
                    }

                    return _InplaceEditor;
                }
                
                return null;
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the element does not implement
        /// IConnectedElementsProvider.
        /// </summary>
        private IConnectedElementsProvider ConnectedElementProvider => (IConnectedElementsProvider)Element;

        /// <inheritdoc />
        public override IEnumerable<ModificationPoint> ModificationPoints
        {
            get
            {
                IConnectedElementsProvider connectedElementProvider = ConnectedElementProvider;
                // A new list is built on every read: the base points plus one connection handle
                // that holds the element's connections as read at that moment.
                return new List<ModificationPoint>(base.ModificationPoints)
                {
                    new ConnectedElementModificationPoint(
                        connectedElementProvider,
                        connectedElementProvider.GetElementConnections(),
                        _ColorScheme)
                };
            }
        }
    }
}
