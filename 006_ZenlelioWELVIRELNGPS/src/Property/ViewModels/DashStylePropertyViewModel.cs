/*
 * Builds the dash style picker for a property that may span several objects. Each of the fixed
 * styles becomes an item, and an item is marked selected only when all model values share one
 * distinct value equal to it.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;

using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class DashStylePropertyViewModel : EnumViewModelBase<DashStyle>
    {
        #region private members

        /// <summary>
        /// Fixed order of the offered choices; a model value outside this list leaves every item
        /// unselected.
        /// </summary>
        private static readonly DashStyle[] _DefaultDashes = {
            DashStyle.Solid,
            DashStyle.Dash,
            DashStyle.Dot,
            DashStyle.DashDot,
            DashStyle.DashDotDot
        };
        #endregion
        #region constructors
        public DashStylePropertyViewModel(IPropertyConnector<DashStyle> model, IPropertyMetadata metadata = null) : base(model, metadata)
        {
            List<IEnumItemViewModel> dashes = new List<IEnumItemViewModel>();

            DashStyle selectedValue;
            HasDifferentValues = !CompareHelper.HasOneDistinctValue(model.Values, out selectedValue);
            foreach (DashStyle dash in _DefaultDashes)
            {
                // With mixed values nothing is selected, so the picker shows no single style.
                dashes.Add(new DashStyleEnumItemViewModel(dash, selected: !HasDifferentValues && dash.Equals(selectedValue)));
            }

            Items = dashes;
        }
        #endregion
    }
}
