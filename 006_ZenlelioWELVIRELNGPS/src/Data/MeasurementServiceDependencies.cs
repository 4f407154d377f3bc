/*
 * Maps a data binding service and a selection delegate onto IMeasurementServiceDependencies,
 * turning bound entities into their UUIDs. Both are required at construction. The filtering and
 * projection of the binding results run only when a caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	/// <summary>
	/// Gives the measurement service the bound entities of elements and the measurements selected
	/// by the user, without handing it the services themselves.
	/// </summary>
	public class MeasurementServiceDependencies : IMeasurementServiceDependencies
	{
		#region Constructors

		public MeasurementServiceDependencies(IDataBindingService dataBindingService, Func<Guid[]> currentMeasurementUuidsHandler)
		{
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			_CurrentMeasurementUuidsHandler = currentMeasurementUuidsHandler ?? throw new ArgumentNullException(nameof(currentMeasurementUuidsHandler));
		}

		#endregion Constructors

		#region Public Methods

		public IEnumerable<Guid> GetDataBindingParts(IDataBindingSource dataBindingSource)
		{
			// Null entities are skipped before their Uuid is read, so a gap in the parent parts
			// does not throw.
			return _DataBindingService.GetParentParts(dataBindingSource).Where(entity => entity != null).Select(entity => entity.Uuid);
		}

		/// <summary>
		/// The measurements currently selected; none while no selection exists.
		/// </summary>
		public IEnumerable<Guid> GetCurrentMeasurementUuids()
		{
			// The handler is called on each request, so the result follows the selection at that
			// moment. A null array becomes an empty sequence.
			return _CurrentMeasurementUuidsHandler() ?? Enumerable.Empty<Guid>();
		}

		public IEnumerable<Guid> GetDataBindingCharacteristics(IDataBindingSource dataBindingSource)
		{
			// Null entries and entities that are not characteristics are dropped, so only
			// characteristic UUIDs reach the measurement service.
			return _DataBindingService.GetEntities(dataBindingSource, false).Where(entity => entity != null && entity.IsCharacteristic()).Select(entity => entity.Uuid);
		}

		#endregion Public Methods

		#region Internals

		private readonly IDataBindingService _DataBindingService;
		private readonly Func<Guid[]> _CurrentMeasurementUuidsHandler;

		#endregion Internals
	}
}
