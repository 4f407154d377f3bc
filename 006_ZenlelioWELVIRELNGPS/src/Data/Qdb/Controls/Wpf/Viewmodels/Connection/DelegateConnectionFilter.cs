using System;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// Filters connections based on a special function.
	/// </summary>
	public class DelegateConnectionFilter : IConnectionFilter
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="filterFunction">A function that is to be used to filter connections. Can't be <code>null</code>.</param> 
		public DelegateConnectionFilter(Func<DatabaseConnection, bool> filterFunction)
		{
			// A null function is rejected here so LetsPass can call it without a check.
			FilterFunction = filterFunction ?? throw new ArgumentNullException(nameof(filterFunction));
		}

		/// <summary>
		/// A function that is used to filter connections.
		/// </summary>
		public Func<DatabaseConnection, bool> FilterFunction { get; }

		/// <inheritdoc cref="IConnectionFilter.LetsPass"/>
		public bool LetsPass(DatabaseConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// The function receives only non-null connections; its result decides alone.
			return FilterFunction(connection);
		}
	}
}
