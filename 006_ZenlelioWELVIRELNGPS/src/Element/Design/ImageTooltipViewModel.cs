/*
 * Backs a tooltip that shows an image kept as raw bytes and lets the user open it in an external
 * program or save it to disk. The constructor decodes the bytes into a bitmap once, and both
 * commands write out those same bytes. Failures in open and save are shown as dialogs through
 * Messenger instead of being thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class ImageTooltipViewModel : ViewModelBase
    {
        #region Construction

        public ImageTooltipViewModel(string fileName, byte[] imageData)
        {
            Filename = fileName;
            _ImageData = imageData;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The stream wraps the stored byte array itself, so the bitmap and the commands share
            // one buffer.
            bitmapImage.StreamSource = new MemoryStream(_ImageData);
            bitmapImage.EndInit();
            Image = bitmapImage;
        }

        #endregion Construction

        #region Properties

        public ICommand OpenCommand
        {
            // Each read creates a new Command bound to ExecuteOpen.
            get { return new Command(ExecuteOpen); }
        }

        public ICommand SaveCommand
        {
            get { return new Command(ExecuteSave); }
        }

        public BitmapSource Image { get; }

        public string Filename { get; }

        public IMessenger Messenger => MessengerInstance;

        public bool IsPinned
        {
            get { return _IsPinned; }

            set { Set(ref _IsPinned, value); }
        }

        #endregion Properties

        #region Handling

        private void ExecuteOpen()
        {
            try
            {
                // Appending the original file name keeps its extension, so the shell can pick the
                // program associated with the image type. For example, a temp name followed by
                // "_part.png" ends in ".png".
                string tempFilePath = Path.GetTempFileName() + "_" + Path.GetFileName(Filename);
                File.WriteAllBytes(tempFilePath, _ImageData);
                System.Diagnostics.Process.Start(tempFilePath);

                // Deletion is put off until application exit because the external program may
                // still have the file open.
                ApplicationInteropHelper.ScheduleExitAction(() =>
                {
                    File.Delete(tempFilePath);
                });
            }

            catch (Exception exc)
            {
                Messenger.ShowDialog(ResourceHelper.Get<ImageTooltipViewModel>("Error"),
                                     ResourceHelper.Format<ImageTooltipViewModel>("OpenError", exc));
            }
        }

        private void ExecuteSave()
        {
            // The save dialog is requested by message; the callback receives its result and the
            // chosen path.
            Messenger.Send(new SaveFileDialogMessage((result, file) =>
            {
                // Treats both false and null (no answer) as a cancel.
                if (result != true)
                {
                    return;
                }

                try
                {
                    File.WriteAllBytes(file, _ImageData);
                }

                catch (Exception exc)
                {
                    Messenger.ShowDialog(ResourceHelper.Get<ImageTooltipViewModel>("Error"),
                                         ResourceHelper.Format<ImageTooltipViewModel>("SaveError", exc));
                }
            }) { FileName = Filename, InitialPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) });
        }

        #endregion Handling

        #region Attributes

        private readonly byte[] _ImageData;
        private bool _IsPinned;

        #endregion Attributes
    }
}
