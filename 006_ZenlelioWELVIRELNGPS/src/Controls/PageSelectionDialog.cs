/*
 * Lets the user pick one page of a Report from a horizontal scroll bar whose value is the
 * one-based page number; PageIndex gives it back zero-based. Initialize must run before the dialog
 * is used, because it stores Template and sets the scroll range that UpdateStates depends on. Each
 * change of the scroll value, whether from dragging, the mouse wheel or a thumbnail click, ends in
 * UpdateStates. UpdateStates shows the chosen page in the centre box and up to three neighbours on
 * each side. Clicking any thumbnail moves to that page and closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    public partial class PageSelectionDialog : Form
    {
        public PageSelectionDialog()
        {
            InitializeComponent();
            Zenlelio.WELVIREL.NGPS.Globals.Globals.ApplyDefaultControlFont(this);
            // The wheel handler is attached here because the designer only wires the scroll bar
            // and picture boxes.
            MouseWheel += PageSelectionDialog_MouseWheel;
        }

        public int PageIndex
        {
            get
            {
                // The scroll bar counts from 1, so Value 1 means PageIndex 0 and Value 7 means
                // PageIndex 6.
                return _HScrollBar.Value - 1;
            }
        }

        public Report Template { get; private set; }

        public void Initialize(Report template, int currentPage)
        {
            // Template is stored before the scroll range changes, because changing Maximum or
            // Value can raise ValueChanged, which calls UpdateStates and reads Template.
            Template = template;

            _HScrollBar.Minimum = 1;
            _HScrollBar.Maximum = template.Pages.Count;
            // Clamps the one-based start page into range. For example, with 3 pages and
            // currentPage 5, 6 becomes 3 (PageIndex 2), and currentPage -4 gives -3, which becomes
            // 1.
            _HScrollBar.Value = Math.Min(_HScrollBar.Maximum, Math.Max(_HScrollBar.Minimum, currentPage + 1));

            // Called directly because the value may already equal the clamped one, in which case
            // ValueChanged would not fire.
            UpdateStates();
        }

        private void PictureBox_Click(object sender, EventArgs e)
        {
            Control control = sender as Control;
            // Disabled boxes are ignored, so no page change or close happens.
            if (control != null && control.Enabled)
            {
                // The centre box matches none of the branches below, so clicking it keeps the
                // current page.
                int targetPage = _HScrollBar.Value;
                if (sender.Equals(_Prev1PictureBox))
                {
                    targetPage -= 1;
                }
                else if (sender.Equals(_Prev2PictureBox))
                {
                    targetPage -= 2;
                }
                else if (sender.Equals(_Prev3PictureBox))
                {
                    targetPage -= 3;
                }
                else if (sender.Equals(_Next1PictureBox))
                {
                    targetPage += 1;
                }
                else if (sender.Equals(_Next2PictureBox))
                {
                    targetPage += 2;
                }
                else if (sender.Equals(_Next3PictureBox))
                {
                    targetPage += 3;
                }

                // Clamps the target into the page range. For example, on page 2, Prev3 gives -1,
                // which becomes 1. A changed value raises ValueChanged before the dialog closes.
                _HScrollBar.Value = Math.Max(_HScrollBar.Minimum, Math.Min(targetPage, _HScrollBar.Maximum));

                // The caller reads PageIndex after the dialog returns OK.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            UpdateStates();
        }

        private void ScrollBar_ValueChanged(object sender, EventArgs e)
        {
            UpdateStates();
        }

        private void UpdateStates()
        {
            PageCollection pageCollection = Template.Pages;
            // Returns without touching any control when the index is outside the page list, such
            // as when the template has no pages.
            if (PageIndex < 0 || PageIndex >= pageCollection.Count)
            {
                return;
            }

            _CurrentPageDescriptionLabel.Text = (pageCollection[PageIndex]).GetLocalizedPageDescription();
            _CurrentPageIndexLabel.Text = (PageIndex + 1).ToString();

            _ToolTip.SetToolTip(_HScrollBar, _CurrentPageDescriptionLabel.Text);
            _PictureBox.Page = pageCollection[PageIndex];

            // All neighbour tooltips are cleared first so a box that becomes hidden keeps no stale
            // description. Visible boxes get theirs back below.
            _ToolTip.SetToolTip(_Prev1PictureBox, null);
            _ToolTip.SetToolTip(_Prev2PictureBox, null);
            _ToolTip.SetToolTip(_Prev3PictureBox, null);
            _ToolTip.SetToolTip(_Next1PictureBox, null);
            _ToolTip.SetToolTip(_Next2PictureBox, null);
            _ToolTip.SetToolTip(_Next3PictureBox, null);

            // Each previous box appears only if its page exists. For example, at PageIndex 1 only
            // Prev1 is shown. Setting Page to null on the hidden boxes also disposes their old
            // thumbnail.
            if (PageIndex - 1 >= 0)
            {
                _Prev1PictureBox.BackColor = Color.White;
                _Prev1PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Prev1PictureBox, pageCollection[PageIndex - 1].GetLocalizedPageDescription());
                _Prev1PictureBox.Page = pageCollection[PageIndex - 1];
            }
            else
            {
                _Prev1PictureBox.BackColor = SystemColors.Control;
                _Prev1PictureBox.Visible = false;
                _Prev1PictureBox.Page = null;
            }
            if (PageIndex - 2 >= 0)
            {
                _Prev2PictureBox.BackColor = Color.White;
                _Prev2PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Prev2PictureBox, pageCollection[PageIndex - 2].GetLocalizedPageDescription());
                _Prev2PictureBox.Page = pageCollection[PageIndex - 2];
            }
            else
            {
                _Prev2PictureBox.BackColor = SystemColors.Control;
                _Prev2PictureBox.Visible = false;
                _Prev2PictureBox.Page = null;
            }
            if (PageIndex - 3 >= 0)
            {
                _Prev3PictureBox.BackColor = Color.White;
                _Prev3PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Prev3PictureBox, pageCollection[PageIndex - 3].GetLocalizedPageDescription());
                _Prev3PictureBox.Page = pageCollection[PageIndex - 3];
            }
            else
            {
                _Prev3PictureBox.BackColor = SystemColors.Control;
                _Prev3PictureBox.Visible = false;
                _Prev3PictureBox.Page = null;
            }

            // Mirrors the previous side against the page count. For example, with 5 pages at
            // PageIndex 3, Next1 shows index 4 and Next2 and Next3 are hidden.
            if (PageIndex + 1 < pageCollection.Count)
            {
                _Next1PictureBox.BackColor = Color.White;
                _Next1PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Next1PictureBox, pageCollection[PageIndex + 1].GetLocalizedPageDescription());
                _Next1PictureBox.Page = pageCollection[PageIndex + 1];
            }
            else
            {
                _Next1PictureBox.BackColor = SystemColors.Control;
                _Next1PictureBox.Visible = false;
                _Next1PictureBox.Page = null;
            }
            if (PageIndex + 2 < pageCollection.Count)
            {
                _Next2PictureBox.BackColor = Color.White;
                _Next2PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Next2PictureBox, pageCollection[PageIndex + 2].GetLocalizedPageDescription());
                _Next2PictureBox.Page = pageCollection[PageIndex + 2];
            }
            else
            {
                _Next2PictureBox.BackColor = SystemColors.Control;
                _Next2PictureBox.Visible = false;
                _Next2PictureBox.Page = null;
            }
            if (PageIndex + 3 < pageCollection.Count)
            {
                _Next3PictureBox.BackColor = Color.White;
                _Next3PictureBox.Visible = true;
                _ToolTip.SetToolTip(_Next3PictureBox, pageCollection[PageIndex + 3].GetLocalizedPageDescription());
                _Next3PictureBox.Page = pageCollection[PageIndex + 3];
            }
            else
            {
                _Next3PictureBox.BackColor = SystemColors.Control;
                _Next3PictureBox.Visible = false;
                _Next3PictureBox.Page = null;
            }
        }

        private void PageSelectionDialog_MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel up moves one page back and wheel down one page forward, one step per event
            // whatever the delta size, clamped to the scroll range.
            if (e.Delta > 0)
            {
                _HScrollBar.Value = Math.Max(_HScrollBar.Minimum, _HScrollBar.Value - 1);
            }
            else if (e.Delta < 0)
            {
                _HScrollBar.Value = Math.Min(_HScrollBar.Maximum, _HScrollBar.Value + 1);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Focus goes to the scroll bar so keyboard scrolling acts on it at once.
            _HScrollBar.Focus();
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // Cleared on every Dispose call, including when disposing is false.
            Template = null;

            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

    }
}
