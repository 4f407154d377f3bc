/*
 * Presents one report page as a thumbnail tile. Text and status properties are read from the page
 * and fall back to empty, zero or null once it is disposed. The thumbnail is produced lazily:
 * reading it while it is empty and not rendering starts a background render. UpdateThumbnail can
 * first regenerate a dirty or forced thumbnail at idle dispatcher priority and then re-renders.
 * Changes to the page's child elements are forwarded as a Status change.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class ReportPageViewModel : ViewModelBase<Page>
    {
        private readonly FlaggedPages _FlaggedPages;
        private bool _IsRendering;
        private ImageSource _Thumbnail;
        private bool _IsSelected;

        public ReportPageViewModel(Page model, FlaggedPages flaggedPages) : base(model)
        {
            // A null argument is replaced by a new instance so IsFlagged can call into it without
            // a null check.
            _FlaggedPages = flaggedPages ?? new FlaggedPages();
            model.ChildElementChanged += PageChanged;
        }

        public string Description => Model.IsDisposed ? string.Empty : Model.PageDescription;

        public string DisplayDescription => Model.IsDisposed ? string.Empty : Model.LocalizedPageDescription;

        /// <summary>
        /// One-based for display, so index 0 shows as 1; 0 is returned only for a disposed page.
        /// </summary>
        public int PageIndex => Model.IsDisposed ? 0 : Model.PageIndex + 1;

        public string Group => Model.IsDisposed ? string.Empty : Model.Group;

        public bool IsRendering
        {
            get => _IsRendering;
            set => Set(ref _IsRendering, value);
        }

        public Data.PageStatus.PageStatus Status => Model.IsDisposed ? null : Model.PageStatus;

        public Data.PageStatus.PageStatusFlag Flags => Status?.Flag ?? Data.PageStatus.PageStatusFlag.None;

        public ImageSource Thumbnail
        {
            get
            {
                // The render is async and builds the image on a worker thread, so the first read
                // returns null and bindings update later when the setter notifies.
                if (_Thumbnail is null && !IsRendering) RenderThumbnail();
                return _Thumbnail;
            }
            set => Set(ref _Thumbnail, value);
        }

        public bool IsSelected
        {
            get => _IsSelected;
            set => Set(ref _IsSelected, value);
        }

        public bool IsFlagged => _FlaggedPages.IsFlagged(Model);

        public double Width => Model.PaperSize.Width.AsMm;

        public double Height => Model.PaperSize.Height.AsMm;

        public async void UpdateThumbnail(bool force = false)
        {
            // Forcing clears the current image, notifying bindings, and regenerates it even when
            // the handler is not dirty.
            if (force) Thumbnail = null;
            if (Model.ThumbnailHandler?.IsDirty == true || force)
            {
                // The page is captured so the queued work can skip itself if the model was
                // replaced or disposed before it ran.
                var page = Model;
                // Awaiting the operation waits until the idle-priority regeneration has run, so
                // the render below picks up the new thumbnail.
                await Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    if (!Equals(page, Model) || page.IsDisposed) return;
                    IsRendering = true;
                    page.ThumbnailHandler?.UpdateThumbnail(ignoreTimestamp: true, ignoreDirty: true);
                    IsRendering = false;
                }));
            }

            // Runs even when nothing was regenerated, refreshing the image from the existing
            // thumbnail.
            RenderThumbnail();
        }

        private async void RenderThumbnail()
        {
            if (Model.IsDisposed) return;
            try
            {
                if (Model.ThumbnailHandler != null && Model.ThumbnailHandler.HasThumbnail)
                {
                    // The image is frozen on the worker thread because only a frozen Freezable may
                    // be used from the UI thread.
                    Thumbnail = await Task.Run(() => (ImageSource) Model.ThumbnailHandler.GetThumbnail(true)
                        .GetImageSource(Zenlelio.WELVIREL.Globals.UnitSize.Empty, ReportRenderOptions.Display)
                        .GetAsFrozen());
                }
            }
            catch
            {
                // ignored
                // case which triggers exception updates or trying to render disposed images e.g. 
                // after closing program
            }
        }

        private void PageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any child element change is reported as a Status change only.
            RaisePropertyChanged(nameof(Status));
        }

        public override void Cleanup()
        {
            // The field is cleared directly, so no change notification is raised during cleanup.
            _Thumbnail = null;
            base.Cleanup();
        }
    }
}
