/*
 * Code-behind for the image view: it anchors the visualization menu below its button and opens it
 * on click. It also follows the current view model's PropertyChanged, moving the subscription
 * whenever DataContext changes. When measurement visibility, color scale or visualization mode
 * changes, it shows or hides the color range bar menu item and its separator together. A mouse
 * press closes open tooltips while the CAD editor reports itself dirty.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    public partial class InteractiveSelritraViewControl
    {
        public InteractiveSelritraViewControl()
        {
            this.InitializeComponent();
            // The context menu is anchored to the button and placed below it; the Click handler
            // only sets IsOpen.
            this.VisualizationButton.ContextMenu.PlacementTarget = this.VisualizationButton;
            this.VisualizationButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.DataContextChanged += this.InteractiveSelritraViewControl_DataContextChanged;
            this.PreviewMouseDown += this.InteractiveSelritraViewControl_PreviewMouseDown;
        }

        private InteractiveSelritraImageViewModel ViewModel => this.DataContext as InteractiveSelritraImageViewModel;

        private void InteractiveSelritraViewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops its changes from updating this control after
            // the context moves on.
            if (e.OldValue is InteractiveSelritraImageViewModel oldDataContext)
            {
                oldDataContext.PropertyChanged -= this.ViewModel_PropertyChanged;
            }

            if (e.NewValue is InteractiveSelritraImageViewModel newDataContext)
            {
                newDataContext.PropertyChanged += this.ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties affect the color range bar items, so other notifications
            // are ignored.
            if (e.PropertyName == nameof(InteractiveSelritraImageViewModel.ShowMeasurementData)
                || e.PropertyName == nameof(InteractiveSelritraImageViewModel.ColorScale)
                || e.PropertyName == nameof(InteractiveSelritraImageViewModel.VisualizationMode))
            {
                this.UpdateMeasurementContextIcons();
            }
        }

        private void VisualizationButton_Click(object sender, RoutedEventArgs e)
        {
            this.VisualizationButton.ContextMenu.IsOpen = true;
        }

        private void InteractiveSelritraViewControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so this runs before child controls handle the press; a
            // null view model counts as not dirty.
            if (this.ViewModel?.CadEditorViewModel.IsDirty ?? false)
            {
                this.ViewModel?.Model.CloseTooltips();
            }
        }

        private void UpdateMeasurementContextIcons()
        {
            if (this.ViewModel == null)
            {
                return;
            }

            // The menu item and separator always share one visibility. They are visible only while
            // measurement data is shown and the bar is applicable, and collapsed in every other
            // case.
            if (this.ViewModel.ShowMeasurementData)
            {
                this.ShowColorRangeBarMenuItem.Visibility =
                    this.ColorRangeBarSeparator.Visibility = this.ViewModel.IsShowColorRangeBarApplicable ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.ShowColorRangeBarMenuItem.Visibility =
                    this.ColorRangeBarSeparator.Visibility = Visibility.Collapsed;
            }
        }
    }
}
