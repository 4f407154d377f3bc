/*
 * Property-grid view model for a SegmentSelection. It offers the segments of the edited formplot
 * as checkable items and also exposes the selection as newline-separated text, which becomes the
 * input mode when no items are available. RefreshRequested, which runs from the constructor's
 * Refresh, rebuilds the items and pushes the model's state into them. IsRefreshing checks stop
 * that push from writing back to the model. User edits through items, AllSelected or the text each
 * replace Model.Value with a new SegmentSelection. Copy and paste move the selected names through
 * the clipboard as a comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Formplot.Legacy;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels
{
	public class SegmentSelectionPropertyViewModel : PropertyViewModelBase<SegmentSelection>, IPreviewable
	{
		private readonly ObservableCollection<IEnumItemViewModel> _Segments;
		public ReadOnlyObservableCollection<IEnumItemViewModel> Segments { get; }

		private bool _IsTextBoxMode;
		public bool IsTextBoxMode
		{
			get { return _IsTextBoxMode; }
			private set { Set(ref _IsTextBoxMode, value); }
		}

		public SegmentSelectionPropertyViewModel(IPropertyConnector<SegmentSelection> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			_Segments = new ObservableCollection<IEnumItemViewModel>();
			Segments = new ReadOnlyObservableCollection<IEnumItemViewModel>(_Segments);

			Refresh();
		}

		/// <summary>
		/// Any single checkbox toggle rewrites the whole selection, built from the names of all
		/// items that are currently checked.
		/// </summary>
		private void Segment_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IEnumItemViewModel.IsSelected) && !IsRefreshing)
			{
				Model.Value = new SegmentSelection(Segments.Where(item => item.IsSelected).Select(item => item.Model.ToString()));
			}
		}

		/// <summary>
		/// Maps each segment name to its display label. The result is empty whenever IsSingle fails
		/// for the collected formplot data.
		/// </summary>
		private Dictionary<string, string> GetAvailableSegments()
		{
			// OfType<FormplotBase> includes classes derived from FormplotBase
			var formplots = Model.GetWrappedObjects(1).OfType<FormplotBase>();

			// Stays true only if every wrapped formplot supports multi-plots. With no formplots it
			// remains true.
			bool supportsMultiPlots = true;
			var multiFormplotData = new List<MultiFormplotData>();
			var dict = new Dictionary<string, string>();
			foreach (var formplot in formplots)
			{
				supportsMultiPlots = supportsMultiPlots && formplot.SupportsMultiPlots;
				// Formplots without Data are skipped here but still count toward
				// supportsMultiPlots above.
				if (formplot.Data != null)
				{
					multiFormplotData.Add(formplot.Data);
				}
			}

			if (!multiFormplotData.IsSingle())
			{
				// No multiple formplots are affected by this property and rather nothing to display than wrong information
				return dict;
			}

			if (supportsMultiPlots)
			{
				// Multi-plot path: segments from all plot entries are considered, so the same name
				// may recur, and ContainsKey keeps only its first occurrence.
				foreach (var segment in multiFormplotData.SelectMany(item => item.Data.SelectMany(data => data.Formplot.Data.Segments)).Distinct())
				{
					int segmentCount = multiFormplotData.SelectMany(item => item.Data.SelectMany(data => data.Formplot.Data.Segments)).Count(s => s.Name.Equals(segment.Name));
					// If a name appears 3 times and all 3 share a localized type, both counts are
					// 3 and the label shows the type and "3 segments". If only 2 share the type,
					// the counts differ and the label says the types differ. A count of 1 shows
					// that segment's point count instead.
					int sameTypeCount = multiFormplotData.SelectMany(item => item.Data.SelectMany(data => data.Formplot.Data.Segments)).Count(s => s.GetLocalizedSegmentType().Equals(segment.GetLocalizedSegmentType()) && s.Name.Equals(segment.Name));

					if (!dict.ContainsKey(segment.Name))
					{
						StringBuilder member = new StringBuilder();
						if (segmentCount == sameTypeCount)
						{
							member.Append(GetLocalizedSegmentTypeExtended(segment)).Append(" - ");

							if (segmentCount == 1)
							{
								member.Append(segment.Points.Count).Append(" ").Append(ResourceHelper.Get<SegmentSelectionPropertyViewModel>("Points"));
							}
							else
							{
								member.Append(ResourceHelper.Format<SegmentSelectionPropertyViewModel>("Segments", segmentCount));
							}
						}
						else
						{
							member.Append(ResourceHelper.Get<SegmentSelectionPropertyViewModel>("DifferentSegmentTypes"));
						}

						dict.Add(segment.Name, string.Format(CultureInfo.CurrentUICulture, "{0} - {1}", segment.Name, member));
					}
				}
			}
			else
			{
				// Single-plot path: only CurrentData is read, and a repeated segment name throws
				// instead of being merged.
				foreach (var segment in multiFormplotData.SelectMany(item => item.CurrentData.Formplot.Data.Segments))
				{
					if (!dict.ContainsKey(segment.Name))
					{
						StringBuilder member = new StringBuilder();
						member.Append(GetLocalizedSegmentTypeExtended(segment))
							.Append(" - ")
							.Append(segment.Points.Count)
							.Append(" ")
							.Append(ResourceHelper.Get<SegmentSelectionPropertyViewModel>("Points"));

						dict.Add(segment.Name, string.Format(CultureInfo.CurrentUICulture, "{0} - {1}", segment.Name, member));
					}
					else
					{
						throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, "Duplicate segment name {0} exists in a characteristic. Segment names must be unique per characteristic!", segment.Name));
					}
				}
			}

			return dict;
		}

		/// <summary>
		/// Falls back to the raw SegmentType when no localized text exists.
		/// </summary>
		private static string GetLocalizedSegmentTypeExtended(Segment segment)
		{
			StringBuilder localizedSegmentType = new StringBuilder(segment.GetLocalizedSegmentType());
			if (localizedSegmentType.ToString().IsNullOrEmpty())
			{
				localizedSegmentType.Clear();
				localizedSegmentType.Append(segment.SegmentType);
			}

			return localizedSegmentType.ToString();
		}

		private void MergeAvailableSegments()
		{
			var availableSegments = GetAvailableSegments();

			// RemoveAt with i-- keeps the index at 0, so the loop empties the list. Each handler
			// is detached first so removed items no longer write to the model.
			for (int i = 0; i < _Segments.Count; i++)
			{
				_Segments[i].PropertyChanged -= Segment_OnPropertyChanged;
				_Segments.RemoveAt(i--);
			}

			foreach (var segment in availableSegments
				.Where(segment => !_Segments.Any(item => item.Model.Equals(segment)))
				.Select(segment => new EnumItemViewModel(segment.Key, segment.Value)))
			{
				// Attached before the item is added, so later checkbox changes reach the model.
				segment.PropertyChanged += Segment_OnPropertyChanged;
				_Segments.Add(segment);
			}
		}

		/// <summary>
		/// Items are merged before the selection state is applied so that the state lands on the
		/// current items. Text mode turns on when no segments are listed.
		/// </summary>
		protected override void RefreshRequested()
		{
			MergeAvailableSegments();
			IsTextBoxMode = Segments.IsEmpty();

			HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out var selectedValue);
			// This is set during refresh, so the IsRefreshing guard in the setter keeps it from
			// writing back.
			AllSelected = Model.Values.All(selection => selection.AllSelected);

			if (HasDifferentValues)
			{
				// When the edited objects disagree, item checkmarks are left as they are and the
				// text is cleared.
				Preview = new DifferentValuesPreviewModel();
				SegmentsString = "";
			}
			else
			{
				if (selectedValue.AllSelected)
				{
					Segments.ForEach(item => item.IsSelected = true);
					SegmentsString = string.Join(Environment.NewLine, selectedValue.SelectedNames);
					Preview = new PreviewModel(ResourceHelper.Get<SegmentSelectionPropertyViewModel>("All"));
				}
				else if (selectedValue.NoneSelected)
				{
					Segments.ForEach(item => item.IsSelected = false);
					SegmentsString = "";
					Preview = new PreviewModel(ResourceHelper.Get<SegmentSelectionPropertyViewModel>("None"));
				}
				else
				{
					// A partial selection checks an item only if its name is in SelectedNames. For
					// example, 2 names give a preview of "2 segments".
					Segments.ForEach(item => item.IsSelected = selectedValue.SelectedNames.Contains(item.Model.ToString()));
					SegmentsString = string.Join(Environment.NewLine, selectedValue.SelectedNames);
					Preview = new PreviewModel(ResourceHelper.Format<SegmentSelectionPropertyViewModel>("Segments", selectedValue.SelectedNames.Count));
				}
			}
		}

		private bool _AllSelected;
		public bool AllSelected
		{
			get { return _AllSelected; }
			set
			{
				// Writes only when Update reports a change and no refresh is running.
				if (Update(ref _AllSelected, value) && !IsRefreshing)
				{
					Model.Value = new SegmentSelection(value);
				}
			}
		}

		private string _SegmentsString;
		public string SegmentsString
		{
			get { return _SegmentsString; }
			set
			{
				if (Update(ref _SegmentsString, value) && !IsRefreshing)
				{
					// Empty lines are dropped: with "\r\n" as the newline, "A\r\n\r\nB" selects A
					// and B.
					Model.Value = new SegmentSelection(value.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
				}
			}
		}

		private IPreviewModel _Preview;
		public IPreviewModel Preview
		{
			get { return _Preview; }
			private set { Set(ref _Preview, value); }
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			// Each handler reports availability and also performs the action when performExecute
			// is true.
			commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
		}

		private bool CanCopy(bool performExecute)
		{
			// Copy is disabled while the edited objects hold different selections.
			bool isEnabled = !HasDifferentValues;
			if (isEnabled && performExecute)
			{
				SerializableClipboardHelper.StoreEnum(Model.ConnectorType, string.Join(",", Segments.Where(item => item.IsSelected).Select(item => item.Name)));
			}

			return isEnabled;
		}

		private bool CanPaste(bool performExecute)
		{
			bool canExecute = SerializableClipboardHelper.HasEnum(Model.ConnectorType);
			if (canExecute && performExecute)
			{
				HashSet<string> selectedSegments;
				string content = SerializableClipboardHelper.GetEnum(Model.ConnectorType);
				var names = content?.Split(',');
				// Null clipboard content yields an empty set, which unchecks every item. Each
				// changed checkbox then writes Model.Value through Segment_OnPropertyChanged.
				selectedSegments = new HashSet<string>(names ?? Enumerable.Empty<string>());

				foreach (var segment in Segments)
				{
					segment.IsSelected = selectedSegments.Contains(segment.Name);
				}
			}

			return canExecute;
		}
	}
}
