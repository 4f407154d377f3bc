// Stand-in for the outside inspection plan library: the raw data (files) of entities, their targets, new entries, and opening them with the program the system assigns.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

	public static class RawDataHelper
	{
		/// <summary>The ending of the files that hold CAD models.</summary>
		private const string CadModelExtension = ".meshModel";

		/// <summary>The target of the raw data of a part or characteristic.</summary>
		public static RawDataTargetEntity GetRawDataTargetEntity( this IInspectionPlanEntity entity )
		{
			return entity.Type == InspectionPlanEntity.Part ? RawDataTargetEntity.CreateForPart( entity.Uuid ) : RawDataTargetEntity.CreateForCharacteristic( entity.Uuid );
		}

		/// <summary>The target of the raw data of the characteristic's value in the measurement (of the measurement, for a part).</summary>
		public static RawDataTargetEntity GetRawDataTargetEntity( IInspectionPlanEntity entity, Guid measurementUuid )
		{
			return entity.Type == InspectionPlanEntity.Part ? RawDataTargetEntity.CreateForMeasurement( measurementUuid ) : RawDataTargetEntity.CreateForValue( measurementUuid, entity.Uuid );
		}

		/// <summary>A new raw data entry; a negative or missing key takes the next free key when written.</summary>
		public static RawData CreateRawDataEntry( string fileName, RawDataTargetEntity target, byte[] data, int? key = null )
		{
			var now = DateTime.UtcNow;
			var information = new RawDataInformation
			{
				Target = target,
				FileName = fileName,
				MimeType = "application/octet-stream",
				Size = data?.Length ?? 0,
				Created = now,
				LastModified = now
			};
			if( key >= 0 )
				information.Key = key.Value;
			return new RawData( information, data );
		}

		public static bool IsValidCadModel( string fileName )
		{
			return string.Equals( Path.GetExtension( fileName ?? string.Empty ), CadModelExtension, StringComparison.OrdinalIgnoreCase );
		}

		public static IEnumerable<RawDataInformation> GetValidCadModels( IEnumerable<RawDataInformation> infos )
		{
			return infos?.Where( i => i != null && IsValidCadModel( i.FileName ) ) ?? Enumerable.Empty<RawDataInformation>();
		}

		/// <summary>Writes the file to the temporary folder and opens it with the program that the system assigns to it.</summary>
		public static void ExecuteRawData( RawData rawData )
		{
			if( rawData?.Data == null )
				return;
			Process.Start( new ProcessStartInfo( WriteTemporaryFile( rawData ) ) { UseShellExecute = true } );
		}

		/// <summary>Opens the form plot files, each with the program that the system assigns to it.</summary>
		public static void ExecuteRawDataForFormPlots( IEnumerable<RawData> rawData )
		{
			foreach( var item in rawData ?? Enumerable.Empty<RawData>() )
				ExecuteRawData( item );
		}

		private static string WriteTemporaryFile( RawData rawData )
		{
			var folder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( folder );
			var name = Path.GetFileName( rawData.Information?.FileName );
			var file = Path.Combine( folder, string.IsNullOrEmpty( name ) ? "rawdata" : name );
			File.WriteAllBytes( file, rawData.Data );
			return file;
		}
	}
}
