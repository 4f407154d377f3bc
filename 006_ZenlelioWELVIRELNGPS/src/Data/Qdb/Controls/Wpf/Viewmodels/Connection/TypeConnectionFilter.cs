using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// Filters connections based on their type.
	/// </summary>
	public class TypeConnectionFilter : IConnectionFilter
	{
		private readonly ICollection<DatabaseConnectionType> _EnabledConnectionTypes;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="enabledConnectionTypes">The allowed connection types.</param>
		public TypeConnectionFilter([NotNull] params DatabaseConnectionType[] enabledConnectionTypes)
		{
			// Both constructors copy the types into a new list, so later changes to the caller's
			// collection do not affect the filter.
			if (enabledConnectionTypes == null)
			{
				throw new ArgumentNullException(nameof(enabledConnectionTypes));
			}

			_EnabledConnectionTypes = enabledConnectionTypes.ToList();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="enabledConnectionTypes">The allowed connection types.</param>
		public TypeConnectionFilter([NotNull] IEnumerable<DatabaseConnectionType> enabledConnectionTypes)
		{
			if (enabledConnectionTypes == null)
			{
				throw new ArgumentNullException(nameof(enabledConnectionTypes));
			}

			_EnabledConnectionTypes = enabledConnectionTypes.ToList();
		}

		/// <inheritdoc cref="IConnectionFilter.LetsPass"/>
		public bool LetsPass(DatabaseConnection connection)
		{
			// Only a connection whose type is in the list passes; an empty list lets nothing pass.
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			return _EnabledConnectionTypes.Contains(connection.ConnectionType);
		}
	}
}
