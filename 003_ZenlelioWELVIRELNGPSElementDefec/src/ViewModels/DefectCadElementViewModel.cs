/*
 * Connects a defect CAD element model to the CAD editor. It builds a 3D defect visualization for
 * the chosen mode, places one label per colored defect, and can fit the view to the defects. Build
 * and ModelOnChanged both rebuild the visualization first and the labels second. This class owns
 * the visualization view model and its disposable. It releases both on each rebuild and when
 * navigating away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using log4net;
using Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.SimpleX;
using ICommand = Zenlelio.WELVIREL.PiWeb.UI.Commanding.ICommand;

// ReSharper disable PossibleInvalidOperationException
// ReSharper disable once CheckNamespace

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels
{
	public class DefectCadElementViewModel : InteractiveCadElementViewModel<DefectCadElement>
	{
		#region Fields

		/// <summary>
		/// Shape view model for the current mode. It stays null while there are no defects, and
		/// then fitting, shape rebuilds and the fit command are skipped.
		/// </summary>
		private DefectVisualizationViewModel _VisualizationViewModel;
		/// <summary>
		/// The visualization object behind _VisualizationViewModel, disposed together with it.
		/// </summary>
		private IDisposable _VisualizationDisposable;

		#endregion

		#region Constructors and Destructors

		public DefectCadElementViewModel(DefectCadElement element) : base(element)
		{
			// This has an effect only if a non-empty visualization already exists and the model
			// asks for fitting; otherwise it returns at once.
			FitDefectsIntoView();
		}

		#endregion

		#region Public Properties

		public ICommand CloseTooltipsCommand => new Command(ExecuteCloseTooltips);

		/// <summary>
		/// Enabled only while a non-empty visualization exists, so ExecuteFitDefects always has a
		/// SceneBranch to fit.
		/// </summary>
		public ICommand FitDefectsCommand => new Command(ExecuteFitDefects, CanExecuteFitDefects);

		public DefectCadVisualizationMode VisualizationMode
		{
			get => Model.VisualizationMode;
			set
			{
				// An unchanged value returns early and raises no notification.
				if (Model.VisualizationMode == value) return;
				Model.VisualizationMode = value;
				RaisePropertyChanged();
			}
		}

		#endregion

		#region Non-Public Methods

		private void ExecuteCloseTooltips()
		{
			// Tooltips are closed only when the CAD editor reports itself dirty.
			if (CadEditorViewModel.IsDirty)
				Model.CloseTooltips();
		}

		private bool CanExecuteFitDefects() => _VisualizationViewModel != null && !_VisualizationViewModel.IsEmpty;

		private void ExecuteFitDefects()
		{
			CadEditorViewModel.FitNodes(new[] { _VisualizationViewModel.SceneBranch });
		}

		protected override void ModelOnChanged(string propertyName)
		{
			base.ModelOnChanged(propertyName);

			// A color provider change only recolors the existing shapes and relabels. A new defect
			// list or mode needs a new visualization, new labels and a fit, in that order.
			switch (propertyName)
			{
				case "DefectColorProvider":
					_VisualizationViewModel?.BuildDefectShapes();
					CreateLabels();
					break;
				case "Defects":
				case "VisualizationMode":
					CreateVisualization();
					CreateLabels();
					FitDefectsIntoView();
					break;
			}
		}

		private void FitDefectsIntoView()
		{
			// Design mode, or an absent or empty visualization, leaves the view unchanged.
			if (IsInDesignMode || _VisualizationViewModel == null || _VisualizationViewModel.IsEmpty) return;

			if (Model.FitDefects)
				CadEditorViewModel.FitNodes(new[] { _VisualizationViewModel.SceneBranch });
		}

		private void CreateVisualization()
		{
			// The previous visualization is released first. Nulling both fields means an empty
			// defect list leaves no stale shapes for later calls to use.
			_VisualizationViewModel?.Dispose();
			_VisualizationDisposable?.Dispose();
			_VisualizationViewModel = null;
			_VisualizationDisposable = null;

			// With no defects the fields stay null, so later calls skip the visualization.
			if (Model.Defects == null || !Model.Defects.Any())
				return;

			// Each mode pairs a visualization with its matching shape view model. Any other mode
			// value throws.
			switch (VisualizationMode)
			{
				case DefectCadVisualizationMode.Sphere:
					{
						var visualization = new DefectSphereVisualization(Model);
						_VisualizationDisposable = visualization;
						_VisualizationViewModel = new DefectSphereViewModel(visualization, CadEditorViewModel.SceneViewModel);
						break;
					}

				case DefectCadVisualizationMode.Box:
					{
						var visualization = new DefectBoxVisualization(Model);
						_VisualizationDisposable = visualization;
						_VisualizationViewModel = new DefectBoxViewModel(visualization, CadEditorViewModel.SceneViewModel);
						break;
					}

				case DefectCadVisualizationMode.Voxels:
					{
						var visualization = new DefectVoxelsVisualization(Model);
						_VisualizationDisposable = visualization;
						_VisualizationViewModel = new DefectVoxelsViewModel(visualization, CadEditorViewModel.SceneViewModel);
						break;
					}

				default:
					throw new InvalidOperationException(string.Format("Unknown defect cad visualization mode: {0}", VisualizationMode));
			}

			_VisualizationViewModel?.BuildDefectShapes();
		}

		protected override void CreateLabels()
		{
			// Labels are cleared when there are no defects or labels are switched off.
			if (Model.Defects == null || !Model.Defects.Any() || !Model.ShowLabels)
			{
				Labels = null;
				return;
			}

			var labels = new List<InteractiveCadElementLabelViewModel>();
			// Defects are grouped by plot so each plot's coordinate system is converted only once.
			foreach (var g in Model.Defects.GroupBy(d => d.Plot))
			{
				var coordinateSystem = g.Key.Nominal.CoordinateSystem;
				var origin = new Vector3((float)coordinateSystem.Origin.X, (float)coordinateSystem.Origin.Y, (float)coordinateSystem.Origin.Z);
				// The axis vectors become the matrix columns. The affine transform built from the
				// inverse matrix and the origin is applied to each defect center below.
				var axis = new Matrix3((float)coordinateSystem.Axis1.X, (float)coordinateSystem.Axis2.X, (float)coordinateSystem.Axis3.X,
										(float)coordinateSystem.Axis1.Y, (float)coordinateSystem.Axis2.Y, (float)coordinateSystem.Axis3.Y,
										(float)coordinateSystem.Axis1.Z, (float)coordinateSystem.Axis2.Z, (float)coordinateSystem.Axis3.Z);
				var transform = Zenlelio.DortaRa.SimpleX.Math.Affine(Matrix3.Invert(axis), origin);

				foreach (var d in g)
				{
					var color = Model.DefectColorProvider.GetColor(d, Model);

					// A defect gets no label when its color is missing or fully transparent (alpha
					// 0).
					if (!color.HasValue)
						continue;

					if (color.Value.A == 0)
						continue;

					// The label sits at the center of the defect box, which is its position plus
					// half its size on each axis. For example, position X 10 and size X 4 give 12.
					var position = transform * new Position3((float)(d.Defect.Position.X + .5 * d.Defect.Size.X),
															(float)(d.Defect.Position.Y + .5 * d.Defect.Size.Y),
															(float)(d.Defect.Position.Z + .5 * d.Defect.Size.Z));

					var labelText = Evaluate(Model.LabelText, d);
					labels.Add(new InteractiveCadElementLabelViewModel(new Point3D(position.X, position.Y, position.Z), labelText, color.Value));
				}
			}
			Labels = labels;
		}

		/// <summary>
		/// Any exception while parsing or evaluating returns null, so one bad expression still lets
		/// all the other labels be created.
		/// </summary>
		private string Evaluate(string expression, DefectItem defect)
		{
			try
			{
				return Zenlelio.WELVIREL.Globals.SystemExpressions.SystemExpressionEngine.ThreadInstance.ParseAndEval(Model.Page?.Report.SystemInformation, new DefectSystemVarUserData(defect, Model), expression, out _)?.ToString();
			}
			catch
			{
				return null;
			}
		}

		public override bool NavigateFrom(bool closing)
		{
			base.NavigateFrom(closing);

			// Releases the visualization resources; navigating away is always reported as allowed.
			_VisualizationViewModel?.Dispose();
			_VisualizationDisposable?.Dispose();

			return true;
		}

		protected override void Build()
		{
			base.Build();

			CreateVisualization();
			CreateLabels();
		}

		#endregion
	}
}
