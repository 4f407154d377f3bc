// Stand-in for the outside inspection plan UI library: the tree control of an inspection plan; it keeps its state in an InspectionPlanViewModel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy
{
	public class InspectionPlanTreeView : UserControl
	{
		#region members

		private AbstractInspectionPlanModel _Model;
		private InspectionPlanViewModel _ViewModel;
		private bool _ShowCheckBoxes;
		private bool _MultiSelect = true;
		private bool _CheckRekursive = true;
		private bool _InitialChecked;

		#endregion

		#region events

		public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

		public event EventHandler SelectionChanged;

		public event EventHandler ItemDoubleClickEvent;

		#endregion

		#region properties

		/// <summary>The inspection plan that the tree shows.</summary>
		public AbstractInspectionPlanModel Model
		{
			get => _Model;
			set
			{
				if( _ViewModel != null )
				{
					_ViewModel.CheckedStateChanged -= OnCheckedStateChanged;
					_ViewModel.SelectedPathsChanged -= OnSelectedPathsChanged;
				}
				_Model = value;
				_ViewModel = value == null ? null : new InspectionPlanViewModel( value, null, null )
				{
					ShowCheckBoxes = _ShowCheckBoxes,
					MultiSelect = _MultiSelect,
					CheckRekursive = _CheckRekursive,
					InitialChecked = _InitialChecked,
					ShowRawDataOverlays = ShowRawDataOverlays
				};
				if( _ViewModel != null )
				{
					_ViewModel.CheckedStateChanged += OnCheckedStateChanged;
					_ViewModel.SelectedPathsChanged += OnSelectedPathsChanged;
				}
				DataContext = _ViewModel;
			}
		}

		public bool ShowCheckBoxes
		{
			get => _ShowCheckBoxes;
			set
			{
				_ShowCheckBoxes = value;
				if( _ViewModel != null )
					_ViewModel.ShowCheckBoxes = value;
			}
		}

		public bool MultiSelect
		{
			get => _MultiSelect;
			set
			{
				_MultiSelect = value;
				if( _ViewModel != null )
					_ViewModel.MultiSelect = value;
			}
		}

		public bool CheckRekursive
		{
			get => _CheckRekursive;
			set
			{
				_CheckRekursive = value;
				if( _ViewModel != null )
					_ViewModel.CheckRekursive = value;
			}
		}

		public bool InitialChecked
		{
			get => _InitialChecked;
			set
			{
				_InitialChecked = value;
				if( _ViewModel != null )
					_ViewModel.InitialChecked = value;
			}
		}

		public bool ShowRawDataOverlays { get; set; } = true;

		public PathInformation[] SelectedPaths
		{
			get => _ViewModel?.SelectedPaths ?? new PathInformation[ 0 ];
			set
			{
				if( _ViewModel != null )
					_ViewModel.SelectedPaths = value;
			}
		}

		public PathInformation[] CheckedPaths => _ViewModel?.CheckedPaths ?? new PathInformation[ 0 ];

		public PathInformation[] HighlightedPaths
		{
			get => _ViewModel?.HighlightedPaths ?? new PathInformation[ 0 ];
			set
			{
				if( _ViewModel != null )
					_ViewModel.HighlightedPaths = value;
			}
		}

		public PathInformation[] ExpandedPaths
		{
			get => _ViewModel?.ExpandedPaths ?? new PathInformation[ 0 ];
			set
			{
				if( _ViewModel != null )
					_ViewModel.ExpandedPaths = value;
			}
		}

		#endregion

		#region methods

		public void ExpandPaths( IEnumerable<PathInformation> paths, bool expandSelf = true, bool expandParents = true ) => _ViewModel?.ExpandPaths( paths, expandSelf, expandParents );

		public void CollapsePaths( IEnumerable<PathInformation> paths ) => _ViewModel?.CollapsePaths( paths );

		public void CheckNodes( IEnumerable<PathInformation> paths ) => _ViewModel?.SetCheckedPathRange( paths, true, true );

		public void UncheckNodes( IEnumerable<PathInformation> paths ) => _ViewModel?.SetCheckedPathRange( paths, false, true );

		public void UncheckAllNodes() => _ViewModel?.ClearCheckedPaths();

		public void ScrollIntoView( PathInformation path ) => _ViewModel?.ScrollIntoView( path );

		/// <summary>Brings the first selected or checked path into view.</summary>
		public void ScrollFirstIntoView() => _ViewModel?.ScrollIntoView( SelectedPaths.Concat( CheckedPaths ).FirstOrDefault() );

		/// <summary>Brings the first of the given paths into view.</summary>
		public void ScrollFirstIntoView( IEnumerable<PathInformation> paths ) => _ViewModel?.ScrollIntoView( paths?.FirstOrDefault() );

		/// <summary>Tells the listeners that the user double-clicked the selected item.</summary>
		protected virtual void OnItemDoubleClick() => ItemDoubleClickEvent?.Invoke( this, EventArgs.Empty );

		private void OnCheckedStateChanged( object sender, CheckedChangedEventArgs e ) => CheckedChanged?.Invoke( this, e );

		private void OnSelectedPathsChanged( object sender, EventArgs e ) => SelectionChanged?.Invoke( this, e );

		#endregion
	}
}
