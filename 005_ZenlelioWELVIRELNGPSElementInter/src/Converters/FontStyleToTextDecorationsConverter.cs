/*
 * Maps a font style object to WPF text decorations for data binding: each set flag adds one
 * decoration, and any other input yields UnsetValue so the binding uses its fallback; converting
 * back never produces a value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.Converters
{
    /// <summary>
    /// Converter to translate <see cref="FontStyle"/> into a <see cref="TextDecorationCollection"/>.
    /// </summary>
    public class FontStyleToTextDecorationsConverter : IValueConverter
    {
        #region Methods

        /// <inheritdoc />
        public object Convert ( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if (value is FontStyle fontStyle)
            {
                // A new collection on each call; if neither flag is set it stays empty, which
                // removes decorations rather than leaving the property unset.
                var textDecorations = new TextDecorationCollection ();

                if (fontStyle.IsUnderlined)
                    textDecorations.Add ( TextDecorations.Underline );

                // Both flags may be set, giving two entries.
                if (fontStyle.IsStrikedOut)
                    textDecorations.Add ( TextDecorations.Strikethrough );

                return textDecorations;
            }

            // Null input also fails the type pattern and ends here.
            return DependencyProperty.UnsetValue;
        }

        /// <inheritdoc />
        public object ConvertBack ( object value, Type targetType, object parameter, CultureInfo culture ) => DependencyProperty.UnsetValue;

        #endregion
    }
}
