/*
 * Fits an image element to the CAD editor model by forwarding each model, view, camera and
 * rotation-center property straight to the element, so editor changes land on the element as soon
 * as they are set. Mesh data handling comes from the base adapter. Only the background needs
 * conversion, between the element's brush and the editor's color.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor
{
    public class ImageCadEditorAdapter : CadEditorAdapterBase<ImageElement>
    {
        public ImageCadEditorAdapter(ImageElement imageElement)
            : base(imageElement)
        { }

        public override System.Collections.Generic.Dictionary<System.Guid, MeshModelProperties> CadModelProperties
        {
            // These properties live on the element's CAD data object rather than on the element,
            // keyed by Guid.
            get => CadElement.CadData.CadModelProperties;
            set => CadElement.CadData.CadModelProperties = value;
        }

        public override SceneViewConfiguration CadViewProperties
        {
            get => CadElement.CadViewProperties;
            set => CadElement.CadViewProperties = value;
        }

        public override CadViewConfiguration CadViewConfiguration
        {
            get => CadElement.CadViewConfiguration;
            set => CadElement.CadViewConfiguration = value;
        }

        public override CameraState CadCameraState
        {
            get => CadElement.CadCameraState;
            set => CadElement.CadCameraState = value;
        }

        public override CameraState CadHomeCameraState
        {
            get => CadElement.CadHomeCameraState;
            set => CadElement.CadHomeCameraState = value;
        }

        public override Position3? CadHomeRotationCenter
        {
            get => CadElement.CadHomeRotationCenter;
            set => CadElement.CadHomeRotationCenter = value;
        }

        public override Position3? CadRotationCenter
        {
            get => CadElement.CadRotationCenter;
            set => CadElement.CadRotationCenter = value;
        }

        public override Color4 Background
        {
            // Only the brush's first color is read, so any further colors of the brush are not
            // shown to the editor.
            get => CadElement.BackgroundBrush.FirstColor.Convert();
            // A new brush is built from the current brush and the converted color, not from the
            // color alone.
            set => CadElement.BackgroundBrush = new BrushStyle(CadElement.BackgroundBrush, value.Convert());
        }

        /// <summary>
        /// Plain read-only pass-throughs that callers of this adapter can read; they are not
        /// overrides of the editor model.
        /// </summary>
        public double OriginalAspectRatio => CadElement.OriginalAspectRatio;
        public System.Windows.Rect TrimmingRect => CadElement.TrimmingRect;
    }
}
