/*
 * An in-place editor for a label: a multi-line, spell-checked TextBox overlaid on the page viewer,
 * together with a dashed outline rectangle. Attach copies the label's text, font and alignment
 * into the box before the base attach. SetValueToUnderlyingElement writes the text back, and
 * IsDirty compares the two texts. Escape restores the label's text and hides the editor; losing
 * focus only hides it. UpdateControlSize scales both children by the inverse zoom while sizing the
 * font and extents by the zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Controls;
using log4net;
using System.Globalization;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{

    /// <summary>
    /// Label Inplace Editor
    /// Allows inline editing of labels.
    /// </summary>
    public class LabelInplaceEditor : InplaceEditor
    {
        /// <summary>
        /// Used only to log a failure when spell checking is enabled.
        /// </summary>
        private readonly ILog _Log = LogManager.GetLogger("LabelInplaceEditor");

        private readonly TextBox _TextBox;

        private readonly Rectangle _Rectangle;

        /// <summary>
        /// Creates a new InplaceEditor object.
        /// </summary>
        public LabelInplaceEditor()
        {
            _TextBox = new TextBox
            {
                AcceptsTab = true,
                AcceptsReturn = true,
                AutoWordSelection = true,
                TextWrapping = TextWrapping.Wrap,
            };

            // A NullReferenceException while enabling spell checking is only logged at debug
            // level, so the editor still works without it.
            try
            {
                _TextBox.SpellCheck.IsEnabled = true;
                _TextBox.SpellCheck.SpellingReform = SpellingReform.Postreform;
            }
            catch (NullReferenceException exception)
            {
                _Log.Debug("enable spell checking failed", exception);
                // There seems to be a bug in the TextBox SpellCheck
            }

            // WPF spell checking picks its dictionary from Language, so this follows the current
            // UI culture.
            _TextBox.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);

            _TextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _TextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _TextBox.Margin = new Thickness(0);

            _TextBox.KeyDown += TextBox_KeyDown;
            _TextBox.LostFocus += TextBox_LostFocus;
            _TextBox.IsVisibleChanged += TextBox_IsVisibleChanged;

            // LayoutUpdated fires after layout passes, so the outline's visibility tracks the
            // editor's current size.
            LayoutUpdated += OnLayoutUpdated;

            _Rectangle = new Rectangle
            {
                IsHitTestVisible = false,
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Opacity = 0.25,
                StrokeDashArray = new DoubleCollection() { 5 },
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 0, 0),
            };

            // Before the first layout, ActualWidth and ActualHeight are 0, so the outline starts
            // collapsed.
            this.CheckTextSize();

            LayoutRoot.Children.Add(_TextBox);
            LayoutRoot.Children.Add(_Rectangle);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            CheckTextSize();
        }

        /// <summary>
        /// Shows the outline only when the editor has grown more than 5 units past its minimum size
        /// in either direction, that is, when the text needs more room than the label's bounds.
        /// Example: with MinWidth 200, an ActualWidth of 206 shows it and 204 does not.
        /// </summary>
        private void CheckTextSize()
        {
            _Rectangle.Visibility = (this.ActualWidth > this.MinWidth + 5) || (this.ActualHeight > this.MinHeight + 5) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <inheritdoc />
        public override bool IsDirty => Label != null && Label.Text != _TextBox.Text;

        /// <summary>
        /// Throws InvalidCastException if the attached element is not an ILabelElement.
        /// </summary>
        private ILabelElement Label => (ILabelElement)UnderlyingElement;

        /// <inheritdoc />
        public override void Attach(WpfPageViewer viewer, Element underlyingElement)
        {
            // The box is filled from the label before base.Attach runs.
            AdjustTextbox((ILabelElement)underlyingElement);
            base.Attach(viewer, underlyingElement);
        }

        /// <inheritdoc />
        public override void SetValueToUnderlyingElement()
        {
            Label.Text = _TextBox.Text;
        }

        private void AdjustTextbox(ILabelElement label)
        {
            _TextBox.Text = label.Text;

            _TextBox.FontFamily = label.Font.Typeface.FontFamily;
            _TextBox.FontWeight = label.Font.Typeface.Weight;
            _TextBox.FontStretch = label.Font.Typeface.Stretch;
            _TextBox.FontStyle = label.Font.Typeface.Style;
            // This is the unzoomed size; UpdateControlSize multiplies it by the zoom.
            _TextBox.FontSize = label.Font.Size;

            // Maps the nine ContentAlignment values to vertical content alignment plus text
            // alignment; any other value keeps the box's previous alignment.
            switch (label.TextAlignment)
            {
                case ContentAlignment.BottomCenter:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Bottom;
                    _TextBox.TextAlignment = TextAlignment.Center;
                    break;

                case ContentAlignment.MiddleCenter:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Center;
                    _TextBox.TextAlignment = TextAlignment.Center;
                    break;

                case ContentAlignment.TopCenter:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Top;
                    _TextBox.TextAlignment = TextAlignment.Center;
                    break;

                case ContentAlignment.BottomLeft:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Bottom;
                    _TextBox.TextAlignment = TextAlignment.Left;
                    break;

                case ContentAlignment.MiddleLeft:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Center;
                    _TextBox.TextAlignment = TextAlignment.Left;
                    break;

                case ContentAlignment.TopLeft:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Top;
                    _TextBox.TextAlignment = TextAlignment.Left;
                    break;

                case ContentAlignment.BottomRight:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Bottom;
                    _TextBox.TextAlignment = TextAlignment.Right;
                    break;

                case ContentAlignment.MiddleRight:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Center;
                    _TextBox.TextAlignment = TextAlignment.Right;
                    break;

                case ContentAlignment.TopRight:
                    _TextBox.VerticalContentAlignment = VerticalAlignment.Top;
                    _TextBox.TextAlignment = TextAlignment.Right;
                    break;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is marked handled. The text is reset so that IsDirty becomes false, and then
            // the editor hides.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (Label != null)
                {
                    _TextBox.Text = Label.Text;
                }
                Visibility = Visibility.Collapsed;
            }

            // Size and position are recomputed after every key, including Escape.
            UpdateControlSize();
        }

        private void TextBox_LostFocus(object sender, System.EventArgs e)
        {
            // Losing focus only hides the editor; the text is not written to the label here.
            Visibility = Visibility.Collapsed;
        }

        /// <inheritdoc />
        protected override void UpdateControlSize()
        {
            // Nothing is sized before a viewer is attached.
            if (AttachedViewer == null)
            {
                return;
            }

            double zoom = AttachedViewer.Zoom;

            // Example at zoom 2: a 12-point label font becomes 24 and 100×40 bounds give a minimum
            // of 200×80, all rendered at half scale by this transform.
            var scaleTransform = new ScaleTransform { ScaleX = 1.0 / zoom, ScaleY = 1.0 / zoom };
            _TextBox.RenderTransform = scaleTransform;
            _TextBox.FontSize = Label.Font.Size * zoom;

            var controlBounds = CalculateControlBounds();
            Canvas.SetLeft(this, controlBounds.Left);
            Canvas.SetTop(this, controlBounds.Top);
            MinWidth = controlBounds.Width * zoom;
            MinHeight = controlBounds.Height * zoom;
            // The maximum size is fixed at 500×300 regardless of zoom.
            MaxWidth = 500;
            MaxHeight = 300;
            _Rectangle.RenderTransform = scaleTransform;
            _Rectangle.Width = controlBounds.Width * zoom;
            _Rectangle.Height = controlBounds.Height * zoom;
        }

        void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible, all text is selected and focused, so typing replaces the whole
            // label text.
            if (_TextBox.IsVisible)
            {
                _TextBox.SelectAll();
                _TextBox.Focus();
            }
        }

        /// <inheritdoc />
        public override void Cut()
        {
            // Clipboard commands are forwarded to the inner TextBox.
            _TextBox.Cut();
        }

        /// <inheritdoc />
        public override void Copy()
        {
            _TextBox.Copy();
        }

        /// <inheritdoc />
        public override void Paste()
        {
            _TextBox.Paste();
        }
    }
}
