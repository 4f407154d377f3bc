using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Element.Design;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    /// <summary>
    /// Base control for the floaty views
    /// </summary>
    public abstract class FloatyViewBase : UserControl
    {
        /// <summary> Gets or sets the context, in which the floaty runs. </summary>
        public IFloatyContext FloatyContext { get; protected set; }

        /// <summary> Gets or sets the view model. </summary>
        /// <value> The view model. </value>
        public abstract FloatyBaseViewModel ViewModel { get; set; }
    }
}
