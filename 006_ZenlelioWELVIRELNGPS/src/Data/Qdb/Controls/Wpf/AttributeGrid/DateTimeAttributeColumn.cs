/*
 * Defines a date and time column that displays values as local time through
 * DateTimeAttributeTextBlock and edits them in a toolkit DateTimePicker whose Value is bound to
 * the column's Binding. The picker's default style builds on LightDateTimePickerStyle from the
 * light theme dictionary; it is created once on first use, sealed, and registered as the type's
 * default EditingElementStyle.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using static System.Windows.Controls.Control;
using static System.Windows.FrameworkElement;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public class DateTimeAttributeColumn : AttributeColumn
	{
		public DateTimeAttributeColumn(AbstractAttributeDefinition attribute, Func<object, IAttributeValueProviderViewModel> extractor = null) : base(attribute, extractor)
		{
			Type = typeof(DateTime);
		}

		private static Style _DefaultEditingElementStyle;
		/// <summary>
		/// As a static field initializer it is loaded before the static constructor asks
		/// DefaultEditingElementStyle for a style, which reads LightDateTimePickerStyle from it.
		/// </summary>
		private static readonly ResourceDictionary LightThemeDictionary = new ResourceDictionary {Source = new Uri("pack://application:,,,/UI;component/Styles/Light.xaml")};

		static DateTimeAttributeColumn()
		{
			EditingElementStyleProperty.OverrideMetadata(typeof(DateTimeAttributeColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
		}

		public static Style DefaultEditingElementStyle
		{
			get
			{
				if (_DefaultEditingElementStyle is null)
				{
					// Format and culture are fixed when the style is first built: "G" is the
					// general date with long time pattern of CurrentUICulture as it was at that
					// moment, so later culture changes do not reach the picker.
					var localStyle = new Style(typeof(DateTimePicker), LightThemeDictionary["LightDateTimePickerStyle"] as Style)
					                 {
						                 Setters =
						                 {
							                 new Setter(DateTimePicker.AllowSpinProperty, false),
							                 new Setter(DateTimePicker.FormatProperty, DateTimeFormat.Custom),
							                 new Setter(DateTimePicker.FormatStringProperty, @"G"),
							                 new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
							                 new Setter(DateTimePicker.TextAlignmentProperty, TextAlignment.Left),
							                 new Setter(DateTimePicker.KindProperty, DateTimeKind.Local),
							                 new Setter(DateTimePicker.CultureInfoProperty, CultureInfo.CurrentUICulture),
							                 new Setter(DateTimePicker.ShowButtonSpinnerProperty, false),
							                 new Setter(BorderThicknessProperty, new Thickness(0)),
							                 new Setter(PaddingProperty, new Thickness(0)),
							                 new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center),
							                 new Setter(DateTimePicker.TextAlignmentProperty, TextAlignment.Right),
							                 new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch)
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
			var elt = new DateTimeAttributeTextBlock(Attribute, Extractor);
			ApplyStyle(false, false, elt);
			return elt;
		}

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			// A new picker is made for each edit, so no binding carries over between rows.
			var picker = new DateTimePicker();
			BindingOperations.SetBinding(picker, DateTimePicker.ValueProperty, Binding);

			ApplyStyle(true, false, picker);
			return picker;
		}
	}
}
