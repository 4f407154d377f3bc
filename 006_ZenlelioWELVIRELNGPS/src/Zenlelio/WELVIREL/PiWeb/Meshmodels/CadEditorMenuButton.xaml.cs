/*
 * A WPF user control that opens its options context menu itself when the mouse is released over
 * the options button. With AutoPlacement on, the menu opens on the side facing the middle of a
 * reference element: Container, or else a UserControl found by GetVisualParent. Otherwise it drops
 * below the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels {
  /// <summary>
  ///   Interaction logic for CadEditorMenuButton.xaml
  /// </summary>
  public partial class CadEditorMenuButton : UserControl {
    /// <summary>
    /// Defaults to false, so menus open below unless this is set.
    /// </summary>
    public static readonly DependencyProperty AutoPlacementProperty = DependencyProperty.Register(nameof(AutoPlacement), typeof(bool), typeof(CadEditorMenuButton), new PropertyMetadata(false));

    public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register(nameof(Container), typeof(FrameworkElement), typeof(CadEditorMenuButton), new PropertyMetadata(null));

    /// <summary>
    ///   Default constructor.
    /// </summary>
    public CadEditorMenuButton() {
      this.InitializeComponent();
    }

    public bool AutoPlacement {
      get => (bool)this.GetValue(AutoPlacementProperty);
      set => this.SetValue(AutoPlacementProperty, value);
    }

    public FrameworkElement Container {
      get => (FrameworkElement)this.GetValue(ContainerProperty);
      set => this.SetValue(ContainerProperty, value);
    }

    private void OptionsButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e) {
      this.OptionsContextMenu.PlacementTarget = this.OptionsButton;
      // If Container is null and no UserControl is found, box is null and the menu opens below
      // even with AutoPlacement on.
      var box = this.Container ?? this.GetVisualParent<UserControl>();
      if (this.AutoPlacement && box != null) {
        // Both centres go to screen coordinates so they compare in one space however deeply the
        // button is nested.
        var containLocation = this.OptionsButton.TransformToScreen(new Point(this.OptionsButton.ActualWidth / 2, this.OptionsButton.ActualHeight / 2));
        var boxLocation = box.TransformToScreen(new Point(box.ActualWidth / 2, box.ActualHeight / 2));
        // Compares screen x of the two centres: a button left of the box's middle opens its menu
        // to the right, otherwise to the left, including when the centres are equal.
        this.OptionsContextMenu.Placement = containLocation.X < boxLocation.X ? PlacementMode.Right : PlacementMode.Left;
      } else {
        this.OptionsContextMenu.Placement = PlacementMode.Bottom;
      }

      this.OptionsContextMenu.IsOpen = true;
      // Marking it handled stops the mouse-up from reaching later handlers.
      e.Handled = true;
    }

    private void OptionsButton_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
      e.Handled = true;
    }
  }
}
