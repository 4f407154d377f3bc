/*
 * Works out which optional server features a quality database connection offers, by fetching its
 * service information once and answering each flag from that snapshot. Analyze and AnalyzeAsync
 * check the connection first: a null connection, or a file connection whose path does not parse or
 * does not exist, yields the shared False instance without contacting anything. Otherwise the
 * service information is fetched through DatabaseConnectionTimeoutDecorator, and any exception is
 * logged and also turns into False. Each instance is immutable, and most flags go through the
 * static ContainsFeature, which looks the name up in the server's feature list and gates the two
 * merge features behind a configuration setting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class FeatureSwitch
	{
		/// <summary>
		/// Shared fallback with neither connection nor service information; every flag read through
		/// ContainsFeature is false on it, and IsJobEngineSupported is false because the property
		/// pattern does not match a null connection.
		/// </summary>
		public static readonly FeatureSwitch False = new FeatureSwitch( null, null );

		private static readonly ILog Log = LogManager.GetLogger( "FeatureSwitch" );

		private readonly DatabaseConnection _Connection;

		private readonly ServiceInformation _ServiceInformation;

		private FeatureSwitch( DatabaseConnection connection, ServiceInformation serviceInformation )
		{
			_Connection = connection;
			_ServiceInformation = serviceInformation;
		}

		public bool IsJobEngineSupported
		{
			get
			{
				// Needs a QDB4 connection and the absence of the negative JobEngineNotSupported
				// entry, so a QDB4 server with an empty or missing feature list still counts as
				// supported.
				return _Connection is {ConnectionType: DatabaseConnectionType.QDB4} && !ContainsFeature( "JobEngineNotSupported" );
			}
		}

		public bool IsMergeAttributesSupported => ContainsFeature( "MergeAttributes" );

		public bool IsMergeConditionsSupported => ContainsFeature( "MergeConditions" );

		public bool IsMeasurementAggregationSupported => ContainsFeature( "MeasurementAggregation" );

		public bool IsDistinctMeasurementSearchSupported => ContainsFeature( "DistinctMeasurementSearch" );

		public bool IsCharacteristicsBelowRootSupported => ContainsFeature( "CharacteristicsBelowRoot" );

		public bool IsCatalogAttributesUpdateSupported => ContainsFeature( "CatalogAttributesUpdate" );

		public bool IsDatabaseReadOnly => ContainsFeature( "ReadOnlyDB" );

		public bool HasRestServiceSupport => new Version( _ServiceInformation.Version ) >= new Version( 5, 8, 0, 0 );

		public bool HasIgnoreSearchFilterSupport => ContainsFeature( "IgnoreSearchFilterSupport" );

		public bool MeasurementLimitResultInt32Support => ContainsFeature( "MeasurementLimitResultInt32" );

		private bool ContainsFeature( string featureString )
		{
			return ContainsFeature( _ServiceInformation, featureString );
		}

		/// <summary>
		/// Static so that callers holding only service information can test a feature; a null
		/// service information or a null feature list gives false.
		/// </summary>
		public static bool ContainsFeature( ServiceInformation? serviceInformation, string featureString )
		{
			// MergeAttributes and MergeConditions are reported only while the configuration allows
			// primary measurement keys on the server, even when the server lists them.
			if ((featureString == "MergeAttributes") || (featureString == "MergeConditions"))
			{
				if (!QdbConfiguration.Configuration.AllowPrimaryMeasurementKeyUsageOnServer) return false;
			}

			return serviceInformation?.FeatureList?.Contains( featureString ) ?? false;
		}

		public static FeatureSwitch Analyze( DatabaseConnection? connection, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler )
		{
			if (connection == null) return False;

			if (qualityDatabaseFactory == null) throw new ArgumentNullException( nameof(qualityDatabaseFactory) );

			if (loginRequestHandler == null) throw new ArgumentNullException( nameof(loginRequestHandler) );

			if (HasInvalidFileUrl( connection )) return False;

			try
			{
				// Blocks the calling thread until the async fetch finishes; running it through
				// Task.Run keeps the awaited continuations off the caller's synchronization
				// context.
				var serviceInformation = Task.Run( async () => await DatabaseConnectionTimeoutDecorator.GetServiceInformationAsync( connection, qualityDatabaseFactory, loginRequestHandler ) ).Result;

				// When the decorator returns no information, a quality database client is created
				// just for one direct GetServiceInformation call and disposed right after it.
				if (serviceInformation == null)
				{
					#pragma warning disable IDE0063
					using (var rest = qualityDatabaseFactory.CreateQualityDatabase( connection, loginRequestHandler ))
					{
						serviceInformation = Task.Run( async () => await rest.DataServiceRest.GetServiceInformation() ).Result;
					}

					#pragma warning restore IDE0063
				}

				// Service information may still be null here; the instance then reports every
				// feature-list flag as false.
				return new FeatureSwitch( connection, serviceInformation );
			}
			catch (Exception e)
			{
				// Any failure, including one raised through the blocking Result waits, is logged
				// and mapped to False instead of being thrown.
				Log.Error( $"Error creating feature switch: {e.Message}." );
			}

			return False;
		}

		public static async Task<FeatureSwitch> AnalyzeAsync( DatabaseConnection? connection, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler )
		{
			if (connection == null) return False;

			if (qualityDatabaseFactory == null) throw new ArgumentNullException( nameof(qualityDatabaseFactory) );

			if (loginRequestHandler == null) throw new ArgumentNullException( nameof(loginRequestHandler) );

			if (HasInvalidFileUrl( connection )) return False;

			try
			{
				// A null result from the decorator is kept as it is; this path makes no second
				// direct call.
				var serviceInformation = await DatabaseConnectionTimeoutDecorator.GetServiceInformationAsync( connection, qualityDatabaseFactory, loginRequestHandler ).ConfigureAwait( false );
				return new FeatureSwitch( connection, serviceInformation );
			}
			catch (Exception e)
			{
				Log.Error( $"Error creating feature switch: {e.Message}." );
			}

			return False;
		}

		/// <summary>
		/// Only file connections are checked; every other connection type counts as valid here.
		/// </summary>
		private static bool HasInvalidFileUrl( DatabaseConnection connection )
		{
			if (connection.ConnectionType == DatabaseConnectionType.File)
			{
				// True when the URL cannot be parsed or no file exists at its local path.
				if (!Uri.TryCreate( connection.DatabaseUrl, UriKind.RelativeOrAbsolute, out var databaseUri )) return true;

				if (!System.IO.File.Exists( databaseUri.LocalPath )) return true;
			}

			return false;
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public static FeatureSwitch Analyze( DatabaseConnection connection, ServiceInformation serviceInformation )
		{
			// Wraps already known service information without any server call or validation.
			return new FeatureSwitch( connection, serviceInformation );
		}
	}
}
