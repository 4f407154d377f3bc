// Stand-in for the outside inspection plan UI library: the view model of an inspection plan tree, which keeps the selected, checked, expanded and highlighted paths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using QdbSecurityService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels
{
	public class InspectionPlanViewModel : ViewModelBase
	{
		#region members

		private readonly HashSet<PathInformation> _CheckedPaths = new HashSet<PathInformation>();
		private readonly HashSet<PathInformation> _ExpandedPaths = new HashSet<PathInformation>();
		private PathInformation[] _SelectedPaths = new PathInformation[ 0 ];
		private PathInformation[] _HighlightedPaths = new PathInformation[ 0 ];
		private bool _ShowCheckBoxes;

		#endregion

		#region constructors

		/// <param name="model">The inspection plan that the tree shows.</param>
		/// <param name="loginRequestHandler">Signs in where the tree fetches more.</param>
		/// <param name="notifications">Receives the errors of the tree.</param>
		/// <param name="isEditable">Whether the tree offers to change the inspection plan.</param>
		/// <param name="messenger">Sends the messages of the tree to its view.</param>
		public InspectionPlanViewModel( AbstractInspectionPlanModel model, ILoginRequestHandler loginRequestHandler, INotificationReceiver notifications, bool isEditable = true, IMessenger messenger = null )
			: base( messenger )
		{
			Model = model ?? throw new ArgumentNullException( nameof( model ) );
			LoginRequestHandler = loginRequestHandler;
			Notifications = notifications;
			IsEditable = isEditable;
		}

		#endregion

		#region events

		public event EventHandler SelectedPathsChanged;

		public event EventHandler ShowCheckBoxesChanged;

		public event EventHandler<CheckedChangedEventArgs> CheckedStateChanged;

		#endregion

		#region properties

		public AbstractInspectionPlanModel Model { get; }

		public ILoginRequestHandler LoginRequestHandler { get; }

		public INotificationReceiver Notifications { get; }

		public bool IsEditable { get; }

		public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

		public PathInformation[] SelectedPaths
		{
			get => _SelectedPaths;
			set
			{
				_SelectedPaths = value ?? new PathInformation[ 0 ];
				RaisePropertyChanged();
				SelectedPathsChanged?.Invoke( this, EventArgs.Empty );
			}
		}

		public PathInformation[] HighlightedPaths
		{
			get => _HighlightedPaths;
			set => Set( ref _HighlightedPaths, value ?? new PathInformation[ 0 ] );
		}

		public PathInformation[] ExpandedPaths
		{
			get => _ExpandedPaths.ToArray();
			set
			{
				_ExpandedPaths.Clear();
				_ExpandedPaths.UnionWith( value ?? Enumerable.Empty<PathInformation>() );
				RaisePropertyChanged();
			}
		}

		public PathInformation[] CheckedPaths => _CheckedPaths.ToArray();

		public bool ShowCheckBoxes
		{
			get => _ShowCheckBoxes;
			set
			{
				if( Set( ref _ShowCheckBoxes, value ) )
					ShowCheckBoxesChanged?.Invoke( this, EventArgs.Empty );
			}
		}

		/// <summary>Whether several paths can be checked at a time.</summary>
		public bool MultiCheck { get; set; } = true;

		/// <summary>Whether checking a path checks the paths below it too.</summary>
		public bool CheckRekursive { get; set; } = true;

		/// <summary>Whether the paths are checked when they show first.</summary>
		public bool InitialChecked { get; set; }

		public bool MultiSelect { get; set; } = true;

		public bool ShowRawDataOverlays { get; set; } = true;

		public bool IsWatchSupported { get; set; }

		/// <summary>The uuids of the parts that the user watches.</summary>
		public List<Guid> WatchedParts { get; set; }

		public Acl[] SecurityInformation { get; set; }

		/// <summary>Gives the raw data actions that the tree offers for a path.</summary>
		public Func<PathInformation, List<IRawDataActionItem>> RawDataActionCallback { get; set; }

		#endregion

		#region methods

		public void SetCheckedPath( PathInformation path, bool isChecked, bool raiseEvent )
		{
			SetCheckedPathRange( new[] { path }, isChecked, raiseEvent );
		}

		/// <summary>Checks or unchecks the paths (and, with <see cref="CheckRekursive"/>, those below them that the model knows).</summary>
		public void SetCheckedPathRange( IEnumerable<PathInformation> paths, bool isChecked, bool raiseEvent )
		{
			var changes = new Dictionary<PathInformation, bool>();
			if( isChecked && !MultiCheck )
			{
				foreach( var old in _CheckedPaths )
					changes[ old ] = false;
				_CheckedPaths.Clear();
			}

			foreach( var path in paths.Where( p => p != null ).ToArray() )
			{
				var affected = CheckRekursive ? new[] { path }.Concat( Model.EnumerateDescendants( path, EnumerationMode.All, false ).Select( e => e.Path ) ) : new[] { path };
				foreach( var p in isChecked && !MultiCheck ? new[] { path } : affected )
				{
					if( isChecked ? _CheckedPaths.Add( p ) : _CheckedPaths.Remove( p ) )
						changes[ p ] = isChecked;
					else
						changes.Remove( p );
				}
			}

			if( raiseEvent && changes.Count > 0 )
				CheckedStateChanged?.Invoke( this, new CheckedChangedEventArgs( changes ) );
			RaisePropertyChanged( nameof( CheckedPaths ) );
		}

		public void ClearCheckedPaths()
		{
			SetCheckedPathRange( CheckedPaths, false, true );
		}

		/// <summary>Expands the paths (with <paramref name="expandSelf"/>) and the paths above them (with <paramref name="expandParents"/>).</summary>
		public void ExpandPaths( IEnumerable<PathInformation> paths, bool expandSelf = true, bool expandParents = true )
		{
			foreach( var path in paths ?? Enumerable.Empty<PathInformation>() )
			{
				if( expandSelf )
					_ExpandedPaths.Add( path );
				for( var parent = path?.ParentPath; expandParents && parent != null; parent = parent.ParentPath )
					_ExpandedPaths.Add( parent );
			}
			RaisePropertyChanged( nameof( ExpandedPaths ) );
		}

		/// <summary>Collapses the paths and all below them.</summary>
		public void CollapsePaths( IEnumerable<PathInformation> paths )
		{
			var collapsed = paths?.Where( p => p != null ).ToArray() ?? new PathInformation[ 0 ];
			_ExpandedPaths.RemoveWhere( e => collapsed.Any( e.IsBelow ) );
			RaisePropertyChanged( nameof( ExpandedPaths ) );
		}

		public bool IsExpandedPath( PathInformation path ) => path != null && _ExpandedPaths.Contains( path );

		/// <summary>Brings the path into view; the stand-in has no view to scroll.</summary>
		public void ScrollIntoView( PathInformation path )
		{ }

		/// <summary>Selects all entities beside the selected ones: the children of the same parents, of the same kind.</summary>
		public void SelectAllSameHierarchyNodes()
		{
			SelectedPaths = SelectedPaths
				.Where( p => !p.IsRoot )
				.GroupBy( p => p.ParentPath )
				.SelectMany( g => Model.GetChildren( g.Key, true ).Where( c => g.Any( p => p.Type == c.Type ) ).Select( c => c.Path ) )
				.Distinct()
				.ToArray();
		}

		/// <summary>Shows the model again, after it changed.</summary>
		public void Refresh()
		{
			RaisePropertyChanged( string.Empty );
		}

		#endregion
	}
}
