/*
 * Hosts a CAD editing view over an image element inside a page viewer. Attach builds the view
 * model with CAD points taken from the inspection plan and adds the view to the layout root before
 * the base class attaches, and Detach reverses this and cleans up the view model. Escape marks the
 * edit as canceled and hides the host, which stops the snapshot from being written back and makes
 * the editor report itself clean. The control bounds are centered on the element, sized to its
 * original aspect ratio and converted from millimetres to device-independent units.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor
{
    public class ImageInplaceEditor : InplaceEditor
    {
        /// <summary>
        /// Millimetres per device-independent unit: 25.4 mm per inch divided by 96 units per inch,
        /// so 25.4 mm becomes 96 units.
        /// </summary>
        private const double DeviceIndependentPointWidth = 0.26458333333333334;

        private readonly RenderService _RenderService;
        private readonly ICadDataProvider _CadDataProvider;
        private readonly IMeshModelProvider _MeshModelProvider;
        private bool _EditCanceled;
        private ImageInplaceEditorView _ImageInplaceEditorView;
        private ImageInplaceEditorViewModel _ImageInplaceEditorViewModel;

        public ImageInplaceEditor(RenderService renderService, ICadDataProvider cadDataProvider, IMeshModelProvider meshModelProvider)
        {
            _RenderService = renderService;
            // Both providers are required; passing null for either throws at construction.
            _CadDataProvider = cadDataProvider ?? throw new ArgumentNullException(nameof(cadDataProvider));
            _MeshModelProvider = meshModelProvider  ?? throw new ArgumentNullException(nameof(meshModelProvider));
            KeyDown += InplaceEditorHost_KeyDown;
        }

        /// <summary>
        /// After Escape the editor reports clean even if the CAD editor holds changes.
        /// </summary>
        public override bool IsDirty => _ImageInplaceEditorViewModel.IsDirty && !_EditCanceled;

        private void InplaceEditorHost_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking the key handled stops further processing of Escape; the flag then blocks
                // the snapshot write-back.
                e.Handled = true;
                _EditCanceled = true;
                Visibility = Visibility.Hidden;
            }
        }

        public override void SetValueToUnderlyingElement()
        {
            // The base write-back always runs first; the image snapshot is pushed only when the
            // edit was not canceled.
            base.SetValueToUnderlyingElement();

            if (!_EditCanceled)
            {
                _ImageInplaceEditorViewModel.PushSnapshotImageToElement();
            }
        }

        public override void Attach(WpfPageViewer viewer, Element underlyingElement)
        {
            // Points are built first because the view model takes them in its constructor; they
            // are null when the element has no page.
            var cadEditorPoints = CreateCadEditorPoints(underlyingElement);

            // The cast throws for any element that is not an ImageElement.
            _ImageInplaceEditorViewModel = new ImageInplaceEditorViewModel((ImageElement) underlyingElement, _RenderService, _MeshModelProvider, cadEditorPoints);
            _ImageInplaceEditorView = new ImageInplaceEditorView() { DataContext = _ImageInplaceEditorViewModel };
            LayoutRoot.Children.Add(_ImageInplaceEditorView);

            // The base attach runs only after the view is already in the layout root.
            base.Attach(viewer, underlyingElement);
        }

        private IReadOnlyList<CadPoint> CreateCadEditorPoints(Element element)
        {
            if (element.Page == null)
            {
                return null;
            }

            var cadPoints = new List<CadPoint>();

            // Each location and entity pair becomes one point, colored by the entity's category.
            foreach (var (cadLocation, inspectionPlanEntity) in _CadDataProvider.GetCadLocationEntities(element))
            {
                string category = inspectionPlanEntity.GetCategory();
                Color color = DataTreeNode.GetCategoryColorWpf(category);
                cadPoints.Add(new CadPoint(color, cadLocation.Location, inspectionPlanEntity.GetCadDirection(), category, inspectionPlanEntity));
            }

            return cadPoints;
        }

        public override void Detach()
        {
            // Fields are nulled after cleanup, so a second Detach removes nothing and cleans
            // nothing further.
            base.Detach();

            if (_ImageInplaceEditorView != null)
            {
                LayoutRoot.Children.Remove(_ImageInplaceEditorView);
            }
            _ImageInplaceEditorView = null;
            
            _ImageInplaceEditorViewModel?.Cleanup();
            _ImageInplaceEditorViewModel = null;
        }

        protected override System.Windows.Rect CalculateControlBounds()
        {
            var imageElement = UnderlyingElement as ImageElement;
            // A null or non-image element gives an empty rectangle.
            if (imageElement == null)
            {
                return Rect.Empty;
            }

            var localBounds = imageElement.GetBounds(BoundsReference.Local);
            // Center of the element's local bounds, which is then mapped to global millimetres.
            Point position = localBounds.TopLeft + new Vector(localBounds.Width / 2, localBounds.Height / 2);

            // Convert to global mm
            position = imageElement.Element2Global(new UnitPoint(position, PageUnit.Mm), false).AsMm;
            // The size comes from the original aspect ratio, not the element's current size, so
            // the rectangle stays centered on the same point but may differ in shape.
            Size size = imageElement.CalcSizeForOriginalAspectRatio().AsMm;

            // Example: center (100, 50) mm and size 52.917 x 26.458 mm give left 277.95, top
            // 138.98, width 200 and height 100 units.
            return new Rect(
                (position.X - size.Width / 2) / DeviceIndependentPointWidth,
                (position.Y - size.Height / 2) / DeviceIndependentPointWidth,
                size.Width / DeviceIndependentPointWidth,
                size.Height / DeviceIndependentPointWidth);
        }
    }
}
