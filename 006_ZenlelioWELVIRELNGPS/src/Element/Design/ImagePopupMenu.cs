/*
 * Builds the context menu for image elements on a page, with items to load an image file, drop
 * attached CAD data, toggle the coordinate system display, and add or remove connection points at
 * the click position. EditObjectsChanged recomputes which items are enabled and checked each time
 * the selection changes. It also caches the image connection point found near PopupLocation in
 * _SelectedConnectionPoint, which RemoveConnectionPoint_Click later removes. Each click handler
 * wraps its change in NotifyPreAction and NotifyPostAction, passing the item header, and then
 * marks the routed event as handled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;

using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.Forms.MessageBox;
using Separator = System.Windows.Controls.Separator;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class ImagePopupMenu : PopupMenu
    {
        #region Construction

        public ImagePopupMenu()
        {
            // The dialog is created once and reused for every OpenImage click; it offers only the
            // image filter, not the combined FileDialogFilter.
            OpenImageFileDialog = new OpenFileDialog { Title = ResourceHelper.Get(typeof(ImageElement), "OpenImageFile"), Filter = ImageDialogFilter };

            AddConnectionPoint = new MenuItem { Header = ResourceHelper.Get<ImagePopupMenu>("AddConnectionPoint.Text") };
            AutomationProperties.SetAutomationId(AddConnectionPoint, "AddConnectionPoint");
            AddConnectionPoint.Click += AddConnectionPoint_Click;

            RemoveConnectionPoint = new MenuItem { Header = ResourceHelper.Get<ImagePopupMenu>("RemoveConnectionPoint.Text") };
            AutomationProperties.SetAutomationId(RemoveConnectionPoint, "RemoveConnectionPoint");
            RemoveConnectionPoint.Click += RemoveConnectionPoint_Click;

            RemoveCadModel = new MenuItem { Header = ResourceHelper.Get<ImagePopupMenu>("RemoveCadModel.Text") };
            AutomationProperties.SetAutomationId(RemoveCadModel, "RemoveCadModel");
            RemoveCadModel.Click += RemoveCadModel_Click;

            OpenImage = new MenuItem { Header = ResourceHelper.Get<ImagePopupMenu>("OpenImage.Text"), Icon = ImageHelper.GetIcon(Icons16.folder_picture) };
            AutomationProperties.SetAutomationId(OpenImage, "OpenImageBarItem");
            OpenImage.Click += OpenImage_Click;

            ShowCoordinateSystem = new MenuItem { Header = ResourceHelper.Get<ImagePopupMenu>("ShowCoordinateSystem.Text") };
            AutomationProperties.SetAutomationId(ShowCoordinateSystem, "ShowCoordinateSystem");
            ShowCoordinateSystem.Click += ShowCoordinateSystem_Click;

            Name = ResourceHelper.Get<ImagePopupMenu>("ImagePopupMenu.Menu.Text");

            // Only this separator is kept in a field, so derived classes can reach it; the
            // separator between RemoveCadModel and ShowCoordinateSystem is an anonymous instance.
            SecondSeparator = new Separator();

            // The resulting order is image items, separator, coordinate-system toggle, separator,
            // then the connection-point items.
            MenuItems.Add(OpenImage);
            MenuItems.Add(RemoveCadModel);
            MenuItems.Add(new Separator());
            MenuItems.Add(ShowCoordinateSystem);
            MenuItems.Add(SecondSeparator);
            MenuItems.Add(AddConnectionPoint);
            MenuItems.Add(RemoveConnectionPoint);
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// File dialog filters are pipe-separated description/pattern pairs, so joining the two
        /// lists with "|" gives one filter that offers both image and CAD files.
        /// </summary>
        public static string FileDialogFilter
        {
            get { return ImageDialogFilter + "|" + CadDialogFilter; }
        }

        public static string ImageDialogFilter
        {
            get { return ResourceHelper.Get(typeof(ImageElement), "ImageFilesFilter"); }
        }

        public static string CadDialogFilter
        {
            get { return ModelLoader.SupportedFilesFilter; }
        }

        protected ImageElement ImageElement
        {
            // An explicit cast, so it returns null for no edit object and throws if the edit
            // object is not an ImageElement.
            get { return (ImageElement)EditObject; }
        }

        protected ImageElement[] ImageElements
        {
            get
            {
                // Each access allocates a new array; Array.Copy into an ImageElement[] throws if
                // any edit object is not an ImageElement.
                ImageElement[] imageElements = new ImageElement[EditObjects.Length];
                Array.Copy(EditObjects, imageElements, EditObjects.Length);
                return imageElements;
            }
        }

        #endregion Properties

        #region EditObject Handling

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Adding works on ImageElement alone, so it is only offered when exactly one object is
            // selected.
            AddConnectionPoint.IsEnabled = EditObjects.Length == 1;
            // Reset before the null check, so with no element every CAD-related item ends up
            // disabled and unchecked.
            RemoveCadModel.IsEnabled = false;
            ShowCoordinateSystem.IsEnabled = false;
            ShowCoordinateSystem.IsChecked = false;
            if (ImageElement == null) { return; }

            // Checked only when every selected element has CAD data and already shows its
            // coordinate system; a single element without CAD data leaves the item unchecked.
            ShowCoordinateSystem.IsChecked = ImageElements.All(i => i.CadData.HasCadData && i.IsViewCoordinateSystemVisible);
            // Both items are enabled as soon as any one selected element carries CAD data.
            RemoveCadModel.IsEnabled = ShowCoordinateSystem.IsEnabled = ImageElements.Any(i => i.CadData.HasCadData);

            // Hit tolerance around the click: a point 3 mm from PopupLocation is picked, one 6 mm
            // away is not.
            UnitValue radius = new UnitValue(5, PageUnit.Mm);
            // Cleared first so a point found for an earlier selection or click position cannot be
            // removed later.
            _SelectedConnectionPoint = null;
            RemoveConnectionPoint.IsEnabled = false;
            // Only the primary element's points are searched, and the loop stops at the first
            // point inside the radius, not necessarily the nearest one.
            foreach (ConnectionPoint connectionPoint in ImageElement.ConnectionPoints)
            {
                ImageConnectionPoint imageConnectionPoint = connectionPoint as ImageConnectionPoint;
                if (imageConnectionPoint != null)
                {
                    UnitPoint connectionPointLocation = imageConnectionPoint.GetLocation(ImageElement);
                    UnitValue connectionPointDistanceFromClick = connectionPointLocation.DistanceTo(PopupLocation);
                    if (connectionPointDistanceFromClick < radius)
                    {
                        _SelectedConnectionPoint = imageConnectionPoint;
                        RemoveConnectionPoint.IsEnabled = true;
                        break;
                    }
                }
            }
        }

        #endregion EditObject Handling

        #region Attributes

        protected OpenFileDialog OpenImageFileDialog;

        #endregion Attributes

        #region Handling

        /// <summary>
        /// Virtual so subclasses can apply the chosen file differently; any exception it throws is
        /// reported by OpenImage_Click instead of propagating.
        /// </summary>
        protected virtual void AssignImage(string filePath)
        {
            ImageElement.LoadImage(filePath);
        }

        private void OpenImage_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(OpenImage.Header as string);
            bool result = false;
            // A cancelled dialog skips loading and leaves result false.
            if (OpenImageFileDialog.ShowDialog(OwnerForm) == DialogResult.OK)
            {
                try
                {
                    AssignImage(OpenImageFileDialog.FileName);
                    result = true;
                }
                catch (Exception ex)
                {
                    // Shows the file name and the exception message; result stays false.
                    MessageBox.Show(OwnerForm, ResourceHelper.Format(typeof(ImageElement), "ImageLoadingFailed_Text", OpenImageFileDialog.FileName, ex.Message), ResourceHelper.Get(typeof(ImageElement), "ImageLoadingFailed_Caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Called on every path, including cancel and failure, so each pre-action is matched by
            // a post-action carrying the outcome.
            NotifyPostAction(OpenImage.Header as string, result);
            e.Handled = true;
        }

        private void RemoveCadModel_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(RemoveCadModel.Header as string);
            // Applies to the whole selection, including elements that have no CAD data.
            foreach (ImageElement imageElement in ImageElements)
            {
                imageElement.SetCadData(null);
            }

            NotifyPostAction(RemoveCadModel.Header as string);
            e.Handled = true;
        }

        private void AddConnectionPoint_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(AddConnectionPoint.Header as string);
            // PopupLocation is converted with Element2Global before being stored, and the new ID
            // is generated from the element's existing points.
            UnitPoint connectionPointLocation = ImageElement.Element2Global(PopupLocation);
            ImageElement.ConnectionPoints.Add(new ImageConnectionPoint(ImageElement, connectionPointLocation, ConnectionPointCollection.GenerateID(ImageElement.ConnectionPoints)));
            NotifyPostAction(AddConnectionPoint.Header as string);
            e.Handled = true;
        }

        private void RemoveConnectionPoint_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(RemoveConnectionPoint.Header as string);
            bool result = false;
            // Relies on the point cached by the last EditObjectsChanged; with none cached the
            // post-action reports false.
            if (_SelectedConnectionPoint != null)
            {
                ImageElement.ConnectionPoints.Remove(_SelectedConnectionPoint);
                result = true;
            }
            NotifyPostAction(RemoveConnectionPoint.Header as string, result);
            e.Handled = true;
        }

        private void ShowCoordinateSystem_Click(object sender, RoutedEventArgs e)
        {
            // The check is toggled by hand, and the new value is written to every selected
            // element. For example, with one element visible and one hidden the item starts
            // unchecked; a click sets both to visible.
            ShowCoordinateSystem.IsChecked = !ShowCoordinateSystem.IsChecked;
            NotifyPreAction(ShowCoordinateSystem.Header as string);
            foreach (ImageElement imageElement in ImageElements)
            {
                imageElement.IsViewCoordinateSystemVisible = ShowCoordinateSystem.IsChecked;
            }

            NotifyPostAction(ShowCoordinateSystem.Header as string);
            e.Handled = true;
        }

        #endregion Handling

        #region Controls

        protected MenuItem OpenImage;
        protected MenuItem AddConnectionPoint;
        /// <summary>
        /// Written by EditObjectsChanged and read by RemoveConnectionPoint_Click.
        /// </summary>
        private ImageConnectionPoint _SelectedConnectionPoint;
        protected MenuItem RemoveConnectionPoint;
        protected Separator FirstSeparator;
        protected Separator SecondSeparator;
        protected MenuItem RemoveCadModel;
        protected MenuItem ShowCoordinateSystem;

        #endregion Controls
    }
}
