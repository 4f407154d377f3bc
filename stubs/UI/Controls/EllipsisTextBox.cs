// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.EllipsisTextBox: a text box with a "..."
// button beside it that runs a command (e.g. opens an editor for the value).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class EllipsisTextBox : ContentControl
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string), typeof(EllipsisTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EllipsisTextBox));

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EllipsisTextBox));

		private readonly TextBox _TextBox = new TextBox();

		public EllipsisTextBox()
		{
			_TextBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Text)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });

			var button = new Button { Content = "...", Padding = new Thickness(2, 0, 2, 0) };
			button.SetBinding(Button.CommandProperty, new System.Windows.Data.Binding(nameof(Command)) { Source = this });
			button.SetBinding(Button.CommandParameterProperty, new System.Windows.Data.Binding(nameof(CommandParameter)) { Source = this });

			var panel = new DockPanel { LastChildFill = true };
			DockPanel.SetDock(button, Dock.Right);
			panel.Children.Add(button);
			panel.Children.Add(_TextBox);
			Content = panel;
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		/// <summary>Moves the keyboard focus into the text box.</summary>
		public void FocusTextBox()
		{
			_TextBox.Focus();
			_TextBox.SelectAll();
		}
	}
}
