using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	/// <summary>
	/// View model for showing or hiding a plot's curve segments, listed per characteristic when the
	/// plot holds data from several differently named formplots.
	/// </summary>
	public class SegmentSelectionViewModel : ViewModelBase<FormplotBase>
	{
		private List<SegmentViewModel> _Segments;

		private ICollectionView _SegmentsView;

		private bool _MultiPlot;

		public SegmentSelectionViewModel(FormplotBase plot, IMessenger messenger = null)
			: base(plot, messenger)
		{
			// Segments are loaded before MultiPlot is set, so the SegmentsView setter already sees
			// the grouping decision made from Model.Data.
			LoadSegments();

			if(plot.Data != null && plot.Data.Count > 1)
			{
				MultiPlot = true;
			}
		}

		/// <summary>
		/// Each read of these properties creates a new RelayCommand, so bindings must not rely on
		/// command identity.
		/// </summary>
		public ICommand SelectAllCommand => new RelayCommand(SelectAll);

		public ICommand HideAllCommand => new RelayCommand(HideAll);

		public ICommand ToggleVisibilityCommand => new RelayCommand<SegmentViewModel>(SegmentVisibilityChanged);

		public ICollectionView SegmentsView
		{
			get => _SegmentsView;
			private set
			{
				if(Set(ref _SegmentsView, value))
				{
					if(value == null)
					{
						return;
					}

					_SegmentsView.GroupDescriptions.Clear();
					// With zero or one data entry there is nothing to group, so the group
					// descriptions stay cleared.
					if(Model.Data.Count <= 1)
					{
						return;
					}

					// more than one different formplots used, but maybe multiple results of one formplot
					// result name is not used in the group statement, because it is not acceptable to users

					// only add group description, if multiple names
					if(Model.Data.Data.Select(d => d.Formplot.Name).Distinct().IsMultiple())
					{
						_SegmentsView.GroupDescriptions.Add(new PropertyGroupDescription("Characteristic"));
					}
				}
			}
		}

		public bool MultiPlot
		{
			get => _MultiPlot;
			set => Set(ref _MultiPlot, value);
		}

		public bool ConnectSegments
		{
			get => Model.ConnectSegments;
			set
			{
				if(Model.ConnectSegments == value)
				{
					return;
				}

				Model.ConnectSegments = value;
				RaisePropertyChanged(nameof(ConnectSegments));
			}
		}

		public List<SegmentViewModel> Segments
		{
			get => _Segments;
			private set => Set(ref _Segments, value);
		}

		public bool SupportsSegmentSelection => Model.SupportsSegmentSelection;

		public bool SupportsSegmentConnection => Model.SupportsSegmentConnection;

		/// <summary>
		/// Reads the field directly, so this is true before LoadSegments has assigned a list, for
		/// example when Model.Data is null.
		/// </summary>
		public bool IsSegmentsNullOrEmpty => _Segments.IsNullOrEmpty();

		/// <summary>
		/// Toggles one segment and rebuilds the whole selection from the visible segments, so the
		/// model never holds a partial update.
		/// </summary>
		private void SegmentVisibilityChanged(SegmentViewModel segment)
		{
			segment.Visible = !segment.Visible;

			var selection = Segments.Where(s => s.Visible).Select(s => (s.Model, s.Characteristic)).ToList();

			if(!selection.IsEmpty())
			{
				Model.SegmentSelection = new SegmentSelection(selection);
			}
			else
			{
				// none selected -> use default selection
				Model.SegmentSelection = new SegmentSelection(false);
			}
		}

		/// <summary>
		/// Builds one SegmentViewModel per segment and characteristic; visibility comes from the
		/// model's current SegmentSelection. Leaves Segments null when Model.Data is null.
		/// </summary>
		private void LoadSegments()
		{
			if(Model.Data == null)
			{
				return;
			}

			var segments = new List<SegmentViewModel>();

			// Multi-plot models list segments of every data entry; otherwise only the current
			// entry is listed, and nothing at all if it is null.
			if(Model.SupportsMultiPlots)
			{
				foreach(var data in Model.Data.Data)
				{
					var characteristic = data.Formplot.Name;

					foreach(var s in data.Formplot.Data.Segments)
					{
						bool visible = Model.SegmentSelection.IsSegmentSelected(s, characteristic);

						segments.Add(new SegmentViewModel(s, visible, characteristic));
					}
				}

				// geometry elements without any info points can create
				// multiple target segments of the same type and name
				// but with different numbers. Remove duplicates before
				// showing the selection options.
				segments = segments
					   .GroupBy(s => s.SegmentAndCharacteristicName)
					   .Select(g => g.First())
					   .ToList();
			}
			else if(Model.Data.CurrentData != null)
			{
				var characteristic = Model.Data.CurrentData.Formplot.Name;

				foreach(var s in Model.Data.CurrentData.Formplot.Data.Segments)
				{
					bool visible = Model.SegmentSelection.IsSegmentSelected(s, characteristic);

					segments.Add(new SegmentViewModel(s, visible, characteristic));
				}
			}

			Segments = segments;

			// The default view is shared for this list instance, so grouping set on it is what the
			// bound view shows.
			SegmentsView = CollectionViewSource.GetDefaultView(Segments);
		}

		private void SelectAll()
		{
			foreach(var s in Segments)
			{
				s.Visible = true;
			}

			// All segments are selected here, so the else branch runs only when the list is empty.
			var selection = Segments.Select(s => (s.Model, s.Characteristic)).ToList();

			if(!selection.IsEmpty())
			{
				Model.SegmentSelection = new SegmentSelection(selection);
			}
			else
			{
				// none selected -> use default selection
				Model.SegmentSelection = new SegmentSelection(false);
			}
		}

		private void HideAll()
		{
			foreach(var s in Segments)
			{
				s.Visible = false;
			}

			// hint: defaults do not work, because && with empty lists is false, and only if
			//		 defaults are off no info points are visible
			Model.SegmentSelection = new SegmentSelection(false);
		}
	}
}
