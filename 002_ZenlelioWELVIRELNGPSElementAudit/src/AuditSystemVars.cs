/*
 * Registers audit system variables on a report under one shared category. Each variable holds a
 * lambda that runs later with a calling context. The lambda resolves that context to a page and
 * searches the page for audit elements. Build-phase values are reported only when every element
 * that has a current phase agrees on them. Measurement values come from the first
 * AuditTableElement found.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	public static class AuditSystemVars
	{
		public static void PublishSystemVars( Report report )
		{
			var systemVars = new SystemVarCollection( );
			report.SystemInformation.Add( systemVars );

			// All variables share this category. Each display name joins two localized parts with
			// a single space.
			var auditGradeCategory = new SystemVarCategory( "AuditGrade", ResourceHelper.Get( typeof( AuditSystemVars ), "AuditGrade" ) );
			// Each build-phase variable passes only a selector to BuildPhaseValueExtractor. The
			// rules for missing pages, missing phases and disagreeing elements therefore apply the
			// same way to all of them.
			systemVars.Add( new ParameterSystemVar<string>( "Audit.CurrentBuildPhaseName", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.BuildPhaseName ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "Name" ) ) );
			systemVars.Add( new ParameterSystemVar<DateTime?>( "Audit.CurrentBuildPhaseStartTime", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.StartTime ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "StartTime" ) ) );
			systemVars.Add( new ParameterSystemVar<DateTime?>( "Audit.CurrentBuildPhaseEndTime", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.AdjustedEndTime ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "EndTime" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildPhaseDesiredStartGrade", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.DesiredStartGrade ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "DesiredStartGrade" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildPhaseDesiredEndGrade", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.DesiredEndGrade ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "DesiredEndGrade" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildStartYellowStatus", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.StartYellowStatus ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "StartYellowStatus" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildEndYellowStatus", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.EndYellowStatus ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "EndYellowStatus" ) ) );
			systemVars.Add( new ParameterSystemVar<int?>( "Audit.CurrentBuildPhaseNegativeRangeOutlierCount", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.NegativeRangeOutlierCount ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "NegativeRangeOutlierCount" ) ) );
			systemVars.Add( new ParameterSystemVar<int?>( "Audit.CurrentBuildPhaseRedRangeOutlierCount", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.RedRangeOutlierCount ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "RedRangeOutlierCount" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildPhaseYellowRange", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.YellowRange ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "YellowRange" ) ) );
			systemVars.Add( new ParameterSystemVar<double?>( "Audit.CurrentBuildPhaseOutlierFactor", ( v, c ) => BuildPhaseValueExtractor( c, phase => phase.OutlierFactor ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentBuildPhase" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "OutlierFactor" ) ) );

			systemVars.Add( new ParameterSystemVar<string>( "Audit.CurrentMeasurementTime", ( v, c ) =>
			{
				var page = CallingContextHelper.ExtractPage( c );
				if( page == null )
					return null;

				// Only the first table element is used. If its time is null, the result is null
				// even when a later table has a time. The date is formatted with
				// ToShortDateString, so the text depends on the current culture.
				return ElementFinder.FindAll<AuditTableElement>( page, true ).Select( elem => elem.CurrentMeasurementTime?.ToShortDateString( ) ).FirstOrDefault( );
			}, auditGradeCategory, ResourceHelper.Get(typeof( AuditSystemVars ), "CurrentMeasurement") + " " + ResourceHelper.Get(typeof( AuditSystemVars ), "Time") ) );
			// The number is the attribute key handed to the first table element's
			// GetCurrentMeasurementAttribute.
			systemVars.Add( new ParameterSystemVar<string>( "Audit.CurrentVersion", ( v, c ) => GetCurrentAuditAttribute( c, 6 ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentMeasurement" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "BatchNumber" ) ) );
			systemVars.Add( new ParameterSystemVar<string>( "Audit.CurrentCarNumber", ( v, c ) => GetCurrentAuditAttribute( c, 16 ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentMeasurement" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "ProductionNumber" ) ) );
			systemVars.Add( new ParameterSystemVar<string>( "Audit.CurrentContract", ( v, c ) => GetCurrentAuditAttribute( c, 53 ), auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentMeasurement" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "Contract" ) ) );
			systemVars.Add( new ParameterSystemVar<int?>( "Audit.CurrentMeasurementIndex", ( v, c ) =>
			{
				var page = CallingContextHelper.ExtractPage( c );
				if( page == null )
					return null;

				// Any negative index becomes null. For example, -1 gives null and 0 gives 0. If
				// the page has no table element, the result is also null.
				return ElementFinder.FindAll<AuditTableElement>( page, true ).Select( elem => elem.AuditDataIndex <= -1 ? null : (int?)elem.AuditDataIndex ).FirstOrDefault( );
			}, auditGradeCategory, ResourceHelper.Get( typeof( AuditSystemVars ), "CurrentMeasurement" ) + " " + ResourceHelper.Get( typeof( AuditSystemVars ), "Index" ) ) );
		}

		/// <summary>
		/// Returns null when the context has no page or the page has no AuditTableElement.
		/// Otherwise it returns the first table's attribute for the key, which may itself be null.
		/// </summary>
		private static string GetCurrentAuditAttribute( CallingContext c, ushort key )
		{
			var page = CallingContextHelper.ExtractPage( c );
			if( page == null )
				return null;

			return ElementFinder.FindAll<AuditTableElement>( page, true ).Select( elem => elem.GetCurrentMeasurementAttribute( key ) ).FirstOrDefault( );
		}

		/// <summary>
		/// Returns default(T) when there is no page, when no element has a current phase, or when
		/// the selected values differ. For example, phases giving 2.0 and 2.0 return 2.0, while 2.0
		/// and 3.0 return null. default(T) doubles as "not yet set." So a null that comes before a
		/// real value is skipped, but a null that comes after one counts as a disagreement.
		/// </summary>
		private static T BuildPhaseValueExtractor<T>( CallingContext c, Func<AuditBuildPhase, T> selector )
		{
			var page = CallingContextHelper.ExtractPage( c );
			if( page == null )
				return default( T );

			var value = default( T );
			// Only elements with a current build phase are kept. Elements of any other type, and
			// audit elements whose phase is null, drop out before the selector runs.
			foreach( var currentBuildPhaseValue in ElementFinder.FindAll<Element>( page, true ).Select( GetCurrentBuildPhase ).FilterNull( ).Select( selector ) )
			{
				if( Equals( value, default( T ) ) )
					value = currentBuildPhaseValue;

				else if( !Equals( value, currentBuildPhaseValue ) )
				{
					// Once two values differ, no later value can restore agreement. The loop
					// therefore stops with the default result.
					value = default( T );
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// A patchwork element contributes only the first of its CurrentBuildPhases, and a table
		/// element contributes its single CurrentBuildPhase. Every other element gives null, which
		/// the caller filters out.
		/// </summary>
		private static AuditBuildPhase GetCurrentBuildPhase( Element elem )
		{
			AuditBuildPhase currentBuildPhase = null;

			if( elem is AuditPatchWorkElement )
				currentBuildPhase = ( (AuditPatchWorkElement)elem ).CurrentBuildPhases.FirstOrDefault( );

			else if( elem is AuditTableElement )
				currentBuildPhase = ( (AuditTableElement)elem ).CurrentBuildPhase;
			return currentBuildPhase;
		}
	}
}
