/*
 * Runs a fixed sequence of diagnostic checks against a database connection and reports each as an
 * entry in a bindable list. RunCommand starts RunChecksAsync with a fresh entry collection and
 * cancellation source, unless a run is still active. Each check adds its own entry, sets its state
 * and may attach detail lines or the exception. A failed URI parse stops the sequence; the other
 * checks run in order regardless of each other's outcome. ClearCommand detaches the list and
 * cancels the current run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using RawDataService = Zenlelio.WELVIREL.PiWeb.Api.RawDataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	public class ConnectionAnalyzerViewModel : ViewModelBase<DatabaseConnection>
	{
		private readonly ILoginRequestHandler _LoginRequestHandler;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;

		private CancellationTokenSource _CancellationTokenSource;
		private ObservableCollection<AnalyzeEntryViewModel> _Entries;
		/// <summary>
		/// Starts as an already completed task so that the first RunCommand passes the completion
		/// test and starts a run.
		/// </summary>
		private Task _ActiveTask = Task.FromResult( true );

		public ConnectionAnalyzerViewModel( DatabaseConnection model, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler )
			: base( model )
		{
			this.RunCommand = new AsyncCommand( this.ExecuteRunAsync, true );
			this.ClearCommand = new AsyncCommand( this.ExecuteClearAsync, true );

			this._LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException( nameof( loginRequestHandler ) );
			this._QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException( nameof( qualityDatabaseFactory ) );
		}

		public IAsyncCommand RunCommand { get; }
		public IAsyncCommand ClearCommand { get; }

		public ObservableCollection<AnalyzeEntryViewModel> Entries
		{
			get => this._Entries;
			private set => this.Set( ref this._Entries, value );
		}

		/// <summary>
		/// Detaches the list before cancelling, so entries the cancelled run still writes (such as
		/// its "Canceled" line) go only to its own collection. Returning the active task lets the
		/// command finish only once that run has wound down.
		/// </summary>
		private Task ExecuteClearAsync()
		{
			this.Entries = null;

			this._CancellationTokenSource?.Cancel();
			return this._ActiveTask;
		}

		private static AnalyzeEntryViewModel AddEntry( ICollection<AnalyzeEntryViewModel> entries, string text )
		{
			var result = new AnalyzeEntryViewModel( text );
			entries.Add( result );
			return result;
		}

		/// <summary>
		/// IsCompleted is also true for cancelled and faulted tasks. A second Run while a run is
		/// active and not cancelled just returns that same task. After a cancellation request, a
		/// new run starts at once with a new collection and token while the old one finishes.
		/// </summary>
		private Task ExecuteRunAsync()
		{
			if ( this._ActiveTask.IsCompleted || this._ActiveTask.IsCanceled || this._ActiveTask.IsFaulted || (this._CancellationTokenSource?.IsCancellationRequested ?? false) )
			{
				var entries = new ObservableCollection<AnalyzeEntryViewModel>();
				this.Entries = entries;

				this._CancellationTokenSource = new CancellationTokenSource();
				this._ActiveTask = this.RunChecksAsync( entries, this._CancellationTokenSource.Token );
			}

			return this._ActiveTask;
		}

		/// <summary>
		/// A cancellation ends the run with a "Canceled" entry. Any other exception that escapes a
		/// check ends it with a "Failed" entry carrying the message. This includes the rewrapped
		/// LoginCanceledException, so remaining checks are skipped.
		/// </summary>
		private async Task RunChecksAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			try
			{
				if ( this.CheckUri( entries ) )
				{
					await this.CheckNetworkConnectivityAsync( entries, cancellationToken );
					await this.CheckPingAsync( entries, cancellationToken );
					await this.CheckServiceInformationAsync( entries, cancellationToken );
					await this.CheckConfigurationAsync( entries, cancellationToken );
					await this.CheckUriLengthAsync( entries, cancellationToken );
				}
			}
			catch ( OperationCanceledException )
			{
				AddEntry( entries, ResourceHelper.Format<ConnectionAnalyzerViewModel>( "Canceled" ) ).State = AnalyzeEntryViewModel.EntryState.Exception;
			}
			catch ( Exception exception )
			{
				AddEntry( entries, ResourceHelper.Format<ConnectionAnalyzerViewModel>( "Failed", exception.Message ) ).State = AnalyzeEntryViewModel.EntryState.Exception;
			}
		}

		/// <summary>
		/// Gates the remaining checks. Any parse failure of DatabaseUrl is recorded on the entry
		/// and yields false, and RunChecksAsync then stops.
		/// </summary>
		private bool CheckUri( ICollection<AnalyzeEntryViewModel> entries )
		{
			var entry = AddEntry( entries, ResourceHelper.Get<ConnectionAnalyzerViewModel>( "UriFormatTest" ) );

			try
			{
				var _ = new Uri( this.Model.DatabaseUrl );

				entry.State = AnalyzeEntryViewModel.EntryState.Successful;
				return true;
			}
			catch ( Exception e )
			{
				entry.State = AnalyzeEntryViewModel.EntryState.Failed;
				entry.AddException( e );
			}

			return false;
		}

		/// <summary>
		/// The check itself is synchronous. The returned completed task only fits the awaited call
		/// chain, and cancellation is observed after the check.
		/// </summary>
		private Task CheckNetworkConnectivityAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			if ( this.Model.ConnectionType == DatabaseConnectionType.Remote || this.Model.ConnectionType == DatabaseConnectionType.RemoteWithUnc )
			{
				var entry = AddEntry( entries, ResourceHelper.Get<ConnectionAnalyzerViewModel>( "NetworkAvailableTest" ) );
				entry.State = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? AnalyzeEntryViewModel.EntryState.Successful : AnalyzeEntryViewModel.EntryState.Failed;
			}

			cancellationToken.ThrowIfCancellationRequested();

			return Task.FromResult( true );
		}

		/// <summary>
		/// Only Remote connections are pinged; RemoteWithUnc is skipped here though other checks
		/// include it.
		/// </summary>
		private async Task CheckPingAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			if ( this.Model.ConnectionType == DatabaseConnectionType.Remote )
			{
				// CheckUri has already parsed this URL before the sequence reaches here.
				var hostUri = new Uri( this.Model.DatabaseUrl );
				var host = hostUri.Host;

				var entry = AddEntry( entries, ResourceHelper.Format<ConnectionAnalyzerViewModel>( "PingTest", host ) );

				try
				{
					using ( var ping = new System.Net.NetworkInformation.Ping() )
					{
						// The ping waits up to 5000 ms and takes no token, so cancellation is only
						// seen once it returns.
						var result = await ping.SendPingAsync( host, 5000 );

						// This catch also receives the OperationCanceledException thrown here, so
						// a cancellation at this point is recorded on the entry as a failure
						// rather than ending the run.
						cancellationToken.ThrowIfCancellationRequested();

						entry.State = result.Status == System.Net.NetworkInformation.IPStatus.Success ? AnalyzeEntryViewModel.EntryState.Successful : AnalyzeEntryViewModel.EntryState.Failed;
						WritePingInfo( entry, result );
					}

					return;
				}
				catch ( Exception e )
				{
					entry.State = AnalyzeEntryViewModel.EntryState.Failed;
					entry.AddException( e );
				}
			}
		}

		private static void WritePingInfo( AnalyzeEntryViewModel currentEntry, System.Net.NetworkInformation.PingReply reply )
		{
			currentEntry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "PingStatus", reply.Status ) );
			currentEntry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "PingTime", reply.RoundtripTime ) );
			currentEntry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "PingAddress", reply.Address ) );
		}

		/// <summary>
		/// Opens a dedicated service instance for this one request and disposes it afterwards.
		/// </summary>
		private async Task CheckServiceInformationAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			if ( this.Model.ConnectionType == DatabaseConnectionType.Remote || this.Model.ConnectionType == DatabaseConnectionType.RemoteWithUnc )
			{
				var entry = AddEntry( entries, ResourceHelper.Format<ConnectionAnalyzerViewModel>( "WebserviceConnectionTest" ) );

				try
				{
					using ( var service = await this._QualityDatabaseFactory.CreateQualityDatabaseAsync( this.Model, this._LoginRequestHandler, DatabaseConnectionTimeouts.DefaultTestTimeout, 2048 ) )
					{
						var serviceInformation = await service.DataServiceRest.GetServiceInformation( cancellationToken );

						entry.State = AnalyzeEntryViewModel.EntryState.Successful;
						WriteServiceInformation( entry, serviceInformation );
					}

					return;
				}
				catch ( OperationCanceledException )
				{
					throw;
				}
				catch ( LoginCanceledException )
				{
					// Replaces the exception with one whose localized message names the
					// connection, and lets it end the whole run.
					throw new LoginCanceledException( ResourceHelper.Format<DataProvider>( "LoginCanceled", this.Model.Name ) );
				}
				catch ( Exception e )
				{
					entry.State = AnalyzeEntryViewModel.EntryState.Failed;
					entry.AddException( e );
				}
			}
		}

		private static void WriteServiceInformation( AnalyzeEntryViewModel currentEntry, ServiceInformation information )
		{
			currentEntry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "ServerEdition", information.Edition ) );
			currentEntry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "ServerVersion", information.Version ) );
		}

		/// <summary>
		/// Runs for every connection type, unlike the network, ping and service-information checks.
		/// </summary>
		private async Task CheckConfigurationAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			var entry = AddEntry( entries, ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchTest" ) );

			try
			{
				using ( var service = await this._QualityDatabaseFactory.CreateQualityDatabaseAsync( this.Model, this._LoginRequestHandler, DatabaseConnectionTimeouts.DefaultTestTimeout, 2048 ) )
				{
					var configuration = await service.DataServiceRest.GetConfiguration( cancellationToken );

					// The state is set before the attribute lists are written. If writing them
					// throws, the catch below turns the entry back to Failed.
					entry.State = AnalyzeEntryViewModel.EntryState.Successful;
					// entry.Add returns the new child entry, which becomes the group heading;
					// WriteAttributes then nests one line per attribute description beneath it.
					WriteAttributes( entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchValueAttributes" ) ), configuration.ValueAttributes );
					WriteAttributes( entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchMeasurementAttributes" ) ), configuration.MeasurementAttributes );
					WriteAttributes( entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchCharacteristicAttributes" ) ), configuration.CharacteristicAttributes );
					WriteAttributes( entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchPartAttributes" ) ), configuration.PartAttributes );
					WriteAttributes( entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "ConfigurationSearchCatalogueAttributes" ) ), configuration.CatalogAttributes );
				}
			}
			catch ( OperationCanceledException )
			{
				throw;
			}
			catch ( LoginCanceledException )
			{
				throw new LoginCanceledException( ResourceHelper.Format<DataProvider>( "LoginCanceled", this.Model.Name ) );
			}
			catch ( Exception e )
			{
				entry.State = AnalyzeEntryViewModel.EntryState.Failed;
				entry.AddException( e );
			}
		}

		/// <summary>
		/// An empty sequence leaves its group heading with no children.
		/// </summary>
		private static void WriteAttributes<TAttribute>( AnalyzeEntryViewModel currentEntry, IEnumerable<TAttribute> attributes )
			where TAttribute : AbstractAttributeDefinition
		{
			foreach ( var attribute in attributes )
			{
				currentEntry.Add( attribute.Description );
			}
		}

		/// <summary>
		/// Binary-searches for the largest size at which a raw-data listing of many part ids still
		/// succeeds; the size under test goes to the factory as its last argument. The ids are
		/// empty GUIDs, 36 characters each as strings, so 16384 / 36 gives 455 ids.
		/// </summary>
		private async Task CheckUriLengthAsync( ICollection<AnalyzeEntryViewModel> entries, CancellationToken cancellationToken )
		{
			var entry = AddEntry( entries, ResourceHelper.Get<ConnectionAnalyzerViewModel>( "RawDataListWithMaxUriTest" ) );
			const Int32 MaxAttemptSize = 16384;
			var guids = new Guid[ MaxAttemptSize / Guid.Empty.ToString().Length ];
			for ( var i = 0; i < guids.Length; i++ ) guids[ i ] = Guid.Empty;
			// Each probe is MaxAttemptSize * testSize / divisor, where testSize is an odd
			// numerator over a doubling divisor. The first probe is 16384 * 1 / 2 = 8192. Success
			// moves to 16384 * 3 / 4 = 12288, failure to 16384 * 1 / 4 = 4096.
			var testSize = 1;
			var divisor = 2;
			var lastSize = MaxAttemptSize;
			var results = new List<(int, AnalyzeEntryViewModel.EntryState)>();

			while ( true )
			{
				var query = MaxAttemptSize * testSize / divisor;
				// The search ends when the probe drops below 1, or integer division yields the
				// size just tried. For example, when every probe fails, it reaches 16384 / 32768 =
				// 0 and stops.
				if ( query < 1 || query == lastSize ) break;
				lastSize = query;
				divisor *= 2;

				try
				{
					using ( var service = await this._QualityDatabaseFactory.CreateQualityDatabaseAsync( this.Model, this._LoginRequestHandler, DatabaseConnectionTimeouts.DefaultTestTimeout, lastSize ) )
						await RawDataService.Rest.InternalRawDataServiceRestClientExtensions.ListRawDataForParts( service.RawDataServiceRest, guids, default, cancellationToken );
					results.Add( (lastSize, AnalyzeEntryViewModel.EntryState.Successful) );
					testSize = testSize * 2 + 1;
				}
				catch ( OperationCanceledException ) { throw; }
				catch ( LoginCanceledException )
				{
					throw new LoginCanceledException( ResourceHelper.Format<DataProvider>( "LoginCanceled", this.Model.Name ) );
				}
				catch ( WrappedServerErrorException wrappedServerErrorException ) when ( wrappedServerErrorException.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized )
				{
					entry.State = AnalyzeEntryViewModel.EntryState.Failed;
					entry.Add( ResourceHelper.Get<ConnectionAnalyzerViewModel>( "Unauthorized" ) ).State = AnalyzeEntryViewModel.EntryState.Exception;
					return;
				}
				catch ( Exception )
				{
					results.Add( (lastSize, AnalyzeEntryViewModel.EntryState.Failed) );
					testSize = testSize * 2 - 1;
				}
			}

			// Probes are listed by size rather than in search order. The entry succeeds when any
			// size worked, since the only sub-entries at this point are these results.
			results = results.Distinct().OrderBy( e => e.Item1 ).ToList();

			foreach ( var result in results )
				entry.Add( ResourceHelper.Format<ConnectionAnalyzerViewModel>( "RawDataListWithMaxUriLengthTest", result.Item1 ) ).State = result.Item2;

			entry.State = entry.SubEntries.Any( e => e.State == AnalyzeEntryViewModel.EntryState.Successful ) ? AnalyzeEntryViewModel.EntryState.Successful : AnalyzeEntryViewModel.EntryState.Failed;
		}
	}
}
