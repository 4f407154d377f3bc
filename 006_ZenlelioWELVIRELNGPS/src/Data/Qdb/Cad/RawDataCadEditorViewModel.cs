/*
 * Shows CAD mesh models fetched from a raw data service in a wrapped CadEditorViewModel, together
 * with inspection-plan points drawn as instanced spheres and, for points with a direction, as
 * cones. SetPoints rebuilds every point shape into the single scene branch that the constructor
 * registers with the scene. Setting SelectedPoints recolours the selected shapes and moves the
 * other shapes into a gray layer. GetToolTip projects the points to screen pixels to find the
 * entities under the mouse. LoadMeshModels fetches and parses a model off the UI thread and adds
 * its parts on the UI context. Cleanup unregisters and disposes the render resources the
 * constructor created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Color = System.Windows.Media.Color;
using Math = Zenlelio.DortaRa.SimpleX.Math;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Size = System.Windows.Size;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad
{
	public class RawDataCadEditorViewModel : ViewModelBase<CadEditorModel>
	{
		#region Constructors (1) 

		public RawDataCadEditorViewModel(RenderService renderService, CadEditorModel editor, IMeshModelProvider meshmodelProvider, IInspectionPlanLookupService inspectionPlanLookupService, IRawDataService rawDataService) : base(editor)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
			_RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));

			_RenderDevice = renderService.RenderDevice;

			var meshModelRepository = new MeshModelRepository(renderService, true);

			CadEditorViewModel = new CadEditorViewModel(editor, renderService, meshModelRepository, meshmodelProvider, Messenger);
			_SceneBranch = new SceneBranch();
			// Routes repository add and remove notifications into the camera refit logic, so that
			// the first model loaded into an empty repository refits the scene.
			CadEditorViewModel.CadDataChanged += (sender, args) =>
			{
				if (args.ModelsAdded) OnModelAddedInMeshModelRespository();
				if (args.ModelsRemoved) OnModelRemovedInMeshModelRespository();
			};

			_SceneBranches = new[]
			{
				_SceneBranch
			};

			CadEditorViewModel.SceneViewModel.RegisterSceneBranches(_SceneBranches);

			_UnSelectedPointsLayer = new SceneLayer(3)
			{
				Appearance = new Appearance(Zenlelio.DortaRa.SimpleX.Color3.Gray)
			};

			// The prototypes must exist before any SetPoints call, because BuildPointShapes
			// creates its shape groups from them.
			BuildInstancingShapePrototypes();
		}

		#endregion Constructors 

		#region Events (1) 

		public event EventHandler SelectedPointsChanged;

		#endregion Events 

		#region Properties (6) 

		public IMessenger Messenger => MessengerInstance;

		public IEnumerable<CadPoint> SelectedPoints
		{
			get
			{
				return _SelectedPoints;
			}
			set
			{
				// The value is copied into a list so that IndexOf works in UpdatePointsSelection;
				// null becomes an empty list, which clears the dimming and restores every point's
				// own colour.
				_SelectedPoints = value != null ? value.ToList() : new List<CadPoint>();
				UpdatePointsSelection();
				CadEditorViewModel.SceneViewModel.Invalidate();
			}
		}

		/// <summary>Gets the cad editor view model.</summary>
		public CadEditorViewModel CadEditorViewModel { get; }


		/// <summary>
		/// Gets or sets a value indicating whether point selection is allowed.
		/// </summary>
		/// <value>
		///   <c>true</c> if point selection is allowed; otherwise, <c>false</c>.
		/// </value>
		public bool AllowPointSelection
		{
			get
			{
				return _AllowPointSelection;
			}
			set
			{
				Set(ref _AllowPointSelection, value);
			}
		}

		/// <summary>
		/// Transposes the scene's model-to-view array into the WPF row-vector layout: element [r,
		/// c] becomes M(c+1)(r+1), so the last array column becomes OffsetX, OffsetY and OffsetZ.
		/// Without a scene view model, the default identity matrix is returned.
		/// </summary>
		public Matrix3D ViewerMatrix
		{
			get
			{
				Matrix3D ret = new Matrix3D();
				if (CadEditorViewModel != null && CadEditorViewModel.SceneViewModel != null)
				{
					var mat = Math.ToArray(CadEditorViewModel.SceneViewModel.ModelToViewTransform);

					ret.M11 = mat[0, 0];
					ret.M12 = mat[1, 0];
					ret.M13 = mat[2, 0];
					ret.M14 = mat[3, 0];

					ret.M21 = mat[0, 1];
					ret.M22 = mat[1, 1];
					ret.M23 = mat[2, 1];
					ret.M24 = mat[3, 1];

					ret.M31 = mat[0, 2];
					ret.M32 = mat[1, 2];
					ret.M33 = mat[2, 2];
					ret.M34 = mat[3, 2];

					ret.OffsetX = mat[0, 3];
					ret.OffsetY = mat[1, 3];
					ret.OffsetZ = mat[2, 3];
					ret.M44 = mat[3, 3];
				}

				return ret;
			}
		}

		#endregion Properties 

		#region Methods (21) 

		#region Public Methods (6) 

		public void Initialize()
		{
			CadEditorViewModel.Initialize();
		}

		/// <summary>
		/// Returns null unless a projected point lies within 10 pixels of the mouse; the first such
		/// point wins, and every point entity sharing its CAD location is added to the tooltip.
		/// Each point's Tag must be an IInspectionPlanEntity, or the cast throws.
		/// </summary>
		public CadViewerSelritraTooltipInfo GetToolTip(Point mousePosition, Size viewSize)
		{
			CadViewerSelritraTooltipInfo ret = null;

			var dummy = default(InstancingShape);
			var inspectionPlanEntities = new HashSet<IInspectionPlanEntity>();

			var position = default(Point?);

			if (_Points != null)
			{
				// Only points that currently have a sphere shape are tested; the out value is
				// discarded.
				foreach (var point in _Points.Where(pt => _PointShapes.TryGetValue(pt, out dummy)))
				{
					var p = ViewerMatrix.Transform(point.Position);

					// Maps normalized view coordinates from -1..1 to 0..1 and flips Y. For
					// example, p = (0, 0) gives (0.5, 0.5), which in an 800 by 600 view is pixel
					// (400, 300).
					var x = 0.5 * (p.X + 1);
					var y = 0.5 * (-p.Y + 1);

					if (x.IsGreaterThanOrEqualTo(0, 1e-12) && x.IsLessThanOrEqualTo(1, 1e-12) && y.IsGreaterThanOrEqualTo(0, 1e-12) && y.IsLessThanOrEqualTo(1, 1e-12))
					{
						var test = new Point(x * viewSize.Width, y * viewSize.Height);
						// Every on-screen point overwrites position, but after the break it holds
						// the hit point; with no hit, the entity set stays empty and no tooltip is
						// built.
						position = test;

						if ((test - mousePosition).Length.IsLessThan(10, 1e-12))
						{
							var entity = (IInspectionPlanEntity) point.Tag;
							inspectionPlanEntities.Add(entity);
							foreach (var pt in _Points)
							{
								var e2 = (IInspectionPlanEntity) pt.Tag;
								if (Equals(entity.GetCadLocation(), e2.GetCadLocation()))
								{
									inspectionPlanEntities.Add(e2);
								}
							}
							break;
						}
					}
				}
			}

			CadEditorViewModel.SceneViewModel.Invalidate();

			if (position != null && inspectionPlanEntities.Count > 0)
			{
				ret = new CadViewerSelritraTooltipInfo(position.Value, inspectionPlanEntities, _InspectionPlanLookupService);
			}
			
			return ret;
		}

		/// <summary>
		/// Does nothing for null info or for file names that RawDataHelper rejects. The fetch and
		/// parse run in a continuation on whichever thread completes the fetch; two UI-scheduled
		/// continuations then either add the parts or show an error, and both reset the wait
		/// cursor.
		/// </summary>
		public void LoadMeshModels(RawDataInformation rawDataInfo)
		{
			if (rawDataInfo == null || !RawDataHelper.IsValidCadModel(rawDataInfo.FileName))
			{
				return;
			}

			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

			IEnumerable<MeshModelPart> cadModels = null;
			var ui = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();

			var task = _RawDataService.GetRawData(rawDataInfo).ContinueWith(
				t =>
				{
					// If the fetch faulted, t.Result throws here, so the continuation task faults
					// and only the OnlyOnFaulted branch below runs.
					var model = ModelLoader.LoadModel(t.Result.FileName, t.Result.Data);
					if (model != null)
						cadModels = model.Parts;
				}, System.Threading.Tasks.TaskContinuationOptions.AttachedToParent | System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);

			task.ContinueWith(
				t =>
				{
					// A null model leaves cadModels null, so only the cursor is reset.
					if (cadModels != null)
					{
						AddCadData(cadModels, null);
					}
					System.Windows.Input.Mouse.OverrideCursor = null;
				},
				System.Threading.CancellationToken.None,
				System.Threading.Tasks.TaskContinuationOptions.NotOnFaulted,
				ui);

			task.ContinueWith(
				t =>
				{
					System.Windows.Input.Mouse.OverrideCursor = null;
					System.Windows.Forms.MessageBox.Show(ResourceHelper.Format<QdbResources>("RawDataFetchErrorCaption", rawDataInfo.FileName), ResourceHelper.Get<QdbResources>("RawData"), System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Hand);
				},
				System.Threading.CancellationToken.None,
				System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted,
				ui);

		}

		/// <summary>
		/// Stores the sequence without copying it and rebuilds the shapes. The current selection is
		/// reapplied only when SelectedPoints is next set. With no CAD loaded, the camera goes home
		/// and fits to the points instead.
		/// </summary>
		public void SetPoints(IEnumerable<CadPoint> points)
		{
			_Points = points;
			BuildPointShapes();

			if (!CadEditorViewModel.HasCadData)
			{
				CadEditorViewModel.SceneViewModel.SetCameraState(ConfigurationExtensions.DefaultHomeCameraState);
				CadEditorViewModel.SceneViewModel.FitScene(false);
			}
		}

		private void AddCadData(IEnumerable<MeshModelPart> cadData, Dictionary<Guid, MeshModelProperties> cadModelProperties)
		{
			CadEditorViewModel.AddCadData(cadData, cadModelProperties);
			if (CadEditorViewModel.HasCadData)
			{
				CadEditorViewModel.SceneViewModel.FitScene(true, true, true);
			}
			else
			{
				CadEditorViewModel.SceneViewModel.FitScene(false, false, false);
			}
		}

		private void ClearCadData()
		{
			if (CadEditorViewModel != null)
			{
				CadEditorViewModel.ClearCadData();
				CadEditorViewModel.SceneViewModel.Invalidate();
			}
		}

		/// <summary>
		/// Our CAD repository is empty at beginning. When a model is loaded we refit the scene.
		/// If the repository is cleared (no CAD model is loaded) we switch to a default with
		/// just the camera positioned <see cref="SetPoints" />
		/// </summary>
		private void OnModelAddedInMeshModelRespository()
		{
			// we handle the cad point case in SetPoints
			if (_Points == null || _Points.IsEmpty())
			{
				// Only the first model after an empty repository refits the camera; _NeedFitScene
				// starts true and becomes true again when a removal leaves zero models. When
				// points are present, SetPoints handles the camera instead.
				if (CadEditorViewModel.MeshModelCount == 1 && _NeedFitScene)
				{
					CadEditorViewModel.SceneViewModel.SetCameraState(ConfigurationExtensions.DefaultHomeCameraState);
					CadEditorViewModel.SceneViewModel.FitScene(false);
					_NeedFitScene = false;
				}
			}
		}

		private void OnModelRemovedInMeshModelRespository()
		{
			if (CadEditorViewModel.MeshModelCount == 0)
			{
				_NeedFitScene = true;
			}
		}

		/// <summary>
		/// Raises the selected points changed.
		/// </summary>
		public void RaiseSelectedPointsChanged()
		{
			SelectedPointsChanged?.Invoke(this, EventArgs.Empty);
		}


		#endregion Public Methods 

		#region Private Methods (11) 

		/// <summary>
		/// Builds the instancing shape prototypes.
		/// </summary>
		private void BuildInstancingShapePrototypes()
		{
			var sphereMesh = GeometryResourceBuilder.CreateSphere(3, 30, 30);
			var cylinderMesh = GeometryResourceBuilder.CreateCone(0.7f, 0.7f, 20.0f, 2, 8);

			var builderSphere = InstancingShapePrototype.Create<MeshResource>(_RenderDevice, true);
			var builderCylinder = InstancingShapePrototype.Create<MeshResource>(_RenderDevice, true);

			builderSphere.Add(sphereMesh);
			builderCylinder.Add(cylinderMesh);

			_SpherePrototype = builderSphere.ToPrototype();
			_CylinderPrototype = builderCylinder.ToPrototype();
		}

		/// <summary>
		/// Clears the appearance and shape caches and the branch, then creates one sphere per
		/// distinct CadPoint and one cone per directed point, which shares one black appearance. A
		/// null or empty point set leaves the branch empty. The cone group is added only if at
		/// least one point has a direction.
		/// </summary>
		private void BuildPointShapes()
		{
			_Appearances.Clear();
			_PointShapes.Clear();

			_SceneBranch.ClearChildren();

			if (_Points != null && _Points.Any())
			{
				var spheres = InstancingShapeGroup.Create(_SpherePrototype);
				var cylinders = InstancingShapeGroup.Create(_CylinderPrototype);
				bool hasCylinder = false;
				Appearance cylinderAppearance = new Appearance(Zenlelio.DortaRa.SimpleX.Color3.Black);
				foreach (var pt in _Points)
				{
					// map container defines
					// what appearance is used for drawing a point
					var color = pt.Color;
					// One Appearance per distinct colour, shared by all points of that colour;
					// UpdatePointsSelection looks colours up here to restore or change a point's
					// colour.
					if (!_Appearances.ContainsKey(color))
					{
						_Appearances.Add(color, new Appearance(color.ConvertToColor3()));
					}

					// create and register sphere for rendering directly in scene
					// baseSphere[i] -> points * sphereshape  (instancing)
					if (!_PointShapes.ContainsKey(pt))
					{
						// Points that compare equal get only one sphere, but each of them that has
						// a direction still adds its own cone below.
						var trafo = new DynamicScreenSizeTransformer(pt.Position.Convert(), Orientation3.Identity, 0.0f, 20.0f);
						InstancingShape newShape = default(InstancingShape);
						spheres.AddShape(_Appearances[color], trafo, out newShape);
						_PointShapes.Add(pt, newShape);
						
					}

					//add cylinders
					if (pt.Direction != null)
					{
						var trafoCylinder = new DynamicScreenSizeTransformer(pt.Position.Convert(), Orientation3.FromNormal(Math.Normalize(pt.Direction.Value.Convert())), 0.0f, 50.0f );
						cylinders.AddShape(cylinderAppearance, trafoCylinder);
						hasCylinder = true;
					}
				}
				// finally add complete shape group as shape to the scene

				_SceneBranch.AddChild(spheres.ToShapeGroup());
				if (hasCylinder)
					_SceneBranch.AddChild(cylinders.ToShapeGroup());

			}
		}

		/// <summary>
		/// Expects every point in _Points to have a shape from the last BuildPointShapes call, and
		/// every selected point's colour to be a key in _Appearances, or the dictionary lookups
		/// throw.
		/// </summary>
		private void UpdatePointsSelection()
		{
			if ((_Points != null) && (_SelectedPoints != null))
			{
				foreach (var pt in _Points)
				{
					if (!_SelectedPoints.Any())
					{
						_UnSelectedPointsLayer.RemoveNode(_PointShapes[pt]);
						_PointShapes[pt].Appearance = _Appearances[pt.Color];
					}
					else
					{
						// if the point is selected we can remove it from the unselected layer
						var index = _SelectedPoints.IndexOf(pt);
						if (index >= 0)
						{
							// Removes all shapes at the selected position from the gray layer.
							// Unselected points at that position are also kept out of it by the
							// Any check in the else branch, whatever their order in _Points.
							_PointShapes.Where(c => c.Key.Position.Equals(pt.Position)).ForEach(p => _UnSelectedPointsLayer.RemoveNode(_PointShapes[p.Key]));
							// the point color must be changed by the selection color
							_PointShapes[pt].Appearance = _Appearances[_SelectedPoints[index].Color];
						}
						else
						{
							// Unselected points that share no position with a selected point join
							// the gray layer while a selection exists, dimming them.
							if (!_SelectedPoints.Any(s => s.Position.Equals(pt.Position)))
								_UnSelectedPointsLayer.AddNode(_PointShapes[pt]);
						}
					}
				}
			}

			CadEditorViewModel.SceneViewModel.Invalidate();
		}

		#endregion Private Methods 

		#region Cleanup (1) 

		public override void Cleanup()
		{
			base.Cleanup(); // Cleanup to remove the references to itself from the default instance.

			// The branch is unregistered before the editor is cleaned up; after that the layer,
			// the prototypes and the branch created in the constructor are disposed.
			CadEditorViewModel?.SceneViewModel.UnregisterSceneBranches(_SceneBranches);
			CadEditorViewModel?.Cleanup();

			_UnSelectedPointsLayer?.Dispose();

			_SpherePrototype?.Dispose();
			_CylinderPrototype?.Dispose();
			
			_SceneBranch?.Dispose();
		}

		#endregion Cleanup 

		#endregion Methods 

		#region Fields (10) 

		private readonly RenderDevice _RenderDevice;
		private readonly SceneBranch _SceneBranch;
		private readonly SceneBranch[] _SceneBranches;

		private readonly SceneLayer _UnSelectedPointsLayer;
		private IEnumerable<CadPoint> _Points;
		private List<CadPoint> _SelectedPoints;

		private bool _AllowPointSelection;

		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly IRawDataService _RawDataService;

		private InstancingShapePrototype _SpherePrototype;
		private InstancingShapePrototype _CylinderPrototype;

		private readonly Dictionary<Color, Appearance> _Appearances = new Dictionary<Color, Appearance>();
		/// <summary>
		/// Maps each distinct point to its sphere; GetToolTip and UpdatePointsSelection rely on it
		/// matching the current _Points.
		/// </summary>
		private readonly Dictionary<CadPoint, InstancingShape> _PointShapes = new Dictionary<CadPoint, InstancingShape>();

		/// <summary>
		/// Starts true so that the first loaded model refits the camera.
		/// </summary>
		private bool _NeedFitScene = true;

		#endregion Fields 
	}
}
