using System;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// Extension methods for filter operation
	/// </summary>
	public static class OperationExtensions
	{
		/// <summary>
		/// Converts the uiOperation filter enum to the PiWeb API enum.
		/// </summary>
		/// <param name="operation">The uiOperation filter enum.</param>
		/// <returns>PiWeb API enum equivalent</returns>
		public static Rest.Operation ConvertToOperation(this Operation operation)
		{
			switch (operation)
			{
				case Operation.Equal:
					return Rest.Operation.Equal;
				case Operation.NotEqual:
					return Rest.Operation.NotEqual;
				case Operation.GreaterThan:
				// After and Before are date forms of the comparisons and map onto GreaterThan and
				// LessThan, so converting back yields GreaterThan or LessThan, not the original.
				case Operation.After:
					return Rest.Operation.GreaterThan;
				case Operation.LessThan:
				case Operation.Before:
					return Rest.Operation.LessThan;
				case Operation.GreaterThanOrEqual:
					return Rest.Operation.GreaterThanOrEqual;
				case Operation.LessThanOrEqual:
					return Rest.Operation.LessThanOrEqual;
				case Operation.In:
					return Rest.Operation.In;
				case Operation.NotIn:
					return Rest.Operation.NotIn;
				case Operation.Like:
					return Rest.Operation.Like;
				// Any operator without an API equivalent, including IsEmpty and IsNotEmpty, falls
				// back to Equal; those two travel separately through ConvertToSpecialOperation.
				default:
					return Rest.Operation.Equal;
			}
		}

		/// <summary>
		/// Converts the PiWeb API enum to the uiOperation filter enum.
		/// </summary>
		/// <param name="operation">The PiWeb API enum.</param>
		/// <param name="specialOperation">The special uiOperation</param>
		/// <returns>uiOperation filter enum equivalent</returns>
		public static Operation ConvertToOperation(this Rest.Operation operation, DataService.Rest.SpecialOperation specialOperation)
		{
			// A special operation takes precedence over the plain operator, which is then ignored.
			switch (specialOperation)
			{
				case DataService.Rest.SpecialOperation.None:
					return operation.ConvertToOperation();
				case DataService.Rest.SpecialOperation.IsEmpty:
					return Operation.IsEmpty;
				case DataService.Rest.SpecialOperation.IsNotEmpty:
					return Operation.IsNotEmpty;
				default:
					// Unknown special operations throw, unlike unknown plain operators, which fall
					// back to Equal.
					throw new ArgumentOutOfRangeException(nameof(specialOperation));
			}
		}

		/// <summary>
		/// Converts the PiWeb API enum to the uiOperation filter enum.
		/// </summary>
		/// <param name="operation">The PiWeb API enum.</param>
		/// <returns>uiOperation filter enum equivalent</returns>
		private static Operation ConvertToOperation(this Rest.Operation operation)
		{
			switch (operation)
			{
				case Rest.Operation.Equal:
					return Operation.Equal;
				case Rest.Operation.NotEqual:
					return Operation.NotEqual;
				case Rest.Operation.GreaterThan:
					return Operation.GreaterThan;
				case Rest.Operation.LessThan:
					return Operation.LessThan;
				case Rest.Operation.GreaterThanOrEqual:
					return Operation.GreaterThanOrEqual;
				case Rest.Operation.LessThanOrEqual:
					return Operation.LessThanOrEqual;
				case Rest.Operation.In:
					return Operation.In;
				case Rest.Operation.NotIn:
					return Operation.NotIn;
				case Rest.Operation.Like:
					return Operation.Like;
				// Unknown API operators fall back to Equal rather than throwing.
				default:
					return Operation.Equal;
			}
		}

		/// <summary>
		/// Converts the uiOperation filter enum to the PiWeb API enum.
		/// </summary>
		/// <param name="operation">The uiOperation filter enum.</param>
		public static DataService.Rest.SpecialOperation ConvertToSpecialOperation(this Operation operation)
		{
			switch (operation)
			{
				case Operation.IsEmpty:
					return DataService.Rest.SpecialOperation.IsEmpty;
				case Operation.IsNotEmpty:
					return DataService.Rest.SpecialOperation.IsNotEmpty;
				default:
					return DataService.Rest.SpecialOperation.None;
			}
		}

		/// <summary>
		/// Determines whether the specified uiOperation is a special uiOperation.
		/// </summary>
		/// <param name="operation">The uiOperation.</param>
		/// <returns>
		///   <c>true</c> if the specified uiOperation is a special uiOperation; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSpecialOperation(this Operation operation)
		{
			// Only IsEmpty and IsNotEmpty count as special, since every other operator converts to
			// None.
			return operation.ConvertToSpecialOperation() != DataService.Rest.SpecialOperation.None;
		}
	}
}
