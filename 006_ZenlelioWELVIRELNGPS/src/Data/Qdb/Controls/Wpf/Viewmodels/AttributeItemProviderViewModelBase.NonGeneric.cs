/*
 * Gives the non-generic AttributeItemProviderViewModelBase a public parameterless constructor that
 * performs no setup.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    internal partial class AttributeItemProviderViewModelBase
    {
        public AttributeItemProviderViewModelBase()
        {

        }
    }
}
