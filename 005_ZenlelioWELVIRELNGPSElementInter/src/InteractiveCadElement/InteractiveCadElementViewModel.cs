/*
 * Base view model for an interactive CAD element. It owns a CadEditorViewModel that is created by
 * Build in the constructor, rebuilt on NavigateTo if missing, and torn down on NavigateFrom.
 * Between NavigateTo and NavigateFrom, the model's Changed events are batched and handled on the
 * dispatcher. Label-style changes are forwarded as property notifications, label-text changes call
 * the abstract CreateLabels, enabled and CAD-data changes drive the editor, and CAD or camera
 * changes regenerate the model's thumbnail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	public abstract class InteractiveCadElementViewModel<T> : InteractiveElementViewModelBase<T> where T : InteractiveCadElementBase
	{
		public IMessenger Messenger => MessengerInstance;

		private CadEditorViewModel _CadEditorViewModel;

		public CadEditorViewModel CadEditorViewModel
		{
			get => _CadEditorViewModel;
			private set
			{
				// Set returns false when the value is unchanged, so the icon flag is only updated
				// for a new editor and never touched after teardown to null.
				if (!Set(ref _CadEditorViewModel, value))
					return;

				if (_CadEditorViewModel != null)
					_CadEditorViewModel.RenderSettingIcon = (RenderMode != PageRenderMode.Lupe);
			}
		}

		public bool IsInteractive => Model.Enabled;

		public Zenlelio.DortaRa.SimpleX.CameraState CadCameraState => CadEditorViewModel.SceneViewModel.CameraState;


		private IDisposable _ModelChangedSubscription;
		private IReadOnlyCollection<InteractiveCadElementLabelViewModel> _Labels;

		public IReadOnlyCollection<InteractiveCadElementLabelViewModel> Labels
		{
			get => _Labels;
			protected set => Set(ref _Labels, value);
		}

		public FontStyle LabelFontStyle => Model.LabelFontStyle;

		public BorderStyle LabelBorderStyle => Model.LabelBorderStyle;

		public BrushStyle LabelBackground => Model.LabelBackground;

		public bool ShowLabelIndicator => Model.ShowLabelIndicator;

		/// <summary>
		/// Converts the model's millimetre offset to pixels at 96 dpi; for example, 5 mm by -2 mm
		/// becomes about (18.9, -7.6).
		/// </summary>
		public Vector LabelOffset => new Vector(Model.LabelOffset.X.AsMm * 3.7795275590551185, Model.LabelOffset.Y.AsMm * 3.7795275590551185);

		public System.Windows.HorizontalAlignment LabelHorizontalAlignment => Model.LabelHorizontalAlignment;

		public System.Windows.VerticalAlignment LabelVerticalAlignment => Model.LabelVerticalAlignment;

		protected InteractiveCadElementViewModel(T element) : base(element)
		{
			Build();
		}

		private void ModelOnChangedInternal(string[] propertyNames)
		{
			var renderRequired = false;
			foreach (var propertyName in propertyNames)
			{
				ModelOnChanged(propertyName);

				// A thumbnail is needed only when the CAD data or the stored camera changes; the
				// other properties do not alter the rendered scene.
				if (propertyName.Equals(nameof(InteractiveCadElementBase.CadData)) || propertyName.Equals(nameof(InteractiveCadElementBase.CadCameraState)))
				{
					renderRequired = true;
				}
			}

			// An empty property name tells WPF bindings that every property may have changed, so
			// all label-style getters are reread once per batch.
			RaisePropertyChanged(string.Empty);

			// The screenshot is taken after every name in the batch has been handled, so a CadData
			// change has already loaded the new data into the editor.
			if (renderRequired)
			{
				Model.Thumbnail = CreateScreenshot();
			}
		}

		protected virtual void ModelOnChanged(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(InteractiveCadElementBase.LabelFontStyle):
				case nameof(InteractiveCadElementBase.LabelHorizontalAlignment):
				case nameof(InteractiveCadElementBase.LabelVerticalAlignment):
				case nameof(InteractiveCadElementBase.LabelOffset):
				case nameof(InteractiveCadElementBase.LabelBackground):
				case nameof(InteractiveCadElementBase.LabelBorderStyle):
				case nameof(InteractiveCadElementBase.ShowLabelIndicator):
					RaisePropertyChanged(propertyName);
					break;
				case nameof(InteractiveCadElementBase.ShowLabels):
				case nameof(InteractiveCadElementBase.LabelText):
					CreateLabels();
					break;
				case nameof(Model.Enabled):
					// When the element is disabled, pending editor changes are written back to the
					// element first, and only then is the mesh explorer deactivated.
					if (!Model.Enabled)
					{
						if (CadEditorViewModel.IsDirty)
							CadEditorViewModel.ApplyChangesToElement();

						CadEditorViewModel.MeshModelExplorerViewModel.IsActive = false;
					}
					break;
				case nameof(InteractiveCadElementBase.CadData):
					// Loading the data comes before ApplyViewConfiguration, so the view settings
					// apply to the newly loaded model.
					CadEditorViewModel.LoadCadData();
					CadEditorViewModel.ApplyViewConfiguration();
					break;
			}
		}

		protected abstract void CreateLabels();

		protected override void OnPropertyChanged(string propertyName)
		{
			// The settings icon stays shown in every render mode except Lupe, matching the rule in
			// the CadEditorViewModel setter.
			if (CadEditorViewModel != null && propertyName == nameof(RenderMode))
			{
				CadEditorViewModel.RenderSettingIcon = (RenderMode != PageRenderMode.Lupe);
			}
		}

		private void OnSceneViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Camera moves inside the scene are re-raised as CadCameraState so that bindings on
			// this view model, such as the label panel's camera, rearrange.
			if (e.PropertyName == nameof(SceneViewModel.CameraState))
			{
				RaisePropertyChanged(nameof(CadCameraState));
			}
		}

		public override bool NavigateTo()
		{
			if (CadEditorViewModel == null)
			{
				Build();
			}

			// The old subscription is disposed first so repeated navigation never leaves two
			// subscriptions handling the same changes.
			_ModelChangedSubscription?.Dispose();
			_ModelChangedSubscription = CreateModelChangedSubscription();
			return true;
		}

		public override bool NavigateFrom(bool closing)
		{
			_ModelChangedSubscription?.Dispose();

			// The handler is removed before Cleanup so the discarded editor no longer raises
			// camera notifications here; setting the editor to null lets a later NavigateTo
			// rebuild it.
			if (CadEditorViewModel != null)
			{
				CadEditorViewModel.SceneViewPropertyChanged -= OnSceneViewModelPropertyChanged;
				CadEditorViewModel.Cleanup();
			}

			CadEditorViewModel = null;
			return true;
		}

		private IDisposable CreateModelChangedSubscription()
		{
			// The model's Changed event is turned into a stream of property names and passed
			// through ThrottleWithBuffer with a 100 ms window and a DistinctOrderedBuffer.
			// ModelOnChangedInternal receives them as string arrays, and ObserveOnDispatcher runs
			// it on the dispatcher thread.
			return Observable
				.FromEventPattern<PropertyChangedEventArgs>(Model, "Changed")
				.Select(x => x.EventArgs.PropertyName)
				.ThrottleWithBuffer(TimeSpan.FromMilliseconds(100), new ReactiveExtensions.DistinctOrderedBuffer<string>())
				.ObserveOnDispatcher()
				.Subscribe(ModelOnChangedInternal);
		}

		protected virtual void Build()
		{
			var renderService = RenderServiceProvider.Provider.RenderService;

			CadEditorViewModel = new CadEditorViewModel(new InteractiveCadEditorAdapter(Model), renderService, new MeshModelRepository(renderService, true), Model.CreateMeshModelProvider(), Messenger, viewerMode: !Model.DesignMode);
			CadEditorViewModel.SceneViewPropertyChanged += OnSceneViewModelPropertyChanged;
		}

		private ImageSource CreateScreenshot()
		{
			// Without an editor or without loaded CAD data there is nothing to render, so the
			// thumbnail is cleared to null. Otherwise the scene is rendered at its current
			// viewport size on a transparent background.
			if (CadEditorViewModel?.HasCadData != true)
			{
				return null;
			}

			var size = CadEditorViewModel.SceneViewModel.ViewState.ViewPort.Size();
			var takeScreenShot = RenderServiceProvider.Provider.RenderService.TakeScreenShot(CadEditorViewModel.SceneViewModel, Colors.Transparent, size);
			return takeScreenShot.BitmapSource;
		}
	}
}
