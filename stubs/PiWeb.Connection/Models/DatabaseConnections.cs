// Stand-in for the connection library: the user's database connections (favorites, recently used, discovered
// ones and the default connection). The lists live in memory for the session; saving keeps them as they are.
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public sealed class DatabaseConnections
	{
		private static readonly DatabaseConnections Instance = new DatabaseConnections();

		public static DatabaseConnections CreateDefault() => Instance;

		public DatabaseConnectionList Favorites { get; } = new DatabaseConnectionList();

		public DatabaseConnectionList RecentlyUsed { get; } = new DatabaseConnectionList();

		/// <summary>Connections found on the network; there is no network discovery here, so it stays as it is filled.</summary>
		public DatabaseConnectionList AutoDiscover { get; } = new DatabaseConnectionList();

		/// <summary>The connection that <see cref="DefaultDatabaseConnection"/> stands for.</summary>
		public DatabaseConnection DefaultConnection { get; set; }

		public Task SaveFavoritesAsync() => Task.FromResult( true );

		public Task SaveRecentlyUsedAsync() => Task.FromResult( true );
	}
}
