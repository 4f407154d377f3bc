/*
 * Keeps a popup taken from the view's resources next to the mouse over MainPanel. The handlers are
 * added with handledEventsToo, so they run even when child controls handle the mouse events.
 * Moving with a button held does not move the popup; releasing it moves the popup once. A new
 * DataContext is copied to the popup by hand.
 */
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.Views
{
    public partial class CadDeviationAnalysisView : UserControl
    {
        public const String PopupKey = "Popup";
        /// <summary>
        /// False between mouse down and mouse up; only then does moving skip repositioning.
        /// </summary>
        private Boolean _ArrangePopup = true;

        public CadDeviationAnalysisView()
        {
            InitializeComponent();
            // Ties the popup's placement to this view as soon as the resources are loaded.
            GetPopup().PlacementTarget = this;

            MainPanel.AddHandler(Mouse.MouseMoveEvent, new MouseEventHandler(MainPanel_OnMouseMove), true);
            MainPanel.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(MainPanel_OnMouseDown), true);
            MainPanel.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(MainPanel_OnMouseUp), true);
        }

        private void MainPanel_OnMouseDown(object sender, MouseEventArgs e)
        {
            _ArrangePopup = false;
        }

        private void MainPanel_OnMouseUp(object sender, MouseEventArgs e)
        {
            _ArrangePopup = true;
            ArrangePopup(e);
        }

        private void MainPanel_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_ArrangePopup)
            {
                return;
            }

            ArrangePopup(e);
        }

        private void ArrangePopup(MouseEventArgs e)
        {
            Popup popup = GetPopup();

            Point position = e.GetPosition(this);
            position = PointToScreen(position);

            // Screen coordinates are divided by DpiX and scaled by 96, e.g. Y 300 at DpiX 144
            // gives 200; subtracting the bottom margin and child height places the popup above the
            // cursor.
            popup.VerticalOffset = position.Y / Globals.Globals.DpiX * 96 - popup.Margin.Bottom - popup.Child.RenderSize.Height;
            popup.HorizontalOffset = position.X / Globals.Globals.DpiX * 96 + popup.Margin.Left;
        }

        private Popup GetPopup()
        {
            return (Popup)FindResource(PopupKey);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                GetPopup().DataContext = DataContext;
            }

            base.OnPropertyChanged(e);
        }
    }
}
