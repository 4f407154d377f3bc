/*
 * Drives a dialog for picking one inspection plan path. The constructor wraps the model in a
 * filtering model that an inspection plan view model displays. It also searches the model tree for
 * a writable model used to create parts, and starts a background connect if the model is not
 * connected yet. The selected path is read from and written to the tree's selection, and only a
 * single selection counts. Accept and Cancel send a close message with true or false through the
 * messenger. Part creation adds a child under the selected part and then selects it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Resources;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class PathSelectionViewModel : ViewModelBase<AbstractInspectionPlanModel>
	{
		#region Fields

		#region Services

		private readonly DatabaseConnection _Connection;

		private readonly ILoginRequestHandler _LoginRequestHandler;

		private readonly INotificationReceiver _Notifications;

		/// <summary>
		/// This stays null when no writable model is found in the model tree, and part creation is
		/// then disabled.
		/// </summary>
		private readonly WritableInspectionPlanModel _WritableInspectionPlanModel;

		#endregion

		private bool _ShowPartsOnly;

		private bool _IsLoading;

		private bool _ConnectionError;

		private string _Title;

		#endregion // Fields

		#region Construction

		public PathSelectionViewModel( AbstractInspectionPlanModel model,
		                               DatabaseConnection connection,
		                               ILoginRequestHandler loginRequestHandler,
		                               INotificationReceiver notifications,
		                               bool canSelectRoot = false )
			: base( model )
		{
			// The notifications argument is not checked. If it is null, the tree gets an empty
			// NotificationCollection and error reporting uses null-conditional calls.
			if( model == null ) throw new ArgumentNullException( nameof( model ) );
			if( connection == null ) throw new ArgumentNullException( nameof( connection ) );
			if( loginRequestHandler == null ) throw new ArgumentNullException( nameof( loginRequestHandler ) );

			_Connection = connection;
			_LoginRequestHandler = loginRequestHandler;
			_Notifications = notifications;
			CanSelectRoot = canSelectRoot;

			// The tree shows the filtered model, so ShowPartsOnly can change what it displays
			// later through this filter.
			var filteredModel = new FilteringInspectionPlanModel( model, new Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter.Filter() );
			InspectionPlan = new InspectionPlanViewModel( filteredModel, _LoginRequestHandler, notifications ?? new NotificationCollection() );

			// Needed for creating a part.
			_WritableInspectionPlanModel = FindWritableInspectionPlanModel( model );

			// Initialize is async void and is not awaited. The constructor returns while the
			// connect is still running, with IsLoading already true.
			if( model.IsConnected == false )
			{
				Initialize();
			}
		}

		#endregion // Construction

		#region Commands

		/// <summary>
		/// A new command is created on each read. It is enabled only when exactly one path is
		/// selected, that path is not the root unless CanSelectRoot is set, and nothing is loading.
		/// </summary>
		public ICommand AcceptCommand => new RelayCommand( ExecuteAccept,
		                                                   () => ( SelectedPath != null ) && ( CanSelectRoot || SelectedPath.IsRoot == false ) && IsLoading == false );

		public ICommand CancelCommand => new RelayCommand( ExecuteCancel );

		/// <summary>
		/// This needs a writable model and exactly one selected path whose type is Part.
		/// </summary>
		public ICommand CreatePartCommand => new RelayCommand
		(
			ExecuteCreatePart,
			() => _WritableInspectionPlanModel != null && SelectedPath != null && SelectedPath.Type == InspectionPlanEntity.Part && IsLoading == false
		);

		#endregion // Commands

		#region Properties

		public bool IsLoading
		{
			get { return _IsLoading; }
			set { Set( ref _IsLoading, value ); }
		}

		public IMessenger Messenger => MessengerInstance;

		public InspectionPlanViewModel InspectionPlan { get; }

		public bool CanSelectRoot { get; }

		public bool ConnectionError
		{
			get { return _ConnectionError; }
			private set { Set( ref _ConnectionError, value ); }
		}

		public bool ShowPartsOnly
		{
			get { return _ShowPartsOnly; }
			set
			{
				// Set returns true only when the value actually changes, so the filter is updated
				// only on real changes.
				if( Set( ref _ShowPartsOnly, value ))
				{
					_ShowPartsOnly = value;
					// The model is cast with as. If it is not a filtering model, only the local
					// flag changes.
					var filteredInspecitonPlan = InspectionPlan.Model as FilteringInspectionPlanModel;
					if( filteredInspecitonPlan != null)
					{
						filteredInspecitonPlan.ShowPartsOnly = value;
					}
				}
			}
		}

		public PathInformation SelectedPath
		{
			get
			{
				// This returns null for no selection or for several selected paths. For example,
				// two selected paths give null, which also disables Accept and CreatePart.
				if( InspectionPlan.SelectedPaths == null )
				{
					return null;
				}

				if( InspectionPlan.SelectedPaths.Length != 1 )
				{
					return null;
				}

				return InspectionPlan.SelectedPaths[0];
			}
			set
			{
				if( value != null )
				{
					// The path is expanded, then selected, then scrolled into view.
					// CreatePartAsync uses the same order for a new part.
					InspectionPlan.ExpandPaths( new[] {value} );
					InspectionPlan.SelectedPaths = new[] {value};
					InspectionPlan.ScrollIntoView( value );
				}
				else
				{
					InspectionPlan.SelectedPaths = null;
				}
			}
		}

		public string Title
		{
			get { return _Title; }
			set { Set( ref _Title, value ); }
		}

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Performs a depth-first search. A writable model is returned directly. A multi model's
		/// children are searched in order, and the first match wins. Otherwise the search descends
		/// into a filtering model's base model and ends with null when there is none.
		/// </summary>
		private WritableInspectionPlanModel FindWritableInspectionPlanModel( IAbstractInspectionPlanModel model )
		{
			if( model == null )
			{
				return null;
			}

			if( model is WritableInspectionPlanModel writableModel )
			{
				return writableModel;
			}

			if( model is IMultiInspectionPlanModel multiModel )
			{
				foreach( var childModel in multiModel.ChildModels )
				{
					writableModel = FindWritableInspectionPlanModel( childModel );
					if( writableModel != null )
					{
						return writableModel;
					}
				}
			}

			return FindWritableInspectionPlanModel(( model as AbstractFilteringInspectionPlanModel )?.BaseModel );
		}

		#endregion // Methods

		private async void Initialize()
		{
			// These are set before the first await, so they already hold when the constructor
			// returns.
			IsLoading = true;
			ConnectionError = false;

			try
			{
				// Connect in background to be async.
				await Task.Run( () =>
				{
					// Connect runs on a thread-pool thread. The await then resumes on the captured
					// synchronization context for the updates below.
					Model.Connect( _Connection, _LoginRequestHandler );
				} );
			}
			catch( Exception ex )
			{
				// This shows the inner exception's message when there is one, otherwise the
				// exception's own message.
				_Notifications?.Error( ResourceHelper.Get(typeof(InspectionPlanService), "OperationFailed") + "\n\n" + ( ex.InnerException?.Message ?? ex.Message ) );
				ConnectionError = true;
			}

			// This runs after both success and failure, because the catch handles the exception.
			IsLoading = false;
		}

		private void ExecuteAccept()
		{
			// The boolean lets the view tell accept apart from cancel.
			Messenger.Send( new CloseViewMessage( true ) );
		}

		private void ExecuteCancel()
		{
			Messenger.Send( new CloseViewMessage( false ) );
		}

		private async void ExecuteCreatePart()
		{
			// Any exception from adding the part is caught inside CreatePartAsync.
			await CreatePartAsync();
		}

		private async Task CreatePartAsync()
		{
			// The command's condition already requires a single selected Part, so this normally
			// picks that path.
			var parentPath = InspectionPlan.SelectedPaths.FirstOrDefault( p => p.Type == InspectionPlanEntity.Part );
			if( parentPath == null )
			{
				return;
			}

			try
			{
				var newPath = await InspectionPlanService.AddPartAsync( _WritableInspectionPlanModel, parentPath, MessengerInstance );
				// A null result returns without changing the selection.
				if( newPath == null )
				{
					return;
				}

				InspectionPlan.ExpandPaths( new[] { newPath } );
				InspectionPlan.SelectedPaths = new[] { newPath };
				InspectionPlan.ScrollIntoView( newPath );
			}
			catch( Exception ex )
			{
				_Notifications?.Error( ResourceHelper.Get( typeof( InspectionPlanService ), "OperationFailed" ) + "\n\n" + ( ex.InnerException?.Message ?? ex.Message ) );
			}
		}
	}
}
