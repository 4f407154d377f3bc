/*
 * Edits a font style, or several selected ones at once, by splitting it into four sub-editors:
 * color, font family, size and the bold/italic/underline/strikeout flags. Each sub-editor gets its
 * own connector, which reads one aspect from every value in Model and writes through UpdateStyle.
 * UpdateStyle rebuilds each style with only that aspect changed and leaves the other aspects as
 * they were. RefreshRequested works out whether the values differ and picks the preview. Copy and
 * paste commands move a whole style through the clipboard, and paste also accepts a bare color.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using FontStyle = Zenlelio.WELVIREL.NGPS.Element.FontStyle;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Represents a viewmodel which is used to edit font <see cref="FontStyle"/> in the NGPS framework.
    /// </summary>
    public class FontStylePropertyViewModel : PropertyViewModelBase<FontStyle>, IPreviewable
    {
        #region Fields (2)

        /// <summary>
        /// Shows the size with up to two decimals and a " pt" suffix, and holds it at 1 or more in
        /// the units the size editor displays.
        /// </summary>
        private static readonly NumericPropertyMetadataAttribute SizePropertyMetadata = new NumericPropertyMetadataAttribute
        {
            Format = "0.## pt",
            MinValue = 1
        };

        /// <summary>
        /// The flag editor looks up its texts through this view model's type and shows them without
        /// labels.
        /// </summary>
        private static readonly EnumPropertyMetadataAttribute StylePropertyMetadata = new EnumPropertyMetadataAttribute
        {
            ResourceType = typeof(FontStylePropertyViewModel),
            ShowText = false
        };

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="FontStylePropertyViewModel"/> class.
        /// </summary>
        /// <param name="model">The viewmodel used to access the property.</param>
        /// <param name="metadata">The metadata used to specify some options.</param>
        public FontStylePropertyViewModel(IPropertyConnector<FontStyle> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            // Each connector returns one value per edited style, so a mixed selection can show in
            // the editor as differing. Writing changes only that one aspect in every style.
            var colorViewModel = new ColorPropertyViewModel(new UniversalPropertyConnector<Color, FontStyle>(
                        _ => from fontStyle in model.Values select fontStyle.Color,
                        (_, value) => UpdateStyle(color: value),
                        Model));

            var fontFamilyViewModel = new FontFamilyPropertyViewModel(new UniversalPropertyConnector<FontFamily, FontStyle>(
                                _ => from fontStyle in model.Values select fontStyle.Typeface.FontFamily,
                                (_, value) => UpdateStyle(family: value),
                                Model));

            // The editor works in the units of FontStyle.ToGdiFontSize. An edited value goes back
            // through ToWpfFontSize before it is stored, so both conversions must stay inverse to
            // each other.
            var sizeViewModel = new NumericValuePropertyViewModel(new UniversalPropertyConnector<double, FontStyle>(
                _ => from fonStyle in model.Values select FontStyle.ToGdiFontSize(fonStyle.Size),
                (_, value) => UpdateStyle(size: FontStyle.ToWpfFontSize(value)),
                Model), SizePropertyMetadata);

            // These four names are also the keys that GetStyleState and SetStyleState switch on,
            // so all three places must stay in step.
            var styleViewModel = new EnumPropertyViewModel(new SpecializedPropertyConnector<FontStyle, bool>(
                Model,
                new[] { "Bold", "Italic", "Underline", "StrikeOut" },
                GetStyleState,
                SetStyleState), StylePropertyMetadata);

            ColorEditor = new EditorViewModel(colorViewModel, ResourceHelper.Get<FontStyle>("Prop.Color"), ResourceHelper.Get<FontStyle>("Color"));
            FontFamilyEditor = new EditorViewModel(fontFamilyViewModel, ResourceHelper.Get<FontStyle>("Prop.Font"), ResourceHelper.Get<FontStyle>("Font"));
            SizeEditor = new EditorViewModel(sizeViewModel, ResourceHelper.Get<FontStyle>("Prop.Size"), ResourceHelper.Get<FontStyle>("Size"));
            StyleEditor = new EditorViewModel(styleViewModel, ResourceHelper.Get<FontStylePropertyViewModel>("Prop.Style"), ResourceHelper.Get<FontStylePropertyViewModel>("Style"));

            Refresh();
        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Gets the preview of the object.
        /// </summary>
        public IPreviewModel Preview { get; private set; }

        /// <summary>
        /// Gets the editor used to edit the color.
        /// </summary>
        public EditorViewModel ColorEditor { get; }

        /// <summary>
        /// Gets the editor used to edit the size.
        /// </summary>
        public EditorViewModel SizeEditor { get; }

        /// <summary>
        /// Gets the editor used to edit the font family.
        /// </summary>
        public EditorViewModel FontFamilyEditor { get; }

        /// <summary>
        /// Gets the editor used to edit the style.
        /// </summary>
        public EditorViewModel StyleEditor { get; }

        #endregion Properties

        #region Methods (8)

        // Private Methods (5) 

        private void SetStyleState(IPropertyConnector<FontStyle> propertyConnector, string name, bool value)
        {
            // Any name other than the first three, including "StrikeOut", falls to the strikeout
            // branch.
            switch (name)
            {
                case "Bold":
                    UpdateStyle(bold: value);
                    return;

                case "Italic":
                    UpdateStyle(italic: value);
                    return;

                case "Underline":
                    UpdateStyle(underline: value);
                    return;

                default:
                    UpdateStyle(strikeOut: value);
                    return;
            }
        }

        /// <summary>
        /// Yields one flag per edited style. For example, two selected styles where only one is
        /// bold give { true, false } for "Bold".
        /// </summary>
        private static IEnumerable<bool> GetStyleState(IPropertyConnector<FontStyle> propertyConnector, string name)
        {
            switch (name)
            {
                case "Bold":
                    return from fontStyle in propertyConnector.Values select fontStyle.IsBold;

                case "Italic":
                    return from fontStyle in propertyConnector.Values select fontStyle.IsItalic;

                case "Underline":
                    return from fontStyle in propertyConnector.Values select fontStyle.IsUnderlined;

                default:
                    return from fontStyle in propertyConnector.Values select fontStyle.IsStrikedOut;
            }
        }

        /// <summary>
        /// Called with performExecute false only to query whether the command is enabled. Copying
        /// needs every edited value to be equal, because only the single Model.Value is stored.
        /// </summary>
        private bool CanCopy(bool performExecute)
        {
            bool enabled = !HasDifferentValues;

            if (enabled && performExecute)
            {
                SerializableClipboardHelper.Store(Model.Value);
            }

            return enabled;
        }

        /// <summary>
        /// A stored font style wins over a stored color. A color replaces only the color of each
        /// edited style and keeps font, size and flags. If both reads return null, nothing changes,
        /// yet the command still reports true.
        /// </summary>
        private bool CanPaste(bool performExecute)
        {
            bool enabled = SerializableClipboardHelper.HasDataForFormats(SerializableClipboardHelper.Formats.Color, SerializableClipboardHelper.Formats.FontStyle);

            if (enabled && performExecute)
            {
                FontStyle style = SerializableClipboardHelper.GetFontStyle();
                if (style != null)
                {
                    Model.Value = style;
                    return enabled;
                }

                Color? color = SerializableClipboardHelper.GetColor();
                if (color != null)
                {
                    UpdateStyle(color: color);
                    return enabled;
                }
            }

            return enabled;
        }

        /// <summary>
        /// A null argument means "keep this aspect", so callers name only the one they change. For
        /// bold, null keeps the current weight, true sets Bold and false sets Normal. The
        /// decoration list is copied from each style, so editing it does not touch the original.
        /// </summary>
        private void UpdateStyle(Color? color = null, FontFamily family = null, double? size = null, bool? bold = null, bool? italic = null, bool? underline = null, bool? strikeOut = null)
        {
            Model.Values = from style in Model.Values
                           let weight = bold != null ? bold == true ? FontWeights.Bold : FontWeights.Normal : style.Typeface.Weight
                           let fontStyle = italic != null ? italic == true ? FontStyles.Italic : FontStyles.Normal : style.Typeface.Style
                           let decoration = new TextDecorationCollection(style.TextDecoration ?? new TextDecorationCollection())
                           select
                           ((Func<FontStyle>)(() =>
                               {
                                   // Before an underline is added, any existing underline entries
                                   // are taken out, so turning the underline on twice leaves a
                                   // single entry. Setting false only removes them.
                                   if (underline != null)
                                   {
                                       // ToList takes a snapshot first, because removing items
                                       // from a collection while iterating over it throws.
                                       decoration.Where(deco => deco.Location == TextDecorationLocation.Underline).ToList().ForEach(deco => decoration.Remove(deco));
                                       if (underline == true)
                                       {
                                           decoration.Add(TextDecorations.Underline);
                                       }
                                   }

                                   if (strikeOut != null)
                                   {
                                       decoration.Where(deco => deco.Location == TextDecorationLocation.Strikethrough).ToList().ForEach(deco => decoration.Remove(deco));
                                       if (strikeOut == true)
                                       {
                                           decoration.Add(TextDecorations.Strikethrough);
                                       }
                                   }

                                   // Freezing after all edits makes the collection read-only, so
                                   // any change to decorations has to come before this line.
                                   decoration.Freeze();
                                   // Stretch is always reset to Normal, whatever the style had
                                   // before.
                                   var typeface = new Typeface(family ?? style.Typeface.FontFamily, fontStyle, weight, FontStretches.Normal);
                                   try
                                   {
                                       // Building a throwaway FormattedText tests whether the
                                       // typeface and size can actually be rendered. If it throws,
                                       // that style is returned unchanged, so one bad combination
                                       // does not break the others.
                                       new FormattedText("dummy", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, (size ?? style.Size) * 0.26458333333333334, new SolidColorBrush(color ?? style.Color), 96.0);
                                   }
                                   catch (Exception)
                                   {
                                       return style;
                                   }

                                   var winColor = new SolidColorBrush(color ?? style.Color);
                                   return new FontStyle(winColor, typeface, size ?? style.Size, decoration);
                               }))();
        }

        protected override void RefreshRequested()
        {
            // HasDifferentValues is true when the edited styles are not all equal. Otherwise first
            // holds the shared style, which the preview displays.
            HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out FontStyle first);
            Preview = HasDifferentValues ? new DifferentValuesPreviewModel() as IPreviewModel : new FontStylePreviewModel(first, fontStyleViewModel: this);
            RaisePropertyChanged(nameof(Preview));
        }

        protected override void CommandsRequested(IList<CommandInfo> commands)
        {
            // Both commands use one delegate for the enabled check and the action, and
            // performExecute selects which of the two runs.
            commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
        }

        protected override bool FilteringRequested(string filter)
        {
            return CheckForFilter(filter, ColorEditor, SizeEditor, StyleEditor, Preview);
        }

        #endregion Methods
    }
}
