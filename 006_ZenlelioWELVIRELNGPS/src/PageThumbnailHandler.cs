/*
 * Caches a rendered thumbnail of one page, tracks whether it is out of date, and limits re-renders
 * to one per MaximumUpdateFrequency unless a caller bypasses that check. Updates run either at
 * once through GetThumbnail or UpdateThumbnail, or queued at background priority on the page's
 * dispatcher through ScheduleUpdateThumbnail. The report is told after each render attempt that
 * gets past the early checks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Threading;

using log4net;

using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS
{
    public class PageThumbnailHandler
    {
        public bool IsDirty { get; private set; } = true;


        public static readonly Size PageThumbnailSize = new Size( 512, 512 );
        public static readonly Size HighlightThumbnailSize = new Size( 1280, 1280 );
        public static TimeSpan MaximumUpdateFrequency = TimeSpan.FromSeconds( 5.0 );


        private readonly Page _Page;

        MemoryEfficientImage _Thumbnail;
        bool _IsUpdating;
        DateTime _CachedThumbnailTimestamp = DateTime.MinValue;

        public PageThumbnailHandler( Page page )
        {
            this._Page = page;
        }

		public bool HasThumbnail => this._Thumbnail != null;


        public MemoryEfficientImage GetThumbnail( bool cachedImage = false )
        {
            // With cachedImage true, a stale thumbnail is returned as it is. A render happens only
            // when there is no thumbnail at all or, without cachedImage, when it is dirty, and
            // that render ignores the time limit.
            if ( ( !cachedImage && IsDirty ) || this._Thumbnail == null )
            {
                UpdateThumbnail( true );
            }

            return this._Thumbnail;
        }

        public void ScheduleUpdateThumbnail()
        {
            // The _IsUpdating flag keeps repeated calls from queuing more than one background
            // update at a time.
            if ( !IsDirty || this._IsUpdating )
            {
                return;
            }

            this._IsUpdating = true;

            this._Page.SynchronizationContext.Dispatcher.BeginInvoke( new Action( () => UpdateThumbnail( false ) ),
                                                                      DispatcherPriority.Background );
        }

        public void UpdateThumbnail( bool ignoreTimestamp, bool ignoreDirty = false )
        {
            UpdateThumbnail( ignoreTimestamp, PageThumbnailSize, ignoreDirty );
        }

        public void UpdateThumbnail( bool ignoreTimestamp, Size thumbnailSize, bool ignoreDirty = false )
        {
            try
            {
                this._IsUpdating = true;

                if ( this._Page.IsDisposed )
                {
                    return;
                }

                // Queued updates pass ignoreTimestamp as false. After a render at 0 s, an update
                // at 3 s returns here without rendering and leaves the thumbnail dirty, while one
                // at 6 s renders.
                if ( ( DateTime.Now - this._CachedThumbnailTimestamp ) <= MaximumUpdateFrequency && !ignoreTimestamp )
                {
                    return;
                }

                if ( !IsDirty && this._Thumbnail != null && !ignoreDirty )
                {
                    return;
                }

                try
                {
                    if ( !this._Page.IsDisposed )
                    {
                        this._Thumbnail = ThumbnailHelper.RenderPageThumbnail( this._Page, thumbnailSize, ImageFitType.FitAndCrop );
                    }

                    // If rendering throws, these two lines are skipped, so the thumbnail stays
                    // dirty and the timestamp stays unchanged; the report is still notified.
                    IsDirty = false;
                    this._CachedThumbnailTimestamp = DateTime.Now;
                }
                catch ( Exception )
                {
                }

                this._Page.Report?.RaiseThumbnailUpdated( this._Page );
            }
            finally
            {
                this._IsUpdating = false;
            }
        }

        internal void SetInternalThumbnail( ChunkedMemoryBuffer thumbnail )
        {
            if ( thumbnail == null )
            {
                this._Thumbnail = null;
                // Clearing resets the timestamp to its minimum so that the next update is not held
                // back by the time limit.
                IsDirty = true;
                this._CachedThumbnailTimestamp = DateTime.MinValue;
            }
            else
            {
                this._Thumbnail = MemoryEfficientImage.Create( thumbnail, string.Empty );
                IsDirty = false;
                this._CachedThumbnailTimestamp = DateTime.Now;
            }
        }

        internal void SetDirty( bool dirty = true )
        {
            IsDirty = dirty;

            if ( this._Page.IsLoaded )
            {
                this._Page.Report?.RaiseThumbnailUpdated( this._Page );
            }
        }
    }
}
