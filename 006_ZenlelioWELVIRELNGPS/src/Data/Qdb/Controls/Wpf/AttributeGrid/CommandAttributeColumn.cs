/*
 * Defines a data grid column whose cells display an attribute value as an AttributeTableTextBlock
 * and, during editing, show an EllipsisTextBox bound to the column's Binding and wired to a
 * command. Each row's command comes from CommandExtractor when that returns one and otherwise from
 * the column-wide Command, and the command parameter is the row item. The editing style is built
 * once on first use, sealed, and set as the type's default EditingElementStyle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using static System.Windows.Controls.Control;
using static System.Windows.FrameworkElement;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public class CommandAttributeColumn : AttributeColumn
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(CommandAttributeColumn));
		public static readonly DependencyProperty CommandExtractorProperty = DependencyProperty.Register(nameof(CommandExtractor), typeof(Func<object, ICommand>), typeof(CommandAttributeColumn));

		private static Style _DefaultEditingElementStyle;

		static CommandAttributeColumn()
		{
			EditingElementStyleProperty.OverrideMetadata(typeof(CommandAttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
		}

		public CommandAttributeColumn(AbstractAttributeDefinition attribute, Func<object, IAttributeValueProviderViewModel> extractor = null) : base(attribute, extractor)
		{
		}

		public Func<object, ICommand> CommandExtractor
		{
			get => (Func<object, ICommand>) GetValue(CommandExtractorProperty);
			set => SetValue(CommandExtractorProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand) GetValue(CommandProperty);
			set => SetCurrentValue(CommandProperty, value);
		}

		public static Style DefaultEditingElementStyle
		{
			get
			{
				if (_DefaultEditingElementStyle is null)
				{
					var localStyle = new Style(typeof(EllipsisTextBox))
					                 {
						                 Setters =
						                 {
							                 new Setter(BorderThicknessProperty, new Thickness(0)),
							                 new Setter(PaddingProperty, new Thickness(2, 0, 2, 0)),
							                 new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left),
							                 new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center),
							                 new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch),
							                 new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center)
						                 }
					                 };
					localStyle.Seal();

					_DefaultEditingElementStyle = localStyle;
				}

				return _DefaultEditingElementStyle;
			}
		}

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			var elt = new AttributeTableTextBlock(Attribute, Extractor);
			ApplyStyle(false, false, elt);
			return elt;
		}

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			var element = new EllipsisTextBox();
			BindingOperations.SetBinding(element, EllipsisTextBox.TextProperty, Binding);
			// An extractor that returns null for a row falls back to Command; with no extractor
			// set, Command is used for every row.
			element.Command = CommandExtractor?.Invoke(dataItem) ?? Command;
			// Path "." binds to the text box's own data context, which in a grid cell is the row
			// item, so the command receives the row.
			BindingOperations.SetBinding(element, EllipsisTextBox.CommandParameterProperty, new Binding(".")
			{
				Mode = BindingMode.OneWay
			});

			ApplyStyle(true, false, element);
			return element;
		}

		/// <summary>
		/// Focusing the inner text box lets typing start at once; the returned text is the value
		/// the grid keeps to restore if the edit is cancelled. Any other element gives null.
		/// </summary>
		protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
		{
			if (editingElement is EllipsisTextBox textBox)
			{
				textBox.FocusTextBox();
				return textBox.Text;
			}

			return null;
		}
	}
}
