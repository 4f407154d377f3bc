/*
 * Exposes a CadDeviationAnalysisElement through CadEditorModel's properties so an editor can read
 * and write its view state. Getters read from the element's CadEditorConfiguration. Setters turn
 * null into a default and assign a new configuration built with With, so every write replaces the
 * whole configuration object on the element. Writes to CadData and CadModelProperties are
 * discarded.
 */
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.DortaRa.SimpleX.Extensions;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using SimpleX = Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis.ViewModels
{
    internal class CadDeviationAnalysisAdapter : CadEditorModel
    {
        /// <summary>
        /// The element whose configuration and brush every property reads and writes; the
        /// constructor rejects null.
        /// </summary>
        private readonly CadDeviationAnalysisElement _Model;

        public CadDeviationAnalysisAdapter(CadDeviationAnalysisElement model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            this._Model = model;
        }

        public override MeshModelPart[] CadData
        {
            get
            {
                // Returns a new array on each read: empty when the element has no CAD model,
                // otherwise holding just that model.
                return this._Model.CadModel == null ? new MeshModelPart[]{} : new[] { this._Model.CadModel };
            }
            set { }
        }

        public override Dictionary<Guid, MeshModelProperties> CadModelProperties
        {
            // A fresh empty dictionary on each read, so entries added by a caller are not kept.
            get { return new Dictionary<Guid, MeshModelProperties>(); }
            set { }
        }

        public override SceneViewConfiguration CadViewProperties
        {
            get { return this._Model.CadEditorConfiguration.SceneViewConfiguration; }
            set
            {
                var sceneView = value ?? SceneViewConfiguration.Default;
                this._Model.CadEditorConfiguration = this._Model.CadEditorConfiguration.With(sceneView);
            }
        }

        public override CadViewConfiguration CadViewConfiguration
        {
            get { return this._Model.CadEditorConfiguration.CadViewConfiguration; }
            set
            {
                var sceneView = value ?? CadViewConfiguration.Default;
                this._Model.CadEditorConfiguration = this._Model.CadEditorConfiguration.With(sceneView);
            }
        }

        public override SimpleX.CameraState CadCameraState
        {
            get { return CameraConfiguration.CameraState; }
            set
            {
                // A null camera state is replaced by a newly created one.
                var sceneView = value ?? (SimpleX.CameraState)SimpleX.CameraState.Create();
                this.CameraConfiguration = this.CameraConfiguration.With(sceneView);
            }
        }

        /// <summary>
        /// Camera setters go through here, so the camera configuration is rebuilt first and then
        /// written into a new editor configuration.
        /// </summary>
        private CameraConfiguration CameraConfiguration
        {
            get { return this._Model.CadEditorConfiguration.CameraConfiguration; }
            set
            {
                var cameraConfiguration = value ?? CameraConfiguration.Default;
                this._Model.CadEditorConfiguration = this._Model.CadEditorConfiguration.With(cameraConfiguration);
            }
        }

        public override SimpleX.CameraState CadHomeCameraState
        {
            get { return CameraConfiguration.HomeCameraState; }
            set
            {
                var sceneView = value ?? (SimpleX.CameraState)SimpleX.CameraState.Create();
                this.CameraConfiguration = this.CameraConfiguration.WithHomeSetting(sceneView);
            }
        }

        public override SimpleX.Position3? CadHomeRotationCenter
        {
            get { return CameraConfiguration.HomeRotationCenter; }
            set
            {
                // A null center is stored as Position3.Zeros, not as null.
                this.CameraConfiguration = this.CameraConfiguration.WithHomeSetting(value ?? SimpleX.Position3.Zeros);
            }
        }

        public override SimpleX.Position3? CadRotationCenter
        {
            get { return CameraConfiguration.RotationCenter; }
            set
            {
                this.CameraConfiguration = this.CameraConfiguration.With(value ?? SimpleX.Position3.Zeros);
            }
        }

        public override SimpleX.Color4 Background
        {
            get { return _Model.BackgroundBrush.FirstColor.Convert(); }
            // The new brush is built from the current one plus the new color, while the getter
            // reads only its first color.
            set { _Model.BackgroundBrush = new BrushStyle(_Model.BackgroundBrush, value.Convert()); }
        }
    }
}
