/*
 * Shows a page's thumbnail inside a border whose colour follows the page's status flag. Assigning
 * Page disposes the previous image and resets the border. It then either loads an existing
 * thumbnail at once or schedules thumbnail generation on the current dispatcher at ContextIdle
 * priority. The scheduled work discards its result if Page was reassigned before it runs. Setting
 * Page to null leaves an empty box with the default border.
 */
using System;
using System.Drawing;
using System.Windows.Threading;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    public class PageStatusPictureBox : HighQualityPictureBox
    {
        private Page _Page;

        public Page Page
        {
            get
            {
                return _Page;
            }
            set
            {
                // The old image is detached from the control before disposal so the box never
                // holds a disposed image.
                if (Image != null)
                {
                    Image image = Image;
                    Image = null;
                    image.Dispose();
                }

                _Page = value;

                // Reset first, so a null page or a flag other than the three handled below keeps
                // the default border.
                BorderColor = SystemColors.ActiveBorder;
                if (value != null)
                {
                    switch (value.PageStatus.Flag)
                    {
                        case PageStatusFlag.Error:
                            BorderColor = Color.Red;
                            break;
                        case PageStatusFlag.Warning:
                            BorderColor = Color.Orange;
                            break;
                        case PageStatusFlag.Ok:
                            BorderColor = Color.Green;
                            break;
                    }

                    if (Page.ThumbnailHandler.HasThumbnail == false)
                    {
                        // Ensure proper async thumbnail update when PageThumbnailHandler was not initialized recently
                        Page capturedPage = Page;
                        // The deferred work compares capturedPage with the current Page, so a box
                        // reassigned in the meantime, as UpdateStates does on each scroll, does
                        // not receive a stale thumbnail.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            // Make sure that the page has not changed in the mean time
                            if (capturedPage != null && Equals(capturedPage, Page))
                            {
                                PageThumbnailHandler thumbnailHandler = capturedPage.ThumbnailHandler;
                                if (thumbnailHandler != null)
                                {
                                    thumbnailHandler.UpdateThumbnail(false, false);
                                    MemoryEfficientImage thumbnail = thumbnailHandler.GetThumbnail(true);
                                    if (thumbnail != null)
                                    {
                                        Image = thumbnail.GetImage();
                                    }
                                }
                            }
                        }));
                    }
                    else
                    {
                        // This path is taken only when HasThumbnail reports an existing thumbnail,
                        // so it is loaded synchronously.
                        Image = value.ThumbnailHandler.GetThumbnail(true).GetImage();
                    }
                }
            }
        }
    }
}
