/*
 * Builds the right-click menu for label elements and applies its commands to every label in the
 * current selection. The constructor creates the items and wires them up. Alignment items use
 * Click handlers; bold, italic and the two font-size items use relay commands with Ctrl shortcuts.
 * It then adds all items in four groups divided by separators. EditObjectsChanged recomputes the
 * Bold and Italic check marks whenever the selection changes. Every action reads the selection
 * through Labels and wraps its changes between NotifyPreAction and NotifyPostAction, passing a
 * header text for undo/redo.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
	using log4net;
    using Zenlelio.WELVIREL.NGPS.Globals;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.NGPS.Controls;
    using System.Collections.Generic;
    using Font = System.Drawing.Font;
    using ContentAlignment = System.Drawing.ContentAlignment;
    using FontStyle = Zenlelio.WELVIREL.NGPS.Element.FontStyle;

    /// <summary>
    /// Popupmenu for label.
    /// </summary>
    public class LabelPopupMenu : PopupMenu
	{
		/// <summary>
		/// Named logger that reports selected objects that are not labels and failed alignment
		/// changes.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger("LabelPopupMenu");

		/// <summary>
		/// Bold, italic and the two font-size items are kept as fields because their commands and
		/// EditObjectsChanged read or set them after construction. The six alignment items stay
		/// locals because nothing touches them once they are wired.
		/// </summary>
		private readonly MenuItem _BoldToolStripMenuItem;
        private readonly MenuItem _ItalicToolStripMenuItem;
        private readonly MenuItem _IncreaseFontSizeToolStripMenuItem;
        private readonly MenuItem _DecreaseFontSizeToolStripMenuItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelPopupMenu"/> class.
        /// </summary>
        public LabelPopupMenu()
        {
            Name = ResourceHelper.Get<LabelPopupMenu>("LabelPopupMenu.Menu.Text");

            // Each alignment item gets a localized header, an icon, a UI Automation id and a Click
            // handler that forwards to one of the two shared alignment routines.
            var hAlignLeft = new MenuItem();
            hAlignLeft.Header = ResourceHelper.Get<LabelPopupMenu>("_HAlignLeftBarItem.Text");
            hAlignLeft.Icon = ImageHelper.GetIcon(Icons16.paragraph_align_left);
            AutomationProperties.SetAutomationId(hAlignLeft, "_HAlignLeftBarItem");
            hAlignLeft.Click += HAlignLeftBarItem_Click;

            var hAlignCenter = new MenuItem();
            hAlignCenter.Header = ResourceHelper.Get<LabelPopupMenu>("_HAlignCenterBarItem.Text");
            hAlignCenter.Icon = ImageHelper.GetIcon(Icons16.paragraph_align_center);
            AutomationProperties.SetAutomationId(hAlignCenter, "_HAlignCenterBarItem");
            hAlignCenter.Click += HAlignCenterBarItem_Click;

            var hAlignRight = new MenuItem();
            hAlignRight.Header = ResourceHelper.Get<LabelPopupMenu>("_HAlignRightBarItem.Text");
            hAlignRight.Icon = ImageHelper.GetIcon(Icons16.paragraph_align_right);
            AutomationProperties.SetAutomationId(hAlignRight, "_HAlignRightBarItem");
            hAlignRight.Click += HAlignRightBarItem_Click;

            var vAlignTop = new MenuItem();
            vAlignTop.Header = ResourceHelper.Get<LabelPopupMenu>("_VAlignTopBarItem.Text");
            vAlignTop.Icon = ImageHelper.GetIcon(Icons16.text_vertical_align_top);
            AutomationProperties.SetAutomationId(vAlignTop, "_VAlignTopBarItem");
            vAlignTop.Click += VAlignTopBarItem_Click;

            var vAlignMiddle = new MenuItem();
            vAlignMiddle.Header = ResourceHelper.Get<LabelPopupMenu>("_VAlignMiddleBarItem.Text");
            vAlignMiddle.Icon = ImageHelper.GetIcon(Icons16.text_vertical_align_center);
            AutomationProperties.SetAutomationId(vAlignMiddle, "_VAlignMiddleBarItem");
            vAlignMiddle.Click += VAlignMiddleBarItem_Click;

            var vAlignBottom = new MenuItem();
            vAlignBottom.Header = ResourceHelper.Get<LabelPopupMenu>("_VAlignBottomBarItem.Text");
            vAlignBottom.Icon = ImageHelper.GetIcon(Icons16.text_vertical_align_bottom);
            AutomationProperties.SetAutomationId(vAlignBottom, "_VAlignBottomBarItem");
            vAlignBottom.Click += VAlignBottomBarItem_Click;

            // The style and size items use commands instead of Click, so the item and its
            // KeyBinding trigger the same action. InputGestureText only displays the localized
            // shortcut text; the KeyBinding is what actually runs the command, here on Ctrl+B.
            _BoldToolStripMenuItem = new MenuItem();
            _BoldToolStripMenuItem.Header = ResourceHelper.Get<LabelPopupMenu>("_BoldToolStripMenuItem.Text");
            _BoldToolStripMenuItem.Icon = ImageHelper.GetIcon(Icons16.character_bold_small);
            AutomationProperties.SetAutomationId(_BoldToolStripMenuItem, "_BoldToolStripMenuItem");
            _BoldToolStripMenuItem.InputGestureText = ResourceHelper.Get<LabelPopupMenu>("ShortCut_Bold");
            _BoldToolStripMenuItem.Command = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteBoldTool);
            _BoldToolStripMenuItem.InputBindings.Add(new KeyBinding(_BoldToolStripMenuItem.Command, new KeyGesture(Key.B, ModifierKeys.Control)));

            _ItalicToolStripMenuItem = new MenuItem();
            _ItalicToolStripMenuItem.Header = ResourceHelper.Get<LabelPopupMenu>("_ItalicToolStripMenuItem.Text");
            _ItalicToolStripMenuItem.Icon = ImageHelper.GetIcon(Icons16.character_italic_small);
            AutomationProperties.SetAutomationId(_ItalicToolStripMenuItem, "_ItalicToolStripMenuItem");
            _ItalicToolStripMenuItem.InputGestureText = ResourceHelper.Get<LabelPopupMenu>("ShortCut_Italic");
            _ItalicToolStripMenuItem.Command = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteItalicTool);
            _ItalicToolStripMenuItem.InputBindings.Add(new KeyBinding(_ItalicToolStripMenuItem.Command, new KeyGesture(Key.I, ModifierKeys.Control)));

            _IncreaseFontSizeToolStripMenuItem = new MenuItem();
            _IncreaseFontSizeToolStripMenuItem.Header = ResourceHelper.Get<LabelPopupMenu>("_IncreaseFontSizeToolStripMenuItem.Text");
            _IncreaseFontSizeToolStripMenuItem.Icon = ImageHelper.GetIcon(Icons16.font_grow);
            AutomationProperties.SetAutomationId(_IncreaseFontSizeToolStripMenuItem, "_IncreaseFontSizeToolStripMenuItem");
            _IncreaseFontSizeToolStripMenuItem.InputGestureText = ResourceHelper.Get<LabelPopupMenu>("ShortCut_Increase");
            _IncreaseFontSizeToolStripMenuItem.Command = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteIncreaseFontSize);
            // Key.OemPlus is the plus/equals key of the main keyboard, not the numeric keypad
            // plus, so Ctrl with the keypad key does not match this gesture.
            _IncreaseFontSizeToolStripMenuItem.InputBindings.Add(new KeyBinding(_IncreaseFontSizeToolStripMenuItem.Command, new KeyGesture(Key.OemPlus, ModifierKeys.Control)));

            _DecreaseFontSizeToolStripMenuItem = new MenuItem();
            _DecreaseFontSizeToolStripMenuItem.Header = ResourceHelper.Get<LabelPopupMenu>("_DecreaseFontSizeToolStripMenuItem.Text");
            _DecreaseFontSizeToolStripMenuItem.Icon = ImageHelper.GetIcon(Icons16.font_shrink);
            AutomationProperties.SetAutomationId(_DecreaseFontSizeToolStripMenuItem, "_DecreaseFontSizeToolStripMenuItem");
            _DecreaseFontSizeToolStripMenuItem.InputGestureText = ResourceHelper.Get<LabelPopupMenu>("ShortCut_Decrease");
            _DecreaseFontSizeToolStripMenuItem.Command = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ExecuteDecreaseFontSize);
            // Key.OemMinus is likewise the main-keyboard minus key, not the keypad one.
            _DecreaseFontSizeToolStripMenuItem.InputBindings.Add(new KeyBinding(_DecreaseFontSizeToolStripMenuItem.Command, new KeyGesture(Key.OemMinus, ModifierKeys.Control)));

            // Decrease is listed before increase in the menu even though it is built after it.
            MenuItems.Add(hAlignLeft);
            MenuItems.Add(hAlignCenter);
            MenuItems.Add(hAlignRight);
            MenuItems.Add(new Separator());
            MenuItems.Add(vAlignTop);
            MenuItems.Add(vAlignMiddle);
            MenuItems.Add(vAlignBottom);
            MenuItems.Add(new Separator());
            MenuItems.Add(_BoldToolStripMenuItem);
            MenuItems.Add(_ItalicToolStripMenuItem);
            MenuItems.Add(new Separator());
            MenuItems.Add(_DecreaseFontSizeToolStripMenuItem);
            MenuItems.Add(_IncreaseFontSizeToolStripMenuItem);
        }

        /// <summary>
        /// Gets the text alignment label.
        /// </summary>
        private string TextAlignmentLabel
        {
            get
            {
                // One shared header for all six alignment actions, so undo/redo shows the same
                // text whichever direction was chosen.
                return ResourceHelper.Get<LabelPopupMenu>("_TextAlignmentLabel.Text");
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        private LabelElement Label
        {
            // Null when the single EditObject is not a LabelElement; EditObjectsChanged uses it
            // only as a gate before walking Labels.
            get { return EditObject as LabelElement; }
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        private IReadOnlyList<LabelElement> Labels
        {
            get
            {
                // A new list is built on every access. Entries of EditObjects that are not
                // LabelElement are logged and skipped rather than throwing, so every caller sees
                // labels only.
                var labels = new List<LabelElement>();

                foreach (var e in EditObjects)
                {
                    var label = e as LabelElement;
                    if (label == null)
                    {
                        Log.Error(e + " is not a label element");
                    }
                    else
                    {
                        labels.Add(label);
                    }
                }

                return labels;
            }
        }

        /// <summary>
        /// Updates the current edit object.
        /// </summary>
        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Both flags start true and are ANDed over the selection, so an item is checked only
            // when every label has that style. For example, one bold and one regular label leave
            // Bold unchecked. When Label is null the loop is skipped and both flags stay true.
            var bold = true;
            var italic = true;

            if (Label != null)
            {
                foreach (var label in Labels)
                {
                    var font = label.Font.ToGdiPlusFont();
                    bold &= font.Bold;
                    italic &= font.Italic;
                }
            }

            // The check marks set here are the starting state that ExecuteBoldTool and
            // ExecuteItalicTool toggle on the next click.
            _BoldToolStripMenuItem.IsChecked = bold;
            _ItalicToolStripMenuItem.IsChecked = italic;
        }

        /// <summary>
        /// Handles the Click event of the _VAlignTopBarItem control.
        /// </summary>
        private void VAlignTopBarItem_Click(object sender, RoutedEventArgs e)
        {
            // Vertical items keep each label's column and change only its row. A label at
            // BottomLeft becomes TopLeft and one at MiddleRight becomes TopRight, as
            // SetVerticalAlignmentForLabelElement picks the argument by column.
            DoVerticalAlignmentForLabels(e, ContentAlignment.TopCenter, ContentAlignment.TopLeft, ContentAlignment.TopRight);
        }

        /// <summary>
        /// Handles the Click event of the _VAlignMiddleBarItem control.
        /// </summary>
        private void VAlignMiddleBarItem_Click(object sender, RoutedEventArgs e)
        {
            DoVerticalAlignmentForLabels(e, ContentAlignment.MiddleCenter, ContentAlignment.MiddleLeft, ContentAlignment.MiddleRight);
        }

        /// <summary>
        /// Handles the Click event of the _VAlignBottomBarItem control.
        /// </summary>
        private void VAlignBottomBarItem_Click(object sender, RoutedEventArgs e)
        {
            DoVerticalAlignmentForLabels(e, ContentAlignment.BottomCenter, ContentAlignment.BottomLeft, ContentAlignment.BottomRight);
        }

        /// <summary>
        /// Handles the Click event of the _HAlignRightBarItem control.
        /// </summary>
        private void HAlignRightBarItem_Click(object sender, RoutedEventArgs e)
        {
            // Horizontal items keep each label's row and change only its column. MiddleCenter
            // becomes MiddleRight and BottomLeft becomes BottomRight, as
            // SetHorizontalAlignmentForLabelElement picks the argument by row.
            DoHorizontalAlignmentForLabels(e, ContentAlignment.TopRight, ContentAlignment.MiddleRight, ContentAlignment.BottomRight);
        }

        /// <summary>
        /// Handles the Click event of the _HAlignLeftBarItem control.
        /// </summary>
        private void HAlignLeftBarItem_Click(object sender, RoutedEventArgs e)
        {
            DoHorizontalAlignmentForLabels(e, ContentAlignment.TopLeft, ContentAlignment.MiddleLeft, ContentAlignment.BottomLeft);
        }

        /// <summary>
        /// Handles the Click event of the _HAlignCenterBarItem control.
        /// </summary>
        private void HAlignCenterBarItem_Click(object sender, RoutedEventArgs e)
        {
            DoHorizontalAlignmentForLabels(e, ContentAlignment.TopCenter, ContentAlignment.MiddleCenter, ContentAlignment.BottomCenter);
        }

        /// <summary>
        /// Execute italic tool.
        /// </summary>
        private void ExecuteItalicTool()
        {
            // The check mark is toggled first, and its new state decides whether the style is
            // added or removed. With a mixed selection the item starts unchecked, so one click
            // checks it and makes every selected label italic.
            _ItalicToolStripMenuItem.IsChecked = !_ItalicToolStripMenuItem.IsChecked;
            ManipulateStylesForLabels(_ItalicToolStripMenuItem.Header as string, System.Drawing.FontStyle.Italic, _ItalicToolStripMenuItem.IsChecked);
        }

        /// <summary>
        /// Execute bold tool.
        /// </summary>
        private void ExecuteBoldTool()
        {
            // Same toggle-then-apply order as italic. The item's header text doubles as the
            // undo/redo label.
            _BoldToolStripMenuItem.IsChecked = !_BoldToolStripMenuItem.IsChecked;
            ManipulateStylesForLabels(_BoldToolStripMenuItem.Header as string, System.Drawing.FontStyle.Bold, _BoldToolStripMenuItem.IsChecked);
        }

        /// <summary>
        /// Execute loosely matching decrease font size.
        /// </summary>
        private void ExecuteDecreaseFontSize()
        {
            // GetMatchingFontSize is called per label in ScaleDown mode, so labels of different
            // sizes each step from their own current size.
            ManipulatedFontSizeForLabels(_DecreaseFontSizeToolStripMenuItem.Header as string, LabelElementFloatyViewModel.FontSizeMatchMode.ScaleDown);
        }

        /// <summary>
        /// Execute loosely matching increase font size.
        /// </summary>
        private void ExecuteIncreaseFontSize()
        {
            ManipulatedFontSizeForLabels(_IncreaseFontSizeToolStripMenuItem.Header as string, LabelElementFloatyViewModel.FontSizeMatchMode.ScaleUp);
        }

        /// <summary>
        /// Manipulates the given style for all given labels.
        /// </summary>
        /// <param name="header">The header for undo/redo label.</param>
        /// <param name="destinationStyle">The font style that is about to be changed.</param>
        /// <param name="addStyle">True if the passed in style is about to be switched on, false if it is about to be switched off.</param>
        private void ManipulateStylesForLabels(string header, System.Drawing.FontStyle destinationStyle, bool addStyle)
        {
            // NotifyPreAction is sent before any label changes and NotifyPostAction after the last
            // one, both with the same header, bracketing the whole batch.
            NotifyPreAction(header, UndoRedoHint.SingleElements);

            foreach (var labelElement in Labels)
            {
                ManipulateStyleForLabelElement(labelElement, destinationStyle, addStyle);
            }
            NotifyPostAction(header);
        }

        /// <summary>
        /// Manipulates the given style for the given label element.
        /// </summary>
        /// <param name="labelElement">The label element that gets manipulated.</param>
        /// <param name="destinationStyle">The font style that is about to be changed.</param>
        /// <param name="addStyle">True if the passed in style is about to be switched on, false if it is about to be switched off.</param>
        private void ManipulateStyleForLabelElement(ILabelElement labelElement, System.Drawing.FontStyle destinationStyle, bool addStyle)
        {
            // The style is built from the current GDI+ style flags, so flags other than the one
            // being changed, such as Underline, survive.
            var style = labelElement.Font.ToGdiPlusFont().Style;

            if (addStyle)
            {
                // Before setting the flag, the family is asked through IsStyleAvailable whether
                // the tested style exists. If it does not, style stays unchanged and the font is
                // rebuilt exactly as it was.
                if (labelElement.Font.ToGdiPlusFont().FontFamily.IsStyleAvailable(style | System.Drawing.FontStyle.Bold))
                {
                    // Bitwise OR sets the flag: Regular plus Italic gives Italic, and Bold plus
                    // Italic gives Bold|Italic.
                    style |= destinationStyle;
                }
            }
            else
            {
                const System.Drawing.FontStyle regularFontStyle = ~System.Drawing.FontStyle.Bold;
                if (labelElement.Font.ToGdiPlusFont().FontFamily.IsStyleAvailable(style & regularFontStyle))
                {
                    // AND NOT clears only the destination flag: Bold|Italic without Italic becomes
                    // Bold, while Bold without Italic stays Bold.
                    style = style & ~destinationStyle;
                }
            }

            // A new font wrapper is built from the same brush and a Font copied from the current
            // one with the new style, so family and size are kept. The assignment happens even
            // when style did not change.
            labelElement.Font = new FontStyle(labelElement.Font.Brush, new Font(labelElement.Font.ToGdiPlusFont(), style));
        }

        /// <summary>
        /// Manipulates the font size for all given labels.
        /// </summary>
        /// <param name="header">The header for undo/redo label.</param>
        /// <param name="sizeMode">Matching mode for font size.</param>
        private void ManipulatedFontSizeForLabels(string header, LabelElementFloatyViewModel.FontSizeMatchMode sizeMode)
        {
            // Same before/after bracketing as the style changes, labelled with the clicked item's
            // header.
            NotifyPreAction(header, UndoRedoHint.SingleElements);

            foreach (var labelElement in Labels)
            {
                var font = labelElement.Font.ToGdiPlusFont();
                // Only the size changes; family, style and brush come from the current font.
                labelElement.Font = new FontStyle(labelElement.Font.Brush, new Font(font.FontFamily, LabelElementFloatyViewModel.GetMatchingFontSize(font.Size, sizeMode), font.Style));
            }

            NotifyPostAction(header);
        }

        /// <summary>
        /// Does the vertical alignment for labels.
        /// </summary>
        /// <param name="evtArgs">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <param name="forCenter">The content alignment for the center case.</param>
        /// <param name="forLeft">The content alignment for the left case.</param>
        /// <param name="forRight">The content alignment for the right case.</param>
        private void DoVerticalAlignmentForLabels(RoutedEventArgs evtArgs, ContentAlignment forCenter, ContentAlignment forLeft, ContentAlignment forRight)
        {
            // Each label is updated inside its own try block, so an ArgumentException on one label
            // is logged and the remaining labels are still aligned.
            NotifyPreAction(TextAlignmentLabel, UndoRedoHint.SingleElements);

            foreach (var labelElement in Labels)
            {
                try
                {
                    SetVerticalAlignmentForLabelElement(
                        labelElement,
                        forCenter,
                        forLeft,
                        forRight);
                }
                catch (ArgumentException ex)
                {
                    Log.Error("Cannot set vertical alignment for label.", ex);
                }
            }

            // The post-action notification is sent after the loop even if some labels failed.
            NotifyPostAction(TextAlignmentLabel);

            // Marking the routed Click as handled stops it from bubbling further up the element
            // tree.
            evtArgs.Handled = true;
        }

        /// <summary>
        /// Does the horizontal alignment for labels.
        /// </summary>
        /// <param name="evtArgs">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <param name="forTop">The content alignment for the top case.</param>
        /// <param name="forMiddle">The content alignment for the middle case.</param>
        /// <param name="forBottom">The content alignment for the bottom case.</param>
        private void DoHorizontalAlignmentForLabels(RoutedEventArgs evtArgs, ContentAlignment forTop, ContentAlignment forMiddle, ContentAlignment forBottom)
        {
            // Mirrors DoVerticalAlignmentForLabels with the same undo/redo header and per-label
            // error logging.
            NotifyPreAction(TextAlignmentLabel, UndoRedoHint.SingleElements);

            foreach (var labelElement in Labels)
            {
                try
                {
                    SetHorizontalAlignmentForLabelElement(labelElement, forTop, forMiddle, forBottom);
                }
                catch (ArgumentException ex)
                {
                    Log.Error("Cannot set horizontal alignment for label.", ex);
                }
            }

            NotifyPostAction(TextAlignmentLabel);

            evtArgs.Handled = true;
        }

        /// <summary>
        /// Sets the horizontal alignment for label element.
        /// </summary>
        /// <param name="labelElement">The label element.</param>
        /// <param name="forTop">For top.</param>
        /// <param name="forMiddle">For middle.</param>
        /// <param name="forBottom">For bottom.</param>
        private void SetHorizontalAlignmentForLabelElement(ILabelElement labelElement, ContentAlignment forTop, ContentAlignment forMiddle, ContentAlignment forBottom)
        {
            // The row of the current alignment picks one of the three targets. A value outside the
            // nine ContentAlignment members reaches the default branch and throws
            // InvalidOperationException.
            var alignment = labelElement.TextAlignment;

            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    labelElement.TextAlignment = forTop;
                    break;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    labelElement.TextAlignment = forMiddle;
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    labelElement.TextAlignment = forBottom;
                    break;

                default:
                    throw new InvalidOperationException("Cannot determine text alignment " + labelElement.TextAlignment);
            }
        }

        /// <summary>
        /// Sets the vertical alignment for label element.
        /// </summary>
        /// <param name="labelElement">The label element.</param>
        /// <param name="forCenter">For center.</param>
        /// <param name="forLeft">For left.</param>
        /// <param name="forRight">For right.</param>
        private void SetVerticalAlignmentForLabelElement(ILabelElement labelElement, ContentAlignment forCenter, ContentAlignment forLeft, ContentAlignment forRight)
        {
            // Same scheme by column: the center, left or right column selects forCenter, forLeft
            // or forRight, whatever the current row.
            var alignment = labelElement.TextAlignment;

            switch (alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    labelElement.TextAlignment = forCenter;
                    break;

                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    labelElement.TextAlignment = forLeft;
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    labelElement.TextAlignment = forRight;
                    break;

                default:
                    throw new InvalidOperationException("Cannot determine text alignment " + labelElement.TextAlignment);
            }
        }
    }
}
