/*
 * Code-behind for a resource dictionary that adjusts each editor container an editor list box
 * creates. A created container gets a half-transparent background and a data-context handler that
 * runs once. That handler adds a new 24-wide first column and shifts every existing child one
 * column right. For selectable view models, it also adds a check box bound to IsEnabled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Property.DataTemplates
{
	/// <summary>
	/// Interaktionslogik für LabelDataConditionTemplate.xaml
	/// </summary>
	public partial class LabelDataConditionTemplate : ResourceDictionary
	{
		#region Fields

		private static readonly Brush BackgroundBrush = new SolidColorBrush(SystemColors.ControlColor) { Opacity = 0.5 };
		#endregion Private Fields

		#region Private Methods
		private void EditorListBox_OnItemCreated(object sender, RoutedEventArgs e)
		{
			var copyContainer = (EditorContainer)e.OriginalSource;
			copyContainer.Background = BackgroundBrush;

			copyContainer.DataContextChanged += EditorListBoxItem_OnDataContextChanged;
		}

		
		private void EditorListBoxItem_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            var copyContainer = (EditorContainer)sender;
            copyContainer.ColumnDefinitions.Insert(0, new ColumnDefinition() { Width = new GridLength(24) });

            foreach (var child in copyContainer.Children.OfType<UIElement>())
            {
                // Children are shifted before the check box is added, so the check box keeps the
                // default column 0, which is the new 24-wide column.
                Grid.SetColumn(child, Grid.GetColumn(child) + 1);
            }



            if (e.NewValue is LabelDataConditionViewModel.SelectableEditorViewModel)
            {
                var checkBox = new CheckBox()
	            {
                 VerticalAlignment = VerticalAlignment.Top,
		          Height = 32,
		          VerticalContentAlignment = VerticalAlignment.Center,
                 Margin = new Thickness(8,0,0,0),
                 Style = this["LightCheckBoxStyle"] as Style
                };

	            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsEnabled"));

                copyContainer.Children.Add(checkBox);
            }

            // Unsubscribing after the first run stops a later data-context change from inserting a
            // second column and shifting the children again.
            copyContainer.DataContextChanged -= EditorListBoxItem_OnDataContextChanged;
        }

		#endregion Private Methods
	}
}
