using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
    /// <summary>
    /// Model for the configuration of interactive Mesh model Elements (CAD Element)
    /// </summary>
    public abstract class CadEditorModel
    {
        /// <summary>
        /// Cad model data used for visualization of the model
        /// </summary>
        public abstract MeshModelPart[] CadData { get; set; }

        /// <summary>
        /// Additional information like unit, usage for model parameter like pmi and site master
        /// </summary>
        public abstract Dictionary<Guid, MeshModelProperties> CadModelProperties { get; set; }

        /// <summary>
        /// Configuration of the 3D scene visualization
        /// </summary>
        public abstract SceneViewConfiguration CadViewProperties { get; set; }

        /// <summary>
        /// Configuration that defines if and how measured characteristics should be projected into the model
        /// </summary>
        public abstract CadViewConfiguration CadViewConfiguration { get; set; }

        /// <summary>
        /// initial camera position of the 3D view
        /// </summary>
        public abstract CameraState CadCameraState { get; set; }

        /// <summary>
        /// Camera position for the home button
        /// </summary>
        public abstract CameraState CadHomeCameraState { get; set; }

        /// <summary>
        /// Can be used to replace the result of CenterOfModel which is used as fixed point for all rotation around the X and Y Axis
        /// </summary>
        public abstract Position3? CadHomeRotationCenter { get; set; }

        /// <summary>
        /// The center of the rotation. This can be replaced by the changes of <see cref="CadHomeRotationCenter"/> 
        /// </summary>
        public abstract Position3? CadRotationCenter { get; set; }

        /// <summary>
        /// Color for the background of the 3D scene
        /// </summary>
        public abstract Color4 Background { get; set; }
    }
}
