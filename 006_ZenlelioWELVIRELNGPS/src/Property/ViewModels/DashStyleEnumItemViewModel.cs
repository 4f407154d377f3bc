/*
 * Wraps one GDI+ dash style as a selectable list item and exposes the matching WPF dash pattern,
 * so a picker can draw a preview line for each style.
 */
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;

using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class DashStyleEnumItemViewModel : EnumItemViewModel
    {
        #region constructors
        public DashStyleEnumItemViewModel(System.Drawing.Drawing2D.DashStyle model, bool selected) : base(model, null, null, selected)
        {
            // Only the dash array of the created WPF style is kept for binding.
            DashStyle = PenStyle.CreateWpfDashStyle(model, 3.0d).Dashes;
        }
        #endregion
        #region public properties
        public DoubleCollection DashStyle
        {
            get; private set;
        }

        #endregion
    }
}
