using System.Collections.Generic;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Modification helper for handling element connections
    /// </summary>
    public class ConnectedElementModificationHelper : ModificationHelper
    {
        /// <summary>
        /// Modification helper for element connections
        /// </summary>
        /// <param name="element"></param>
        /// <param name="colorScheme">Colors, that one or more connected element can have.</param>
        public ConnectedElementModificationHelper(IConnectedElementsProvider element, Color[] colorScheme = null)
            : base((Element)element)
        {
            this._ColorScheme = colorScheme;
        }

        private readonly Color[] _ColorScheme;

        IConnectedElementsProvider ConnectedElementProvider
        {
            // The constructor only accepts an IConnectedElementsProvider, so this cast matches the
            // element passed in.
            get { return (IConnectedElementsProvider)Element; }
        }

        /// <inheritdoc />
        public override IEnumerable<ModificationPoint> ModificationPoints
        {
            get
            {
                var points = new List<ModificationPoint>(base.ModificationPoints);

                // A connection point is added after the base points each time the list is read,
                // using the provider's current connections.
                points.Add(new ConnectedElementModificationPoint(ConnectedElementProvider, ConnectedElementProvider.GetElementConnections(), this._ColorScheme));

                return points;
            }
        }
    }
}
