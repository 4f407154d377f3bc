using System;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
    /// <summary>
    /// Used to aggregate multiple instances of <see cref="IConnectionFilter"/> to one filter.
    /// </summary>
    public class CompositeConnectionFilter : IConnectionFilter
    {
        /// <summary>
        /// Both filters are required and fixed at construction; nesting composites combines more
        /// than two.
        /// </summary>
        private readonly IConnectionFilter _Filter1;
        private readonly IConnectionFilter _Filter2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeConnectionFilter"/> class.
        /// </summary>
        /// <param name="filter1">First filter to be combined.</param>
        /// <param name="filter2">Second filter to be combined.</param>
        public CompositeConnectionFilter(IConnectionFilter filter1, IConnectionFilter filter2)
        {
            _Filter1 = filter1 ?? throw new ArgumentNullException(nameof(filter1));
            _Filter2 = filter2 ?? throw new ArgumentNullException(nameof(filter2));
        }

        /// <inheritdoc />
        public bool LetsPass(DatabaseConnection connection)
        {
            // A null connection is rejected here before it reaches either filter.
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            // Both filters must let the connection pass; the second is not asked when the first
            // rejects it.
            return _Filter1.LetsPass(connection) && _Filter2.LetsPass(connection);
        }
    }
}
