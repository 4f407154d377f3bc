/*
 * Holds an immutable text style: a frozen solid brush, a WPF typeface, a size in 1/96-inch units
 * and a frozen set of text decorations. It converts to and from GDI+ fonts and builds WPF
 * FormattedText objects for drawing. Text that overflows a box can be shortened with an ellipsis
 * at the end, or with one in the middle that keeps the head and tail of the text. Serialize writes
 * only the values that differ from DefaultFontStyle, and Deserialize starts from those defaults,
 * so the two must stay paired. The shared DefaultFontStyle instance is returned for any
 * deserialized style equal to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Enum;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.Plot;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FlowDirection = System.Windows.FlowDirection;
using FontFamily = System.Windows.Media.FontFamily;
using Size = System.Windows.Size;

namespace Zenlelio.WELVIREL.NGPS.Element
{
   [ResourceSerializable( typeof( FontStyle ), "Serialize", "Deserialize", null )]
   [EditorProperty( PresenterType = typeof( FontStylePropertyViewModel ) )]
   public sealed class FontStyle : ICloneable
   {
      #region attributes

      /// <summary>
      /// These converters turn typeface parts into invariant strings and back, so Serialize and
      /// Deserialize round-trip the same text in any culture.
      /// </summary>
      private static readonly FontFamilyConverter FontFamilyConverter = new FontFamilyConverter();
      private static readonly FontWeightConverter FontWeightConverter = new FontWeightConverter();
      private static readonly FontStyleConverter FontStyleConverter = new FontStyleConverter();
      private static readonly FontStretchConverter FontStretchConverter = new FontStretchConverter();

      #endregion
      #region constants

      /// <summary>
      /// Static initializers run in the order they are written, so DefaultTypeface and StandardSize
      /// must stay above DefaultFontStyle. Its parameterless constructor reads them through the
      /// property initializers.
      /// </summary>
      private static readonly Typeface DefaultTypeface = new Typeface( "Arial" );
      private static readonly FontConverter FontConverter = new FontConverter();
      /// <summary>
      /// The default size is 10 pt, which is 10 / 72 * 96 ≈ 13.333 WPF units.
      /// </summary>
      private static readonly double StandardSize = ToWpfFontSize( 10 );

      /// <summary>
      /// The normal font style.
      /// </summary>
      public static readonly FontStyle DefaultFontStyle = new FontStyle();

      /// <summary>
      /// Caches the measured pixel width of "M". Zero means not yet measured, so a font that
      /// measures 0 wide is measured again on every read.
      /// </summary>
      private int _SingleCharacterFontWidth;

      #endregion
      #region constructors

      /// <summary>
      /// Constructor
      /// </summary>
      public FontStyle()
      {
         // The property initializer creates an empty collection, and freezing it makes the default
         // style's decorations read-only like those of every other constructor.
         TextDecoration.Freeze();
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="color">
      /// </param>
      public FontStyle( SolidColorBrush color )
      {
         // Storing a frozen copy of the brush keeps later changes to the caller's brush from
         // reaching this style.
         Brush = (SolidColorBrush)color.GetAsFrozen();

         TextDecoration.Freeze();
      }

      public FontStyle( SolidColorBrush color, FontStyle style )
         : this( color, style.Typeface, style.Size, style.TextDecoration )
      {
      }

      public FontStyle( SolidColorBrush color, Typeface typeface )
         : this( color, typeface, DefaultFontStyle.Size, null )
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="color">
      /// The color.
      /// </param>
      /// <param name="typeface">
      /// The typeface
      /// </param>
      /// <param name="size">
      /// The size of the font in wpf units (1/96 inch).
      /// </param>
      public FontStyle( SolidColorBrush color, Typeface typeface, double size )
         : this( color, typeface, size, null )
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="color">
      /// The color.
      /// </param>
      /// <param name="typeface">
      /// The typeface
      /// </param>
      /// <param name="size">
      /// The size of the font in wpf units (1/96 inch).
      /// </param>
      /// <param name="textDecorations">
      /// The text decorations
      /// </param>
      public FontStyle( SolidColorBrush color, Typeface typeface, double size, TextDecorationCollection textDecorations )
      {
         // Every other member reads Typeface without a null check, so a null value is rejected
         // here.
         if ( typeface == null )
         {
            throw new ArgumentNullException( "typeface", "Typeface can not be null!" );
         }

         Brush = (SolidColorBrush)color.GetAsFrozen();
         Typeface = typeface;
         Size = size;

         // A null collection becomes a new empty frozen one, so TextDecoration is never null when
         // this constructor finishes.
         if ( textDecorations == null )
         {
            TextDecoration = new TextDecorationCollection();
            TextDecoration.Freeze();
         }
         else
         {
            TextDecoration = (TextDecorationCollection)textDecorations.GetAsFrozen();
         }
      }

      /// <summary>
      /// Wraps the colour in a new frozen brush, then takes the full constructor path.
      /// </summary>
      public FontStyle( Color color, Typeface typeface, double size, TextDecorationCollection textDecorations )
         : this( Color2FrozenBrush( color ), typeface, size, textDecorations )
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="color">
      /// The color.
      /// </param>
      /// <param name="font">
      /// The font
      /// </param>
      public FontStyle( SolidColorBrush color, Font font )
      {
         Brush = (SolidColorBrush)color.GetAsFrozen();

         // GDI+ fonts carry only bold and italic flags, so the weight, style and stretch map to
         // Bold/Normal, Italic/Normal and always Normal stretch.
         System.Windows.FontStyle fontStyle = font.Italic ? FontStyles.Italic : FontStyles.Normal;
         FontWeight fontWeight = font.Bold ? FontWeights.Bold : FontWeights.Normal;
         FontStretch fontStretch = FontStretches.Normal;

         Typeface = new Typeface( new FontFamily( font.Name ), fontStyle, fontWeight, fontStretch );
         // The GDI+ size is read in points and converted. For example, 12 pt becomes 16 WPF units.
         Size = ToWpfFontSize( font.SizeInPoints );

         // The collection from the property initializer is still unfrozen here, so Add succeeds.
         // It is frozen only after both flags are applied.
         if ( font.Underline )
         {
            TextDecoration.Add( TextDecorations.Underline );
         }

         if ( font.Strikeout )
         {
            TextDecoration.Add( TextDecorations.Strikethrough );
         }

         TextDecoration.Freeze();
      }

      public FontStyle( Color color, Font font )
         : this( Color2FrozenBrush( color ), font )
      {
      }

      public FontStyle( Color color, FontStyle style )
         : this( Color2FrozenBrush( color ), style.Typeface, style.Size, style.TextDecoration )
      {
      }

      #endregion
      #region properties

      [Style( false )]
      [I18NDescription( "Color", typeof( FontStyle ) )]
      [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
      public Color Color
      {
         get
         {
            return Brush.Color;
         }
      }

      [Style( false )]
      [I18NDescription( "Font", typeof( FontStyle ) )]
      [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
      public Font Font
      {
         // Each read builds a new System.Drawing.Font. That font holds a GDI+ handle, and whoever
         // reads it should dispose it.
         get
         {
            return ToGdiPlusFont();
         }
      }

      [Browsable( false )]
      public SolidColorBrush Brush { get; } = Brushes.Black;

      [Style( false )]
      [I18NDescription( "Typeface", typeof( FontStyle ) )]
      [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
      [Browsable( false )]
      public Typeface Typeface { get; } = DefaultTypeface;

      [Style( false )]
      [I18NDescription( "Size", typeof( FontStyle ) )]
      [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
      [Browsable( false )]
      public double Size { get; } = StandardSize;

      [Style( false )]
      [I18NDescription( "TextDecoration", typeof( FontStyle ) )]
      [I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
      [Browsable( false )]
      public TextDecorationCollection TextDecoration { get; } = new TextDecorationCollection();

      public bool IsBold
      {
         get
         {
            return Typeface.Weight == FontWeights.Bold;
         }
      }

      public bool IsItalic
      {
         get
         {
            return Typeface.Style == FontStyles.Italic;
         }
      }

      public bool IsUnderlined
      {
         get
         {
            // Tests whether the first entry of the framework's Underline collection is in this
            // style's decorations. Deserialize and the Font constructor add those same entries.
            return TextDecoration.Contains( TextDecorations.Underline[0] );
         }
      }

      public bool IsStrikedOut
      {
         get
         {
            return TextDecoration.Contains( TextDecorations.Strikethrough[0] );
         }
      }

      [Browsable(false)]
      public int SingleCharacterFontWidth
      {
         // The first read measures with a temporary GDI+ font and disposes it. Later reads return
         // the cached value. "M" is used as the widest common glyph.
         get
         {
            if (_SingleCharacterFontWidth > 0)
               return _SingleCharacterFontWidth;

             using (Font font = ToGdiPlusFont())
               _SingleCharacterFontWidth = TextRenderer.MeasureText("M", font).Width;

             return _SingleCharacterFontWidth;
         }
      }

      private static SolidColorBrush Color2FrozenBrush( Color color )
      {
         var brush = new SolidColorBrush( color );

         brush.Freeze();

         return brush;
      }

      #endregion
      #region formatted text

      public FormattedText CreateFormattedText( string text )
      {
         return CreateFormattedText( text, System.Windows.Size.Empty );
      }

      public FormattedText CreateFormattedText( string text, Size size )
      {
         return CreateFormattedText( text, size, false );
      }

      public FormattedText CreateFormattedText( string text, Size size, bool wordWrap )
      {
         return CreateFormattedText( text, size, wordWrap, false, ContentAlignment.MiddleLeft );
      }

      public FormattedText CreateFormattedText( string text, Size size, bool wordWrap, ContentAlignment alignment )
      {
         return CreateFormattedText( text, size, wordWrap, false, alignment );
      }

      /// <summary>
      /// The WPF size is converted to millimetres and used as the em size of the formatted text.
      /// For example, 13.333 units * 25.4 / 96 ≈ 3.528.
      /// </summary>
      public FormattedText CreateFormattedText( string text, Size size, bool wordWrap, bool ellipsisAlignmentMiddle, ContentAlignment alignment )
      {
         double sizeInMm = Size * ( 25.4 / 96.0 );
         // Size.Empty has negative-infinity dimensions and is passed through unchanged. Any other
         // width is capped at this limit before it becomes MaxTextWidth.
         Size targetBoundingBox = size.IsEmpty ? size : new Size( Math.Min( size.Width, 3.579139e+06 ), size.Height );
         // Alignment and decorations are applied after the text object exists, because the helper
         // and SetTextDecorations both work on the finished FormattedText.
         FormattedText measuringText = CreateFormattedTextInternal( text, targetBoundingBox, sizeInMm, wordWrap, ellipsisAlignmentMiddle );

         DrawingHelper.ApplyContentAlignment( measuringText, alignment );

         if ( TextDecoration.Count > 0 )
         {
            measuringText.SetTextDecorations( TextDecoration );
         }

         // Size.Empty's negative-infinity height skips this step. Otherwise the height is raised
         // to at least one line plus 0.1. For example, with sizeInMm 3.528, line spacing 1.2 and
         // underline thickness 0.1, the minimum is 3.528 * 1.3 + 0.1 ≈ 4.69.
         if ( targetBoundingBox.Height > 0 )
         {
            measuringText.MaxTextHeight = Math.Max( targetBoundingBox.Height, sizeInMm * ( Typeface.FontFamily.LineSpacing + Typeface.UnderlineThickness ) + 0.1 );
         }

         // The value is discarded. The read makes the metrics compute now, after every setting
         // above is in place.
         _ = measuringText.Height;

         return measuringText;
      }

      /// <summary>
      /// Middle ellipsis is tried only when word wrap and middle alignment are both requested. If
      /// the text already fits, or no glyph typeface is found, this falls back to end-of-text
      /// character ellipsis. Without word wrap, the width limit is 0.
      /// </summary>
      private FormattedText CreateFormattedTextInternal( string text, Size targetBoundingBox, double sizeInMm, bool wordWrap, bool ellipsisAlignmentMiddle )
      {
         string newText;

         // When the middle ellipsis applies, the shortened text is laid out with no trimming,
         // because it was sized to the box width already.
         if ( wordWrap && ellipsisAlignmentMiddle && AddEllipsisInMiddle( text, targetBoundingBox, sizeInMm, out newText ) )
         {
            return GetFormattedText( newText, sizeInMm, TextTrimming.None, targetBoundingBox.Width );
         }

         return GetFormattedText( text, sizeInMm, TextTrimming.CharacterEllipsis, wordWrap ? targetBoundingBox.Width : 0.0 );
      }

      /// <summary>
      /// Adds glyph widths while taking characters alternately from the front and the back, and
      /// stops at the first one that would push the total plus the ellipsis past the box width. For
      /// "abcdef", if 'a', 'f' and 'b' fit but 'e' does not, the result is "a" + ellipsis + "f".
      /// Returns false when the whole text fits.
      /// </summary>
      private bool AddEllipsisInMiddle( string text, Size targetBoundingBox, double sizeInMm, out string newText )
      {
         newText = text;
         GlyphTypeface glyphTypeface;

         if ( string.IsNullOrEmpty( text ) || !Typeface.TryGetGlyphTypeface( out glyphTypeface ) )
            return false;

         // Line breaks become spaces, so the shortened result is a single line. The original text
         // is kept when nothing is cut.
         string textWithoutLineBreaks = text.Replace( Environment.NewLine, " " );
         double width = 0;
         int replaceStart = 0;
         int replaceEnd = textWithoutLineBreaks.Length;

         string ellipsis;
         double ellipsisWidth;
         GetEllipsis( glyphTypeface, out ellipsis, out ellipsisWidth );
         // Advance widths from GlyphTypeface are in em units, so they are multiplied by the em
         // size to get layout units.
         ellipsisWidth *= sizeInMm;

         for ( int i = 0; i < textWithoutLineBreaks.Length ; i++ )
         {
            // Even steps move forward from index 0 and odd steps move back from the end. For
            // length 6 the order is 0, 5, 1, 4, 2, 3.
            int index = i % 2 == 0 ? i / 2 : textWithoutLineBreaks.Length - 1 - ( i - 1 ) / 2;
            width += GetGlyphWidth( glyphTypeface, textWithoutLineBreaks[index] ) * sizeInMm;

            if ( width + ellipsisWidth > targetBoundingBox.Width )
            {
               newText = textWithoutLineBreaks.Substring( 0, replaceStart ) + ellipsis + textWithoutLineBreaks.Substring( replaceEnd );
               return true;
            }

            // replaceStart and replaceEnd are updated only after a character fits. They mark where
            // the front prefix ends and where the kept tail begins.
            if ( i % 2 == 0 )
               replaceStart = i / 2;

            if ( i % 2 == 1 )
               replaceEnd = textWithoutLineBreaks.Length - 1 - ( i - 1 ) / 2;
         }

         return false;
      }

      /// <summary>
      /// A null text becomes an empty string. An infinite width becomes 0, the value FormattedText
      /// treats as no width limit.
      /// </summary>
      private FormattedText GetFormattedText( string text, double emSize, TextTrimming textTrimming, double maxTextWidth )
      {
         return new FormattedText(
            text ?? "",
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            Typeface,
            emSize,
            Brush,
            1.0 )
         {
            Trimming = textTrimming,
            MaxTextWidth = !double.IsInfinity( maxTextWidth ) ? maxTextWidth : 0
         };
      }

      /// <summary>
      /// Uses the single ellipsis character "…" (U+2026) if the font maps it. Otherwise it uses
      /// three periods, whose width is three times the period's advance width.
      /// </summary>
      private static void GetEllipsis( GlyphTypeface typeface, out string glyph, out double width )
      {
         if ( typeface.CharacterToGlyphMap.ContainsKey( 0x2026 ) )
         {
            glyph = "…";
            width = typeface.AdvanceWidths[typeface.CharacterToGlyphMap[0x2026]];
         }
         else
         {
            glyph = "...";
            width = typeface.AdvanceWidths[typeface.CharacterToGlyphMap[0x002E]] * 3;
         }
      }

      /// <summary>
      /// A character the font does not map gets the average of all positive advance widths, so the
      /// width estimate still grows for every character.
      /// </summary>
      private static double GetGlyphWidth( GlyphTypeface typeface, int glyphKey )
      {
         ushort identifier;

         if ( typeface.CharacterToGlyphMap.TryGetValue( glyphKey, out identifier ) )
            return typeface.AdvanceWidths[identifier];

         return typeface.AdvanceWidths.Values.Where( x => x > 0 ).Average();
      }

      #endregion

      #region methods

      public override string ToString()
      {
         // The colour is converted to a GDI+ colour so a known colour name can be shown. Otherwise
         // "#" is prefixed to the colour's name.
         System.Drawing.Color color = WpfTools.CreateNamedColor( WpfTools.ConvertColor( Brush.Color ) );

         // Size * 0.75 converts WPF units to points. For example, 13.333 shows as "13.33". The
         // full output looks like "Arial; 13.33; Black".
         return new StringBuilder()
            .Append( Typeface.FontFamily.Source ).Append( "; " )
            .Append( Math.Round( Size * 0.75, 2 ).ToString( CultureInfo.CurrentUICulture ) ).Append( "; " )
            .Append( color.IsNamedColor ? color.Name : "#" + color.Name )
            .ToString();
      }

      public Font ToGdiPlusFont()
      {
         // A zero or negative size falls back to the 10 pt default, so the GDI+ font always gets a
         // positive size.
         double size = Size.IsGreaterThan( 0.0 ) ? Size : StandardSize;
         System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;

         if ( IsBold )
         {
            style |= System.Drawing.FontStyle.Bold;
         }

         if ( IsItalic )
         {
            style |= System.Drawing.FontStyle.Italic;
         }

         if ( IsUnderlined )
         {
            style |= System.Drawing.FontStyle.Underline;
         }

         if ( IsStrikedOut )
         {
            style |= System.Drawing.FontStyle.Strikeout;
         }

         // Convert them to pt from Wpf Units
         return new Font( Typeface.FontFamily.Source, (float)ToGdiFontSize( size ), style );
      }

      #endregion
      #region equality

      /// <summary>
      /// Colour, size and typeface must match. Decorations are compared as sets: the counts must
      /// match and every entry here must appear in the other collection.
      /// </summary>
      public override bool Equals( object obj )
      {
         var fontStyle = obj as FontStyle;

         if ( fontStyle == null )
         {
            return false;
         }

         if ( ReferenceEquals( fontStyle, this ) )
         {
            return true;
         }

         bool result = fontStyle.Brush.Color.Equals( Brush.Color ) &&
                       fontStyle.Size.IsEqualTo( Size ) &&
                       fontStyle.Typeface.Equals( Typeface );

         ICollection<TextDecoration> textDecoration = TextDecoration;
         ICollection<TextDecoration> fontStyleTextDecoration = fontStyle.TextDecoration;

         // Constructors always set a collection, so this branch covers only null collections. Two
         // nulls count as equal; a single null does not.
         if ( textDecoration == null || fontStyleTextDecoration == null )
         {
            return result && textDecoration == null && fontStyleTextDecoration == null;
         }

         result &= textDecoration.Count == fontStyleTextDecoration.Count;

         foreach ( TextDecoration td in TextDecoration )
         {
            result &= fontStyleTextDecoration.Contains( td );
            if ( !result )
            {
               break;
            }
         }

         return result;
      }

      public override int GetHashCode()
      {
         // Decorations are left out of the hash. Styles that differ only in decorations share a
         // hash but are still unequal under Equals.
         return Brush.Color.GetHashCode() ^ Size.GetHashCode() ^ Typeface.GetHashCode();
      }

      #endregion

      #region conversion

      /// <summary>
      /// Converts the wpf font size to gdi+ font size.
      /// </summary>
      /// <param name="wpfFontSize">
      /// Size of the wpf font.
      /// </param>
      /// <returns>
      /// </returns>
      public static double ToGdiFontSize( double wpfFontSize )
      {
         // 96 WPF units make one inch and 72 points make one inch. For example, 16 units become 12
         // pt.
         return wpfFontSize / 96.0 * 72.0;
      }

      public static double ToWpfFontSize( double gdiFontSize )
      {
         return gdiFontSize / 72.0 * 96.0;
      }

      #endregion

      #region serialization

      /// <summary>
      /// Writes only what differs from the defaults. A default style produces just an empty
      /// Typeface node.
      /// </summary>
      public void Serialize( IWritableNode node )
      {
         if ( !Size.IsEqualTo( DefaultFontStyle.Size ) )
         {
            node.WriteDoubleElement( "Size", Size );
         }
         // The Typeface node is pushed even if none of its parts differ. Deserialize then sees an
         // empty node and builds the default typeface.
         node.PushNode( "Typeface" );

         if ( Typeface.FontFamily != DefaultTypeface.FontFamily )
         {
            // The family goes in an attribute, while weight, style and stretch go in child
            // elements. Deserialize reads both forms.
            node.WriteStringAttribute( "Family", FontFamilyConverter.ConvertToInvariantString( Typeface.FontFamily ) );
         }

         if ( Typeface.Weight != DefaultTypeface.Weight )
         {
            node.WriteStringElement( "FontWeight", FontWeightConverter.ConvertToInvariantString( Typeface.Weight ) );
         }

         if ( Typeface.Style != DefaultTypeface.Style )
         {
            node.WriteStringElement( "FontStyle", FontStyleConverter.ConvertToInvariantString( Typeface.Style ) );
         }

         if ( Typeface.Stretch != DefaultTypeface.Stretch )
         {
            node.WriteStringElement( "FontStretch", FontStretchConverter.ConvertToInvariantString( Typeface.Stretch ) );
         }

         node.PopNode();

         if ( Brush.Color != DefaultFontStyle.Brush.Color )
         {
            node.WriteColorElement( "Color", Brush.Color );
         }

         // Decorations are reduced to their distinct locations and joined with ", ", for example
         // "Underline, Strikethrough". Pens and offsets are not written.
         if ( TextDecoration != null && TextDecoration.Any() )
         {
            var buffer = new HashSet<TextDecorationLocation>();
            foreach ( TextDecoration decoration in TextDecoration )
            {
               buffer.Add( decoration.Location );
            }

            var textDecoration = new StringBuilder();
            foreach ( TextDecorationLocation location in buffer )
            {
               if ( textDecoration.Length > 0 )
               {
                  textDecoration.Append( ", " );
               }

               textDecoration.Append( location );
            }

            node.WriteStringElement( "TextDecoration", textDecoration.ToString() );
         }
      }

      /// <summary>
      /// Starts from the default values and applies child nodes in document order, so a later node
      /// overrides an earlier one. For example, a Size node after a Font node wins over the Font's
      /// size.
      /// </summary>
      public static FontStyle Deserialize( IReadableNode rootNode )
      {
         double size = DefaultFontStyle.Size;
         SolidColorBrush color = DefaultFontStyle.Brush;
         Typeface typeface = DefaultFontStyle.Typeface;
         TextDecorationCollection textDecoration = DefaultFontStyle.TextDecoration;

         foreach ( IReadableNode node in rootNode.ReadNodes() )
         {
            switch ( node.Name )
            {
               // A Font node holds a GDI+ font string. It supplies size, typeface and decorations,
               // but its colour is ignored because a black brush is used only as a placeholder.
               case "Font":
                  using ( var font = (Font)FontConverter.ConvertFromInvariantString( node.ReadStringElement() ) )
                  {
                     var style = new FontStyle( Brushes.Black, font );

                     size = style.Size;
                     typeface = style.Typeface;
                     textDecoration = style.TextDecoration;
                  }
                  break;
               case "Color":
                  color = (SolidColorBrush)( new SolidColorBrush( node.ReadColorElement() ) ).GetAsFrozen();
                  break;
               case "Size":
                  size = node.ReadDoubleElement();
                  break;
               case "TextDecoration":
                  textDecoration = new TextDecorationCollection();
                  // Each token is parsed as a decoration location and mapped to the matching
                  // framework decoration. These are the same entries that IsUnderlined and
                  // IsStrikedOut look for.
                  foreach ( string s in new StringTokenizer( node.ReadStringElement(), ", " ) )
                  {
                     switch ( EnumParser<TextDecorationLocation>.Parse( s ) )
                     {
                        case TextDecorationLocation.Baseline:
                           textDecoration.Add( TextDecorations.Baseline[0] );
                           break;

                        case TextDecorationLocation.OverLine:
                           textDecoration.Add( TextDecorations.OverLine[0] );
                           break;

                        case TextDecorationLocation.Strikethrough:
                           textDecoration.Add( TextDecorations.Strikethrough[0] );
                           break;

                        case TextDecorationLocation.Underline:
                           textDecoration.Add( TextDecorations.Underline[0] );
                           break;
                     }
                  }
                  // Freezing matches the frozen collections made by the constructors.
                  textDecoration.Freeze();
                  break;
               case "Typeface":
                   FontFamily family = DefaultTypeface.FontFamily;
                   FontWeight weight = DefaultTypeface.Weight;
                   System.Windows.FontStyle fontStyle = DefaultTypeface.Style;
                   FontStretch stretch = DefaultTypeface.Stretch;

                  // A FontFamily child element is read after the Family attribute, so it wins when
                  // both are present.
                  if ( node.HasAttribute("Family" ) )
                     family = (FontFamily)FontFamilyConverter.ConvertFromInvariantString( node.ReadStringAttribute( "Family" ));

                  foreach (IReadableNode subNode in node.ReadNodes())
                  {
                     switch ( subNode.Name )
                     {
                        case "FontFamily":
                           family = (FontFamily)FontFamilyConverter.ConvertFromInvariantString( subNode.ReadStringElement() );
                           break;
                        case "FontWeight":
                           weight = (System.Windows.FontWeight)FontWeightConverter.ConvertFromInvariantString( subNode.ReadStringElement() );
                           break;
                        case "FontStyle":
                           fontStyle = (System.Windows.FontStyle)FontStyleConverter.ConvertFromInvariantString( subNode.ReadStringElement() );
                           break;
                        case "FontStretch":
                           stretch = (FontStretch)FontStretchConverter.ConvertFromInvariantString( subNode.ReadStringElement() );
                           break;
                     }
                  }

                   typeface = new Typeface( family, fontStyle, weight, stretch );
                   break;
            }
         }

         var resultStyle = new FontStyle( color, typeface, size, textDecoration );

         // Any style equal to the default is replaced by the shared DefaultFontStyle instance.
         if ( Equals( resultStyle, DefaultFontStyle ) )
         {
            resultStyle = DefaultFontStyle;
         }

         return resultStyle;
      }

      #endregion

      #region ICloneable Members

      /// <summary>
      /// Builds a new instance with the same brush, typeface, size and decorations through the
      /// brush-and-style constructor. The frozen members make sharing them safe.
      /// </summary>
      public object Clone()
      {
         return new FontStyle( this.Brush, this );
      }

      #endregion
   }
}
