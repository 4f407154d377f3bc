/*
 * A floaty view model that shows the font, color, size, centering, bold and italic state of the
 * selected label elements and writes user changes back to every label. OnModelChanged subscribes
 * to each LabelElement's Changed event, loads the backing fields directly and raises one refresh
 * for all properties. Because it bypasses the setters, loading never runs an edit. Each public
 * setter calls Set and runs its Execute method only when the value really changed. Each Execute
 * method wraps its edit of all labels in OnPreAction, with a localized action text, and
 * OnPostAction. Grow and shrink step through a fixed size table via GetMatchingFontSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.NGPS.Globals;
using GalaSoft.MvvmLight.CommandWpf;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// ViewModel for the floaty of a label element.
    /// </summary>
    public class LabelElementFloatyViewModel : FloatyBaseViewModel
    {
        #pragma warning disable CS1591

        /// <summary>
        /// Localized action texts, one per kind of edit, passed to OnPreAction by the matching
        /// Execute method.
        /// </summary>
        public static readonly string FontChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("FontFamily");

        public static readonly string SizeChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("FontSize");

        public static readonly string BoldChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("Bold");

        public static readonly string ItalicChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("Italic");

        public static readonly string CenterChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("Center");

        public static readonly string SizeGrowText = ResourceHelper.Get<LabelElementFloatyViewModel>("Grow");

        public static readonly string SizeShrinkText = ResourceHelper.Get<LabelElementFloatyViewModel>("Shrink");

        public static readonly string ColorChangeText = ResourceHelper.Get<LabelElementFloatyViewModel>("FontColor");

        /// <summary>
        /// Size table for the integral mode of GetMatchingFontSize, in GDI units; it must stay
        /// sorted ascending because the index search counts smaller entries.
        /// </summary>
        private static readonly double[] AvailableFontSizes = { 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, 120, 150, 200 };

        private bool _IsBold;

        private bool _IsCentered;

        private bool _IsItalic;

        private Color _SelectedColor;

        private FontFamily _SelectedFont;

        private double _SelectedSize;

        /// <summary>
        /// A new RelayCommand is built on every read. Both commands can run only while IsAutosize
        /// is false, so they are disabled for an empty selection, where All returns true.
        /// </summary>
        public ICommand GrowFontCommand => new RelayCommand(ExecuteGrowFont, () => !IsAutosize);

        public ICommand ShrinkFontCommand => new RelayCommand(ExecuteShrinkFont, () => !IsAutosize);

        /// <summary>
        /// Re-evaluated on each use; null labels and labels without a font are skipped, so the
        /// FirstOrDefault reads below see only labels that have a font.
        /// </summary>
        private IEnumerable<FontStyle> Fonts => from l in Labels
            where l?.Font != null
            select l.Font;

        public bool IsAutosize => Labels.All(l => l.AutoSizeMode == LabelSizeMode.AutoSizeText);

        public bool IsBold
        {
            get => _IsBold;
            set
            {
                // Set returns false for an unchanged value, so assigning the same value opens no
                // action and touches no label; the other setters follow the same pattern.
                if (Set(ref _IsBold, value) == false)
                {
                    return;
                }

                ExecuteToggleBold();
            }
        }

        public bool IsCentered
        {
            get => _IsCentered;
            set
            {
                if (Set(ref _IsCentered, value) == false)
                {
                    return;
                }

                ExecuteCenter();
            }
        }

        public bool IsItalic
        {
            get => _IsItalic;
            set
            {
                if (Set(ref _IsItalic, value) == false)
                {
                    return;
                }

                ExecuteToggleItalic();
            }
        }

        /// <summary>
        /// Non-label elements in Elements are filtered out here and so are ignored by every Execute
        /// method.
        /// </summary>
        public IEnumerable<ILabelElement> Labels => Elements.OfType<ILabelElement>();

        public Color SelectedColor
        {
            get => _SelectedColor;
            set
            {
                if (Set(ref _SelectedColor, value) == false)
                {
                    return;
                }

                ExecuteChangeColor();
            }
        }

        public FontFamily SelectedFont
        {
            get => _SelectedFont;
            set
            {
                if (Set(ref _SelectedFont, value) == false)
                {
                    return;
                }

                ExecuteChangeFont();
            }
        }

        public double SelectedSize
        {
            get => _SelectedSize;
            set
            {
                if (Set(ref _SelectedSize, value) == false)
                {
                    return;
                }

                ExecuteChangeSize();
            }
        }

        private void ExecuteChangeSize()
        {
            // Every Execute method follows this order: OnPreAction first, then the label edits,
            // then OnPostAction.
            OnPreAction(SizeChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                FontStyle font = label.Font;
                // SelectedSize holds a GDI-unit size, as loaded by OnModelChanged, so it is
                // converted back to the WPF size that FontStyle stores; brush and typeface are
                // kept.
                label.Font = new FontStyle(font.Brush, font.Typeface, FontStyle.ToWpfFontSize(_SelectedSize));
            }

            OnPostAction(null, true);
        }

        #region public 
        /// <summary>
        /// Choose the font with the best matching size.
        /// </summary>
        /// <param name="currentSize">Currently used size.</param>
        /// <param name="matchMode">Can be upward or downward</param>
        /// <param name="integralSize">Should the resulting size be an integral number?</param>
        public static float GetMatchingFontSize(double currentSize, FontSizeMatchMode matchMode, bool integralSize = true)
        {
            // Integral mode steps to the neighbouring table entry; otherwise the size is truncated
            // (down) or rounded (up). Example: 12 gives idx 5, so up yields 14 and down yields 11.
            // For 13, idx is 6, so up yields 16 and down 12. The clamp keeps 200 at 200 going up
            // and 6 at 6 going down.
            double newSize;
            if (integralSize)
            {
                // Find the position the size would have in the available sizes.
                int idx = 0;
                // idx ends as the number of table entries strictly smaller than currentSize, which
                // is the index of currentSize when it is in the table.
                Array.ForEach(AvailableFontSizes, value => { if (value < currentSize) idx++; });

                if (matchMode == FontSizeMatchMode.ScaleDown)
                {
                    // step down
                    newSize = AvailableFontSizes[Math.Max(0, Math.Min(AvailableFontSizes.Length - 1, idx - 1))];
                }
                else
                {
                    // step up
                    newSize = AvailableFontSizes[Math.Max(0, Math.Min(AvailableFontSizes.Length - 1, idx + 1))];
                }
            }
            else
            {
                // Example: 12.7 becomes 12 going down and 13 going up.
                if (matchMode == FontSizeMatchMode.ScaleDown)
                {
                    newSize = (int)currentSize; // int cast is better for scaling down
                }
                else
                {
                    newSize = (int)(0.5 + currentSize); // rounding is usually better for scaling up
                }
            }

            // The floor of 4 only matters in non-integral mode, because the table's smallest entry
            // is 6; for example, 3.2 becomes 4.
            return (float)Math.Max(newSize, 4);
        }

        #endregion

        /// <summary>
        /// Keeps each label's vertical row (top, middle, bottom) and sets the horizontal part to
        /// Center or Left. A right-aligned label therefore becomes left-aligned when centering is
        /// turned off. Values outside the nine cases are left unchanged.
        /// </summary>
        private void ExecuteCenter()
        {
            OnPreAction(CenterChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                switch (label.TextAlignment)
                {
                    case System.Drawing.ContentAlignment.TopLeft:
                    case System.Drawing.ContentAlignment.TopCenter:
                    case System.Drawing.ContentAlignment.TopRight:
                        label.TextAlignment = _IsCentered ? System.Drawing.ContentAlignment.TopCenter : System.Drawing.ContentAlignment.TopLeft;
                        break;

                    case System.Drawing.ContentAlignment.MiddleLeft:
                    case System.Drawing.ContentAlignment.MiddleCenter:
                    case System.Drawing.ContentAlignment.MiddleRight:
                        label.TextAlignment = _IsCentered ? System.Drawing.ContentAlignment.MiddleCenter : System.Drawing.ContentAlignment.MiddleLeft;
                        break;

                    case System.Drawing.ContentAlignment.BottomLeft:
                    case System.Drawing.ContentAlignment.BottomCenter:
                    case System.Drawing.ContentAlignment.BottomRight:
                        label.TextAlignment = _IsCentered ? System.Drawing.ContentAlignment.BottomCenter : System.Drawing.ContentAlignment.BottomLeft;
                        break;
                }
            }

            OnPostAction(null, true);
        }

        private void ExecuteChangeFont()
        {
            // A null selection returns before OnPreAction, so no action is opened and no label
            // changes.
            if (_SelectedFont == null)
            {
                return;
            }

            OnPreAction(FontChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                FontStyle font = label.Font;

                Typeface old = font.Typeface;
                // Only the family is replaced; style, weight and stretch come from each label's
                // own typeface.
                Typeface tf = new Typeface(_SelectedFont, old.Style, old.Weight, old.Stretch);

                label.Font = new FontStyle(label.Font.Brush, tf, font.Size);
            }

            OnPostAction(null, true);
        }

        private void ExecuteChangeColor()
        {
            OnPreAction(ColorChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                // A separate brush is created and frozen for each label.
                var frozenBrush = new SolidColorBrush(_SelectedColor); // Must be frozen
                frozenBrush.Freeze();

                label.Font = new FontStyle(frozenBrush, label.Font);
            }

            OnPostAction(null, true);
        }

        private void ExecuteGrowFont()
        {
            OnPreAction(SizeGrowText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                FontStyle fontStyle = label.Font;
                // Each label steps from its own current size, so labels with different sizes stay
                // different after the step.
                float newSize = GetMatchingFontSize(FontStyle.ToGdiFontSize(fontStyle.Size), FontSizeMatchMode.ScaleUp, true);
                label.Font = new FontStyle(fontStyle.Brush, fontStyle.Typeface, FontStyle.ToWpfFontSize(newSize));
            }

            // The backing field is written directly so that ExecuteChangeSize does not run again;
            // the notification is raised by hand. The field shows the first label's new size, or 0
            // when no label has a font.
            _SelectedSize = Fonts.Select(f => FontStyle.ToGdiFontSize(f.Size)).FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedSize));
            OnPostAction(null, true);
        }

        private void ExecuteShrinkFont()
        {
            OnPreAction(SizeShrinkText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                FontStyle fontStyle = label.Font;
                // Mirror of the grow step, matching downward through the same table.
                float newSize = GetMatchingFontSize(FontStyle.ToGdiFontSize(fontStyle.Size), FontSizeMatchMode.ScaleDown, true);
                label.Font = new FontStyle(fontStyle.Brush, fontStyle.Typeface, FontStyle.ToWpfFontSize(newSize));
            }

            _SelectedSize = Fonts.Select(f => FontStyle.ToGdiFontSize(f.Size)).FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedSize));
            OnPostAction(null, true);
        }

        private void ExecuteToggleBold()
        {
            OnPreAction(BoldChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                Typeface old = label.Font.Typeface;
                // Turning bold off sets Regular, so any other weight, such as SemiBold, is
                // replaced as well.
                Typeface tf = new Typeface(old.FontFamily, old.Style, _IsBold ? FontWeights.Bold : FontWeights.Regular, old.Stretch);

                label.Font = new FontStyle(label.Font.Brush, tf, label.Font.Size);
            }

            OnPostAction(null, true);
        }

        private void ExecuteToggleItalic()
        {
            OnPreAction(ItalicChangeText, UndoRedoHint.SingleElements);
            foreach (ILabelElement label in Labels)
            {
                Typeface old = label.Font.Typeface;
                // Turning italic off sets Normal, which also replaces an Oblique style.
                Typeface tf = new Typeface(old.FontFamily, _IsItalic ? FontStyles.Italic : FontStyles.Normal, old.Weight, old.Stretch);

                label.Font = new FontStyle(label.Font.Brush, tf, label.Font.Size);
            }

            OnPostAction(null, true);
        }

        /// <summary>
        /// Each Changed event from a label raises PropertyChanged with the name "OnModelChanged".
        /// </summary>
        protected override void OnModelChanged(IEnumerable<Element> elements)
        {
            foreach (LabelElement label in elements.OfType<LabelElement>())
            {
                label.Changed += (_, __) => RaisePropertyChanged(nameof(OnModelChanged));
            }

            // With no label that has a font, FirstOrDefault yields null, the default Color and 0.
            _SelectedFont = Fonts.Select(f => f.Typeface.FontFamily).FirstOrDefault();
            _SelectedColor = Fonts.Select(f => f.Brush.Color).FirstOrDefault();
            _SelectedSize = Fonts.Select(f => FontStyle.ToGdiFontSize(f.Size)).FirstOrDefault();
            // The flags require every label to match. For an empty selection, All makes all three
            // flags true.
            _IsCentered = Labels.All(label => label.TextAlignment == System.Drawing.ContentAlignment.TopCenter ||
                label.TextAlignment == System.Drawing.ContentAlignment.MiddleCenter ||
                label.TextAlignment == System.Drawing.ContentAlignment.BottomCenter);
            _IsBold = Labels.All(label => label.Font.Typeface.Weight == FontWeights.Bold);
            _IsItalic = Labels.All(label => label.Font.Typeface.Style == FontStyles.Italic);

            // An empty property name tells bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        #pragma warning restore CS1591
        /// <summary>
        /// Direction for GetMatchingFontSize: ScaleDown picks a smaller size, and any other value
        /// picks a larger one.
        /// </summary>
        public enum FontSizeMatchMode
        {
            ScaleUp,
            ScaleDown,
        }
    }
}
