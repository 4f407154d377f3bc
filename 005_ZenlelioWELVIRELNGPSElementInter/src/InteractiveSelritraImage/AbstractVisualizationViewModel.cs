/*
 * Base for view models that draw a visualization's measurement shapes into a 3D scene. The
 * constructor creates one scene branch, registers it with the scene view model and subscribes to
 * the model's Changed event. Each change rebuilds the branch's children from the shape builder and
 * invalidates the scene. Dispose undoes the subscription and registration and disposes the branch
 * and the builder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
	internal abstract class AbstractVisualizationViewModel : IDisposable
	{
		public abstract bool IsDirectionalVisualization { get; }
		public abstract bool CanShowColorScale { get; }
		private readonly CadPlotDataHelper _PlotData;
		private readonly SceneBranch _SceneBranch;
		private readonly SceneViewModel _SceneViewModel;
		private readonly SceneBranch[] _SceneBranches;
		/// <summary>
		/// Optional; when null, rebuilds skip clearing tooltips.
		/// </summary>
		private readonly MultiDictionary<Point3D, TooltipInformation> _Tooltips;

		protected AbstractVisualizationViewModel(AbstractVisualizationFacade visualization, CadPlotDataHelper plotData, SceneViewModel sceneViewModel,
			ShapeBuilder shapeBuilder, MultiDictionary<Point3D, TooltipInformation> tooltips = null)
		{
			if (visualization == null)
				throw new ArgumentNullException(nameof(visualization));
			if (sceneViewModel == null)
				throw new ArgumentNullException(nameof(sceneViewModel));
			if (plotData == null)
				throw new ArgumentNullException(nameof(plotData));

			this._PlotData = plotData;
			this._SceneViewModel = sceneViewModel;
			this.ShapeBuilder = shapeBuilder ?? throw new ArgumentNullException(nameof(shapeBuilder));
			this._SceneBranch = new SceneBranch(false);
			// The same array instance is passed to both RegisterSceneBranches and
			// UnregisterSceneBranches.
			this._SceneBranches = new[] { this._SceneBranch };
			this._SceneViewModel.RegisterSceneBranches(this._SceneBranches);
			this.Model = visualization;
			this.Model.Changed += this.VisualizationOnChanged;
			this._Tooltips = tooltips;
		}

		public AbstractVisualizationFacade Model { get; }
		public ShapeBuilder ShapeBuilder { get; }

		public bool? IsVisible
		{
			get => this._SceneBranch.IsVisible;
			// Invalidates the scene so a visibility change is redrawn.
			set
			{
				this._SceneBranch.IsVisible = value;
				this._SceneViewModel.Invalidate();
			}
		}

		private void VisualizationOnChanged(object sender, EventArgs eventArgs)
		{
			this.BuildMeasurementShapes();
		}

		/// <summary>
		/// Clears old shapes and tooltips first so rebuilds never stack on earlier output. Without
		/// measurements, the branch stays empty but the scene is still invalidated, so the cleared
		/// view is drawn.
		/// </summary>
		public void BuildMeasurementShapes()
		{
			this._Tooltips?.Clear();
			this._SceneBranch.ClearChildren();
			if (this._PlotData.HasMeasurements)
			{
				this._SceneBranch.AddChildren(this.BuildSceneGroups());
			}
			this._SceneViewModel.Invalidate();
		}

		/// <summary>
		/// The default delegates to ShapeBuilder.Build; subclasses may override it.
		/// </summary>
		protected virtual IEnumerable<SceneGroup> BuildSceneGroups()
		{
			return this.ShapeBuilder.Build();
		}

		public virtual void Dispose()
		{
			// Unsubscribes first so a late Changed event cannot rebuild into a branch that is
			// being disposed.
			this.Model.Changed -= this.VisualizationOnChanged;
			this._SceneViewModel.UnregisterSceneBranches(this._SceneBranches);
			this._SceneBranch.Dispose();
			this.ShapeBuilder.Dispose();
		}
	}
}
