/*
 * Builds tooltip entries for an element whose primary variable is one of nine measurement system
 * variables. The public CreateTooltipEntries parses the element's primary variable expression into
 * its top-level system variable and argument values. The private overload then resolves a single
 * measurement view by index, a single bound characteristic and the measurement of the element's
 * parent part, and hands them to MeasurementValueTooltipFactory. A lookup that finds no match or
 * more than one match yields null, so the tooltip shrinks instead of failing; any other variable
 * name yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class SystemVarTooltipProvider
	{
		#region const - System Variables

		/// <summary>
		/// These names are compared with SystemVar.Name in three switch statements, and each switch
		/// handles a different subset of them.
		/// </summary>
		private const String SysVarMeasurement = "Qdb.Measurement";
		private const String SysVarMeasurementValue = "Qdb.MeasurementValue";
		private const String SysVarMeasurementValueForFirstCharacteristic = "Qdb.MeasurementValueForFirstCharacteristic";
		private const String SysVarMeasurementDeviation = "Qdb.Measurement.Deviation";
		private const String SysVarMeasurementDeviationForFirstCharacteristic = "Qdb.Measurement.DeviationForFirstCharacteristic";
		private const String SysVarMeasurementExceedance = "Qdb.Measurement.Exceedance";
		private const String SysVarMeasurementExceedanceForFirstCharacteristic = "Qdb.Measurement.ExceedanceForFirstCharacteristic";
		private const String SysVarMeasurementLimitUsage = "Qdb.MeasurementValue.LimitUsage";
		private const String SysVarMeasurementLimitUsageForFirstCharacteristic = "Qdb.MeasurementValue.LimitUsageForFirstCharacteristic";

		#endregion

		public static IEnumerable<ITooltipEntry> CreateTooltipEntries( Element.Element element, IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, ToleranceLimitsConfiguration toleranceLimitsConfiguration )
		{
			// Only an element that implements the writable interface, sits on a page and has a
			// non-empty primary variable gets entries; the page is needed to reach the report's
			// system information in the next step.
			if ( !( element is IWritableSystemVarConnectedElement writableSystemVarConnectedElement ) || ( element.Page == null ) || string.IsNullOrEmpty( writableSystemVarConnectedElement.PrimaryVariable ) )
				return new ITooltipEntry[0];

			// Extracts the outermost system variable of the expression together with its argument
			// values; the first out value is discarded.
			SystemVar systemVar = SystemExpressionEngine.ThreadInstance.ExtractTopLevelSystemVariableWithArguments( writableSystemVarConnectedElement.PrimaryVariable, element.Page.Report.SystemInformation, false, out _, out Object[] arguments );

			// At least one argument is required because GetMeasurementView reads the measurement
			// index from the arguments by position.
			return systemVar != null && arguments.Length > 0
					? CreateTooltipEntries( element, inspectionPlanService, dataBindingService, measurementService, toleranceLimitsConfiguration, systemVar, arguments )
					: new ITooltipEntry[0];
		}

		private static IEnumerable<ITooltipEntry> CreateTooltipEntries( Element.Element element, IInspectionPlanLookupService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService,
			ToleranceLimitsConfiguration toleranceLimitsConfiguration, SystemVar systemVar, IReadOnlyList<Object> arguments )
		{
			List<ITooltipEntry> tooltipEntries = new List<ITooltipEntry>();
			switch ( systemVar.Name )
			{
				case SysVarMeasurement:
				case SysVarMeasurementValue:
				case SysVarMeasurementValueForFirstCharacteristic:
				case SysVarMeasurementDeviation:
				case SysVarMeasurementDeviationForFirstCharacteristic:
				case SysVarMeasurementExceedance:
				case SysVarMeasurementExceedanceForFirstCharacteristic:
				case SysVarMeasurementLimitUsage:
				case SysVarMeasurementLimitUsageForFirstCharacteristic:
					// Null when no index could be read or the index does not select exactly one
					// view; then no entries are added.
					IMeasurementView measurementView = GetMeasurementView( measurementService, element, systemVar, arguments );
					if ( measurementView != null )
					{
						// Stays null for SysVarMeasurement, which GetCharacteristic does not
						// handle.
						IInspectionPlanEntity characteristic = GetCharacteristic( dataBindingService, element, systemVar );
						Guid? partUuid = element.GetParentPartUuid( inspectionPlanService, measurementService );
						GroupedMeasurement measurement = GetMeasurement( measurementView, partUuid );
						// Takes the last value the view holds for the characteristic; it is null
						// when there is no characteristic or the view has no values for it.
						MeasurementValue measurementValue = characteristic != null ? measurementView[characteristic.Uuid].LastOrDefault() : null;

						tooltipEntries.AddRange( MeasurementValueTooltipFactory.CreateValueEntries( inspectionPlanService, toleranceLimitsConfiguration, measurementValue ) );
						// The attribute group may be null and is then left out.
						tooltipEntries.AddIfNotNull( MeasurementValueTooltipFactory.CreateAttributeGroup( element, inspectionPlanService.Configuration, measurement, measurementValue ) );
					}

					break;
			}

			return tooltipEntries;
		}

		/// <summary>
		/// Reads the measurement index from the arguments and returns the view only when the index
		/// matches exactly one view.
		/// </summary>
		private static IMeasurementView GetMeasurementView( IMeasurementService measurementService, IDataBindingSource dataBindingSource, SystemVar systemVar, IReadOnlyList<Object> arguments )
		{
			IMeasurementView view = null;
			Int32? measurementIndex = null;
			switch ( systemVar.Name )
			{
				case SysVarMeasurement:
				case SysVarMeasurementValue:
				case SysVarMeasurementValueForFirstCharacteristic:
				case SysVarMeasurementDeviation:
				case SysVarMeasurementDeviationForFirstCharacteristic:
				case SysVarMeasurementLimitUsage:
				case SysVarMeasurementLimitUsageForFirstCharacteristic:
					// For these names the index is the second argument, so arguments {x, 3} give
					// index 3; with a single argument no index is set and null is returned.
					if ( arguments.Count > 1 )
					{
						measurementIndex = Convert.ToInt16( arguments[1] );
					}

					break;
				// Of the names the caller passes, only the two Exceedance variables get here, and
				// they take the index from the first argument.
				default:
					if ( arguments.Count > 0 )
					{
						// A value outside the Int16 range makes Convert.ToInt16 throw an
						// OverflowException.
						measurementIndex = Convert.ToInt16( arguments[0] );
					}

					break;
			}

			if ( measurementIndex != null )
			{
				IMeasurementViewCollection measurementViews = measurementService.GetMeasurementsByIndex( dataBindingSource, measurementIndex );
				// Zero or several matching views both lead to null, so the tooltip never picks one
				// view out of many.
				if ( measurementViews != null && measurementViews.IsSingle() )
				{
					view = measurementViews.Single();
				}
			}

			return view;
		}

		/// <summary>
		/// Returns the single entity bound to the element for every measurement name except
		/// SysVarMeasurement, or null when the binding yields zero or several entities.
		/// </summary>
		private static IInspectionPlanEntity GetCharacteristic( IDataBindingService dataBindingService, IDataBindingSource dataBindingSource, SystemVar systemVar )
		{
			IInspectionPlanEntity characteristic = null;
			switch ( systemVar.Name )
			{
				case SysVarMeasurementValue:
				case SysVarMeasurementValueForFirstCharacteristic:
				case SysVarMeasurementDeviation:
				case SysVarMeasurementDeviationForFirstCharacteristic:
				case SysVarMeasurementExceedance:
				case SysVarMeasurementExceedanceForFirstCharacteristic:
				case SysVarMeasurementLimitUsage:
				case SysVarMeasurementLimitUsageForFirstCharacteristic:
					IReadOnlyList<IInspectionPlanEntity> entities = dataBindingService.GetEntities( dataBindingSource, false );
					if ( entities.IsSingle() )
					{
						characteristic = entities.First();
					}

					break;
			}

			return characteristic;
		}

		/// <summary>
		/// Returns the measurement belonging to the given part, or null when there is no part or
		/// when zero or several measurements have that part's UUID.
		/// </summary>
		private static GroupedMeasurement GetMeasurement( IMeasurementView view, Guid? partUuid )
		{
			if ( partUuid == null )
			{
				return null;
			}

			GroupedMeasurement[] measurements = view.Measurements.Where( m => m.PartUUID == partUuid.Value ).ToArray();
			return measurements.IsSingle() ? measurements.Single() : null;
		}
	}
}
