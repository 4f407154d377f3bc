/*
 * Provides an in-place editor for a label element's expression text, with auto-completion and
 * highlighting when the label supplies system variables. Attach copies the label's text and font
 * into the embedded expression editor before the base attach. The edited text goes back to the
 * label only through SetValueToUnderlyingElement, and IsDirty compares the two. Escape restores
 * the label's text and hides the control, as does losing focus, and becoming visible selects all
 * text and takes focus. UpdateControlSize places the control at the label's bounds scaled by the
 * viewer zoom, and a dashed outline marks those bounds once the control has grown past them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    public class SystemVariableExpressionInplaceEditor : InplaceEditor
    {
        private readonly ExpressionEditor _Editor;
        private readonly Rectangle        _Rectangle;

        public SystemVariableExpressionInplaceEditor()
        {
            _Editor = new ExpressionEditor
                      {
                          AcceptsTab              = true,
                          WordWrap                = true,
                          HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                          VerticalScrollBarVisibility   = ScrollBarVisibility.Auto,
                          Padding                       = new Thickness(),
                          Language                      = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag)
                      };
            _Editor.KeyDown += TextBox_KeyDown;
            _Editor.LostFocus += TextBox_LostFocus;
            _Editor.IsVisibleChanged += TextBox_IsVisibleChanged;
            // Layout passes can change ActualWidth and ActualHeight, so the outline's visibility
            // is rechecked after each one.
            LayoutUpdated += OnLayoutUpdated;

            _Rectangle = new Rectangle
                         {
                             IsHitTestVisible         = false,
                             Stroke                   = Brushes.Black,
                             StrokeThickness          = 1,
                             Opacity                  = 0.25,
                             StrokeDashArray          = new DoubleCollection(new double[] { 5 }),
                             HorizontalAlignment      = HorizontalAlignment.Left,
                             VerticalAlignment        = VerticalAlignment.Top,
                             Margin                   = new Thickness()
                         };
            // Before the first layout, ActualWidth and MinWidth are both 0, and 0 > 5 is false, so
            // the outline starts collapsed.
            CheckTextSize();

            LayoutRoot.Children.Add(_Editor);
            LayoutRoot.Children.Add(_Rectangle);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            CheckTextSize();
        }

        private void CheckTextSize()
        {
            // The outline shows only when the control exceeds its minimum size by more than 5
            // units in either direction. With MinWidth 100, an ActualWidth of 106 shows it and 104
            // does not.
            _Rectangle.Visibility = ActualWidth > MinWidth + 5 || ActualHeight > MinHeight + 5 ? Visibility.Visible : Visibility.Collapsed;
        }

        public override bool IsDirty
        {
            // Without an attached label this is false, so an unattached editor never reports
            // changes.
            get { return Label != null && Label.Text != _Editor.Expression; }
        }

        /// <summary>
        /// The explicit cast throws if the underlying element is not an ILabelElement, while a null
        /// element gives null.
        /// </summary>
        private new ILabelElement Label
        {
            get { return (ILabelElement)UnderlyingElement; }
        }

        public override void Attach(WpfPageViewer viewer, Element underlyingElement)
        {
            AdjustTextbox((ILabelElement) underlyingElement);
            base.Attach(viewer, underlyingElement);
        }

        public override void SetValueToUnderlyingElement()
        {
            Label.Text = _Editor.Expression;
        }

        private void AdjustTextbox(ILabelElement label)
        {
            _Editor.Expression = label.Text;
            _Editor.FontFamily = label.Font.Typeface.FontFamily;
            _Editor.FontWeight = label.Font.Typeface.Weight;
            _Editor.FontStretch = label.Font.Typeface.Stretch;
            _Editor.FontStyle = label.Font.Typeface.Style;
            // This is the unscaled size; UpdateControlSize replaces it with the size multiplied by
            // the zoom.
            _Editor.FontSize = label.Font.Size;

            // Only labels implementing this interface get a completion generator and highlighting,
            // both built from the same variable collection.
            if (label is ISystemVarCollectionProvider sysVarCollectionProvider)
            {
                _Editor.AutoCompletionGenerator = new SystemVariableAutoCompletionGenerator(sysVarCollectionProvider.SystemVariables);
                _Editor.HighlightingDefinition = new SystemVariableHighlightingDefinition(sysVarCollectionProvider.SystemVariables, LabelElement.HighlightingColors, null);
            }
        }


        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (Label != null)
                {
                    // Throws away the edit by reloading the label's stored text.
                    _Editor.Expression = Label.Text;
                }
                Visibility = Visibility.Hidden;
            }
            // Runs on every key press, not just Escape, so the control's position and size follow
            // the current zoom.
            UpdateControlSize();
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        protected override void UpdateControlSize()
        {
            if (AttachedViewer == null)
                return;

            var zoom = AttachedViewer.Zoom;

            // The font is enlarged by the zoom and the render transform shrinks it back. At zoom
            // 2, a 10-point label font becomes 20 points drawn at half scale, so it covers the
            // label's on-canvas size but is rendered at the zoomed resolution.
            var drawingContext = new ScaleTransform { ScaleX = 1 / zoom, ScaleY = 1 / zoom };
            _Editor.RenderTransform = drawingContext;
            _Editor.FontSize        = Label.Font.Size * zoom;

            var cb = CalculateControlBounds();
            Canvas.SetLeft(this, cb.Left);
            Canvas.SetTop(this, cb.Top);
            MinWidth  = cb.Width  * zoom;
            MinHeight = cb.Height * zoom;
            // Caps how far the control can grow as text is typed, in unscaled units.
            MaxWidth  = 500;
            MaxHeight = 300;

            // The outline shares the editor's transform, so its zoom-multiplied size shrinks back
            // to the label's bounds.
            _Rectangle.RenderTransform = drawingContext;
            _Rectangle.Width = cb.Width * zoom;
            _Rectangle.Height = cb.Height * zoom;
        }

        private void TextBox_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_Editor.IsVisible)
            {
                // Selecting everything on show lets typing replace the whole expression at once;
                // the inner editor may be null here.
                _Editor.TextEditor?.SelectAll();
                _Editor.Focus();
            }
        }

        /// <summary>
        /// Clipboard commands are forwarded to the inner text editor.
        /// </summary>
        public override void Cut()
        {
            _Editor.TextEditor.Cut();
        }

        public override void Copy()
        {
            _Editor.TextEditor.Copy();
        }

        public override void Paste()
        {
            _Editor.TextEditor.Paste();
        }
    }
}
