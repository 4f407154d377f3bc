/*
 * Offers a fixed list of point-status filters for a formplot element and turns the user's choice
 * into the element's Filter bitmask. Each filter carries an integer mask. At construction a filter
 * is marked visible when none of its bits are set in Model.Filter. It is enabled only when at
 * least one point has a state that shares a bit with its mask. When the command runs, the masks of
 * all hidden filters are ORed together and written back to Model.Filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class FilterSelectionViewModel : ViewModelBase<FormplotBase>
	{
		#region Members

		private List<FilterViewModel> _Filters;
		#endregion

		#region Constructors

		public FilterSelectionViewModel(FormplotBase model, Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessenger messenger = null)
			: base(model, messenger)
		{
			_Filters = new List<FilterViewModel>()
			{
				CreateFilter("Status.Outlier", 1 ),
				CreateFilter( "Status.EvaluationRange", 16 ),
				CreateFilter("Status.OverlappAndDuplicate", 34 ),
				CreateFilter("Status.TiltedAccelerationAndForce", 12),
				CreateFilter("Status.IgnoreGroove", 192 )
			};
		}
		#endregion

		#region Properties
		public ICommand FilterStateChangedCommand
		{
			get
			{
				// A new command object is built on every read of this property.
				return new RelayCommand(FilterChanged);
			}
		}

		public List<FilterViewModel> Filters
		{
			get { return _Filters; }
			private set { Set(ref _Filters, value); }
		}
		#endregion

		#region Methods

		private FilterViewModel CreateFilter(string resourceName, int value)
		{
			var valueCount = ValueCount(value);
			return new FilterViewModel(ResourceHelper.Get(typeof(FilterSelectionViewModel), resourceName), value)
			{
				IsEnabled = valueCount > 0,
				IsVisible = StatusVisible(value),
				ValueCount = valueCount
			};
		}

		private void FilterChanged()
		{
			// Visible filters add nothing. For example, hiding the filters with masks 1 and 16
			// writes 17, and hiding none writes 0.
			var value = 0;
			foreach (var filter in Filters)
				if (!filter.IsVisible)
					value |= filter.Value;

			Model.Filter = value;
		}

		private int ValueCount(int status)
		{
			if (Model.Data == null)
				return 0;

			// Multi-plot elements count matching points across every loaded plot; otherwise only
			// the current plot is counted. Missing data gives 0, which leaves the filter disabled.
			if (Model.SupportsMultiPlots)
				return Model.Data.Data.SelectMany(data => data.Formplot.Data.Segments).Sum(seg => seg.Points.Count(v => ((int)v.State & status) != 0));
			else if (Model.Data.CurrentData != null)
				return Model.Data.CurrentData.Formplot.Data.Segments.Sum(seg => seg.Points.Count(v => ((int)v.State & status) != 0));

			return 0;
		}

		private bool StatusVisible(int status)
		{
			return ((Model.Filter & status) == 0);
		}

		#endregion
	}
}
