/*
 * Exposes an interactive CAD element's mesh parts, model properties, view settings, camera states,
 * rotation centers and background through the members of CadEditorAdapterBase. Most members read
 * and write the element directly; only the mesh parts and the background add logic.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
    public class InteractiveCadEditorAdapter : CadEditorAdapterBase<InteractiveCadElementBase>
    {
        public InteractiveCadEditorAdapter(InteractiveCadElementBase interactiveCadElement) : base(interactiveCadElement)
        {
        }

        public override MeshModelPart[] CadData
        {
            // Returns a new array of the dynamic model's parts when one is present, otherwise the
            // parts held by the base adapter.
            get => CadElement.DynamicModel?.Parts.ToArray() ?? base.CadData;
            set
            {
                // While a dynamic model is set, assigned parts are discarded, so the getter keeps
                // returning the dynamic model's parts.
                if (CadElement.DynamicModel != null)
                    return;
                base.CadData = value;
            }
        }

        public override Dictionary<System.Guid, MeshModelProperties> CadModelProperties
        {
            // Reads the element's stored CAD data directly, so these properties do not follow the
            // dynamic-model switch used by CadData.
            get => CadElement.CadData.CadModelProperties;
            set => CadElement.CadData.CadModelProperties = value;
        }

        public override SceneViewConfiguration CadViewProperties
        {
            get => CadElement.SceneViewConfiguration;
            set => CadElement.SceneViewConfiguration = value;
        }

        public override CadViewConfiguration CadViewConfiguration
        {
            get => CadElement.CadViewConfiguration;
            set => CadElement.CadViewConfiguration = value;
        }

        public override Zenlelio.DortaRa.SimpleX.CameraState CadCameraState
        {
            get => CadElement.CadCameraState;
            set => CadElement.CadCameraState = value;
        }

        public override Zenlelio.DortaRa.SimpleX.CameraState CadHomeCameraState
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
            // Only the brush's first colour is reported.
            get => CadElement.BackgroundBrush.FirstColor.Convert();
            // Replaces the brush with a new BrushStyle built from the current brush and the
            // converted colour.
            set => CadElement.BackgroundBrush = new BrushStyle(CadElement.BackgroundBrush, value.Convert());
        }
    }
}
