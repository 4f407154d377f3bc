namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.Element.Line;
	using Zenlelio.WELVIREL.NGPS.Property.Metadata;
	using Zenlelio.WELVIREL.PiWeb.Common;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	/// <summary>
	/// Pen style editor for lines; the connector has either two children (pen plus end cap) or
	/// three (pen, start cap, end cap), and child 0 is not read here.
	/// </summary>
	public class LinePenStylePropertyViewModel : PenStylePropertyViewModel
	{
		public LinePenStylePropertyViewModel(IPropertyConnector<PenStyle> model, IPropertyMetadata metadata = null) : base(model, metadata)
		{
			// With three children child 1 is the start cap and child 2 the end cap; otherwise
			// child 1 is the end cap and StartCapEditor stays null.
			if (Model.ChildCount == 3)
			{
				LineCapPropertyViewModel startCapModel = new LineCapPropertyViewModel(Model.GetChild<LineCap>(1));
				StartCapEditor = new EditorViewModel(startCapModel, ResourceHelper.Get<LineElement>("Prop.StartCap"), ResourceHelper.Get<LineElement>("StartCap"));
				// The end cap is drawn mirrored so it points away from the line, while the start
				// cap keeps its default direction.
				LineCapPropertyViewModel endCapModel = new LineCapPropertyViewModel(Model.GetChild<LineCap>(2), new LineCapPropertyMetadataAttribute { Mirrored = true });
				EndCapEditor = new EditorViewModel(endCapModel, ResourceHelper.Get<LineElement>("Prop.EndCap"), ResourceHelper.Get<LineElement>("EndCap"));
			}
			else
			{
				LineCapPropertyViewModel endCapModel = new LineCapPropertyViewModel(Model.GetChild<LineCap>(1), new LineCapPropertyMetadataAttribute { Mirrored = true });
				EndCapEditor = new EditorViewModel(endCapModel, ResourceHelper.Get<LineElement>("Prop.EndCap"), ResourceHelper.Get<LineElement>("EndCap"));
			}

			// Refresh runs last so the cap editors exist before RefreshRequested reads their
			// HasDifferentValues.
			ResetLineCapCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<EditorViewModel>(ExecuteResetLineCap);
			Refresh();
		}

		public System.Windows.Input.ICommand ResetLineCapCommand { get; }
		public EditorViewModel EndCapEditor { get; }

		private bool _HasStartCap;
		public bool HasStartCap
		{
			get => _HasStartCap;
			private set => Set(ref _HasStartCap, value);
		}

		private bool _HasEndCap;
		public bool HasEndCap
		{
			get => _HasEndCap;
			private set => Set(ref _HasEndCap, value);
		}

		public EditorViewModel StartCapEditor { get; }

		/// <summary>
		/// Resetting writes NoLineCap through the cap's own connector, which then clears
		/// HasStartCap or HasEndCap on the next refresh.
		/// </summary>
		private static void ExecuteResetLineCap(EditorViewModel lineCapEditor)
		{
			((LineCapPropertyViewModel)lineCapEditor.Presenter).Model.Value = LineCap.NoLineCap;
		}

		protected override void RefreshRequested()
		{
			// update the main has different values
			PenStyle frontValue;
			// StartCapEditor is null for two-child lines, so a missing start cap counts as having
			// no differing values.
			HasDifferentValues = Model.Values.HasOneDistinctValue(out frontValue) == false || (StartCapEditor?.Presenter.HasDifferentValues ?? false) || EndCapEditor.Presenter.HasDifferentValues;

			// The child count must match the constructor's layout, or index 1 would be read as the
			// wrong cap.
			if (Model.ChildCount == 2)
			{
				HasEndCap = Model.GetChild<LineCap>(1).Value != LineCap.NoLineCap;
			}
			else
			{
				HasStartCap = Model.GetChild<LineCap>(1).Value != LineCap.NoLineCap;
				HasEndCap = Model.GetChild<LineCap>(2).Value != LineCap.NoLineCap;
			}

			// if there are different values the preview can't be generated because the path is missing, therefore show some replacement preview view with three dots on it
			if (HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
			}
			else if (Model.ChildCount == 2)
			{
				// leave the second parameter, without it the path get a starting point at (0,0) and the preview gets much smaller if both lines are equal
				Preview = new LinePenStylePreviewModel(frontValue, null, Model.GetChild<LineCap>(1).Value, this);
			}
			else
			{
				// leave the second parameter, without it the path get a starting point at (0,0) and the preview gets much smaller if both lines are equal
				Preview = new LinePenStylePreviewModel(frontValue, Model.GetChild<LineCap>(1).Value, Model.GetChild<LineCap>(2).Value, this);
			}

			// Preview is assigned directly rather than through Set, so the change notification is
			// raised explicitly here.
			RaisePropertyChanged(nameof(Preview));
		}

		protected override bool FilteringRequested(string filter) => CheckForFilter(filter, ColorEditor, DashStyleEditor, WidthEditor, StartCapEditor, EndCapEditor, Preview);
	}
}
