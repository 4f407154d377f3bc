/*
 * Owns one scene branch, registered with the scene view model at construction. The branch is
 * refilled from the shape builder whenever the visualization reports a relevant change or
 * BuildDefectShapes is called. Dispose undoes construction: it unsubscribes, unregisters the
 * branch, and disposes both the branch and the builder.
 */
using System;
using System.Linq;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Holds on to the scene objects created from a snapshot.
	/// </summary>
	internal abstract class DefectVisualizationViewModel : IDisposable
	{
		#region construction

		/// <summary> Builds a new instance of <see cref="DefectVisualizationViewModel"/>. </summary>
		protected DefectVisualizationViewModel(DefectVisualization visualization, SceneViewModel sceneViewModel, DefectShapeBuilder shapeBuilder)
		{
			Model = visualization ?? throw new ArgumentNullException(nameof(visualization));
			// Every relevant change to the visualization triggers a full rebuild of the branch.
			Model.Changed += VisualizationOnChanged;

			_SceneViewModel = sceneViewModel ?? throw new ArgumentNullException(nameof(sceneViewModel));
			_ShapeBuilder = shapeBuilder ?? throw new ArgumentNullException(nameof(shapeBuilder));

			SceneBranch = new SceneBranch(false);
			// The array is kept so that Dispose unregisters the same instance that was registered
			// here.
			_SceneBranches = new[] { SceneBranch };
			_SceneViewModel.RegisterSceneBranches(_SceneBranches);
		}

		#endregion
		#region internals

		private readonly SceneViewModel _SceneViewModel;
		private readonly DefectShapeBuilder _ShapeBuilder;

		private readonly SceneBranch[] _SceneBranches;

		#endregion
		#region public interface

		public SceneBranch SceneBranch { get; }
		public DefectVisualization Model { get; }

		/// <summary>
		/// True when ChildNodes is null or has no entries.
		/// </summary>
		public bool IsEmpty => SceneBranch.ChildNodes == null || !SceneBranch.ChildNodes.Any();

		private void VisualizationOnChanged(object sender, EventArgs eventArgs)
		{
			BuildDefectShapes();
		}

		public void BuildDefectShapes()
		{
			// Clearing first means that a null result leaves the branch empty instead of showing
			// old shapes.
			SceneBranch.ClearChildren();

			if (Model.Element.Defects.Any())
			{
				SceneGroup sceneGroup = BuildSceneGroup();
				// Build returns null when no defect received a color.
				if (sceneGroup != null)
					SceneBranch.AddChild(sceneGroup);
			}

			// Invalidate runs even when nothing was added, so the removal of old shapes is also
			// redrawn.
			_SceneViewModel.Invalidate();
		}

		private SceneGroup BuildSceneGroup()
		{
			return _ShapeBuilder.Build();
		}

		public virtual void Dispose()
		{
			Model.Changed -= VisualizationOnChanged;
			_SceneViewModel.UnregisterSceneBranches(_SceneBranches);
			SceneBranch.Dispose();
			_ShapeBuilder.Dispose();
		}
		#endregion
	}
}
