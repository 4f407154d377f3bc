/*
 * Offers status image sets as enum choices in a property grid, each shown as a preview strip of
 * its four images. The constructor and RefreshRequested both read the connector's values; when
 * they hold one distinct value, the item whose model equals it is selected, otherwise the
 * selection is cleared. A value that matches none of DefaultStatusImages is appended as a custom
 * item held in _CustomItem. That item is rebuilt when it no longer matches or its image names no
 * longer hash to the value stored at creation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Class describing a visual representation of <see cref="StatusImages"/> as enum.
    /// </summary>
    public class StatusImagesPropertyViewModel : EnumViewModelBase<StatusImages>
    {
        /// <summary>
        /// Extra item for a value outside DefaultStatusImages; RefreshRequested filters it out of
        /// Items by reference before adding a replacement.
        /// </summary>
        private CustomItemViewModel _CustomItem;

        #region Constructor

        /// <summary>
        ///    Constructor of the StatusImagesPropertyViewModel class.
        /// </summary>
        /// <param name="model"><see cref="ObjectViewModelBase{T}.Model" />.</param>
        /// <param name="metadata"><see cref="PropertyViewModelBase.Metadata" />.</param>
        public StatusImagesPropertyViewModel(IPropertyConnector<StatusImages> model, IPropertyMetadata metadata = null) : base(model, metadata)
        {
            this.RegisterDefaultCopyPasteActions();
            StatusImages selectedValue;
            // Differing values across the connector mark the property as mixed.
            HasDifferentValues = !model.Values.HasOneDistinctValue(out selectedValue);
            Items = MakeItems(selectedValue);
            Refresh();
        }

        private List<IEnumItemViewModel> MakeItems(StatusImages selectedValue)
        {
            var items = new List<IEnumItemViewModel>(
                DefaultStatusImages.AllImages.Select(images => new EnumItemViewModel(images, images.ToString(), MakeImage(images), Equals(selectedValue, images))));

            if (selectedValue != null)
            {
                // A non-null value equal to none of the defaults gets its own selected item, so
                // the current choice stays visible in the list.
                if (!items.Any(item => item.IsSelected))
                {
                    items.Add(_CustomItem = new CustomItemViewModel(selectedValue, selectedValue.ToString(), MakeImage(selectedValue), true));
                }
            }

            return items;
        }
        #endregion

        #region Methods

        protected override void RefreshRequested()
        {
            StatusImages selectedValue;
            HasDifferentValues = !ModelT.Values.HasOneDistinctValue(out selectedValue);
            if (HasDifferentValues)
            {
                SelectedItem = null;
                return;
            }

            // Matching uses Equals on each item's model, so an existing custom item can match as
            // well.
            var selectedItem = Items.FirstOrDefault(item => Equals(item.Model, selectedValue));

            // ReSharper disable once InvertIf
            if (selectedItem == null || _CustomItem != null && !_CustomItem.IsImageValid)
            {
                // Runs when nothing matches, or when the custom item's image names changed since
                // it was built; the new item is created as selected, and SelectedItem is not
                // assigned on this path.
                Items = new List<IEnumItemViewModel>(Items.Where(item => item != _CustomItem))
                {
                    (_CustomItem = new CustomItemViewModel(selectedValue, selectedValue.ToString(), MakeImage(selectedValue), true))
                };
                return;
            }

            SelectedItem = selectedItem;
        }
        #endregion

        #region Helper Methods

        private class CustomItemViewModel : EnumItemViewModel
        {
            private readonly int _Hash;
            private readonly StatusImages _StatusImage;

            public CustomItemViewModel(StatusImages model, string name, ImageSource image, bool selected) : base(model, name, image, selected)
            {
                _StatusImage = model;
                _Hash = GetModelHash();
            }

            private int GetModelHash()
            {
                // Concatenates the item name and the four image names; IsImageValid compares this
                // against the hash taken in the constructor, so a later differing name makes it
                // false.
                return (Name + _StatusImage.NoneImage.Name + _StatusImage.OKImage.Name + _StatusImage.WarningImage.Name + _StatusImage.ErrorImage.Name).GetHashCode();
            }

            public bool IsImageValid => _Hash == GetModelHash();
        }
        #endregion

        #region Image Creation

        private static ImageSource MakeImage(StatusImages images)
        {
            var group = new DrawingGroup();
            using (var context = group.Open())
            {
                // The four images are placed left to right at x 0, 18, 36 and 54, each 16 by 16
                // with a 2 unit gap, giving a strip 70 units wide.
                context.DrawImage(images.NoneImage.GetImageSource(default(UnitSize), ReportRenderOptions.Display), new System.Windows.Rect(0, 0, 16, 16));
                context.DrawImage(images.OKImage.GetImageSource(default(UnitSize), ReportRenderOptions.Display), new System.Windows.Rect(18, 0, 16, 16));
                context.DrawImage(images.WarningImage.GetImageSource(default(UnitSize), ReportRenderOptions.Display), new System.Windows.Rect(36, 0, 16, 16));
                context.DrawImage(images.ErrorImage.GetImageSource(default(UnitSize), ReportRenderOptions.Display), new System.Windows.Rect(54, 0, 16, 16));
            }

            // Freezing returns an unmodifiable copy, which WPF lets other threads read.
            return (ImageSource)new DrawingImage(group).GetAsFrozen();
        }
        #endregion
    }
}
