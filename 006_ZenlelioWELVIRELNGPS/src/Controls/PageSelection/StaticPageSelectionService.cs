/*
 * Keeps a page fixed at construction and a replaceable layer, raising PropertyChanged on every
 * layer assignment, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Controls.PageSelection
{
    public class StaticPageSelectionService : IPageSelectionService, INotifyPropertyChanged
    {
        private AmsLayer _SelectedLayer;

        public StaticPageSelectionService(Page selectedPage, AmsLayer selectedLayer = null)
        {
            SelectedPage = selectedPage;
            // Runs the notifying setter, but no handler can be attached yet, so nothing is raised.
            SelectedLayer = selectedLayer;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Get-only, so it never raises notifications.
        /// </summary>
        public Page SelectedPage { get; }

        public AmsLayer SelectedLayer
        {
            get => _SelectedLayer;
            set
            {
                _SelectedLayer = value;
                OnPropertyChanged(nameof(SelectedLayer));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
