// Stand-in for the data-service client library: queries on the attribute configuration.
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class ConfigurationExtensions
	{
		public static bool IsPartKey( this Configuration configuration, ushort key ) => configuration?.PartAttributes.Any( d => d.Key == key ) ?? false;

		public static bool IsCharacteristicKey( this Configuration configuration, ushort key ) => configuration?.CharacteristicAttributes.Any( d => d.Key == key ) ?? false;

		public static bool IsMeasurementKey( this Configuration configuration, ushort key ) => configuration?.MeasurementAttributes.Any( d => d.Key == key ) ?? false;

		public static bool IsValueKey( this Configuration configuration, ushort key ) => configuration?.ValueAttributes.Any( d => d.Key == key ) ?? false;

		/// <summary>True if the key is defined for the entity.</summary>
		public static bool IsKeyOfType( this Configuration configuration, Entity entity, ushort key ) => configuration?.GetDefinition( entity, key ) != null;

		public static bool IsCatalogueKey( this Configuration configuration, ushort key ) => configuration?.CatalogAttributes.Any( d => d.Key == key ) ?? false;
	}
}
