/*
 * Base view model for interactive element editors. It stores the page render mode through the base
 * class's Set helper.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
    using Zenlelio.WELVIREL.NGPS.Controls;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    public abstract class InteractiveElementEditorViewModelBase : ViewModelBase
    {
        private PageRenderMode _RenderMode;

        public PageRenderMode RenderMode
        {
            get => _RenderMode;
            set => Set(ref _RenderMode, value);
        }
    }
}
