/*
 * Presents a CadDeviationAnalysisElementModel to the CAD editor through the CadEditorModel base.
 * Every overridden property reads from the wrapped model, and each one with a setter writes
 * straight back to it, so no state is held here.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
   using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
   using Zenlelio.WELVIREL.PiWeb.MeshModel;
   using Zenlelio.WELVIREL.PiWeb.Meshmodels;

   internal class CadDeviationAnalysisAdapter : CadEditorModel
   {
      readonly CadDeviationAnalysisElementModel _Model;

      public CadDeviationAnalysisAdapter(CadDeviationAnalysisElementModel model)
      {
         _Model = model;
      }

      public override Color? DefaultColor => this._Model.DefaultColor;

      public override PartProperty[] PartProperties => this._Model.PartProperties;

      /// <summary>
      /// The setter writes to the wrapped model itself, so the editor and the element read and
      /// change one CadModel value.
      /// </summary>
      public override MeshModelPart CadModel
      {
         get { return this._Model.CadModel; }
         set { this._Model.CadModel = value; }
      }

      public override CadEditorConfiguration CadEditorConfiguration
      {
         get { return this._Model.CadEditorConfiguration; }
         set { this._Model.CadEditorConfiguration = value; }
      }

      public override float CameraFieldOfView
      {
         get { return this._Model.CameraFieldOfView; }
         set { this._Model.CameraFieldOfView = value; }
      }

      public override CameraProjection CameraProjection
      {
         get { return this._Model.CameraProjection; }
         set { this._Model.CameraProjection = value; }
      }
   }
}
