/*
 * Exposes two report system variables that give how far a measured value exceeds the active
 * tolerance limits of its entity: one over all characteristics, one limited to the first
 * characteristic. Each public call pulls the element and the system-variable data provider out of
 * the calling context and passes them to ComputeValue. ComputeValue leaves the lookup of
 * measurement values to MeasurementValueHelper and supplies GetExceedance as the step that turns a
 * raw value into the result. The tolerance-limit configuration is read from the settings service
 * each time a value is converted. The description methods build the displayed titles from
 * localized resources.
 */
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    #region using

    using System;

    using Zenlelio.WELVIREL.NGPS.Element;
    using Zenlelio.WELVIREL.NGPS.SystemVariables;
    using Zenlelio.WELVIREL.PiWeb.Common.Components;

    #endregion using

    [ReportingCategory( EnumReportingSystemVarCategory.DataProvider )]
    [ReportingSubCategory( EnumReportingSystemVarSubCategory.MeasurementValue )]
    [OrderPriority( 3000 )]
    [ReportHint( SystemVarMeasurementDataType.MeasurementValues )]
    [TextsFromResource]
    public class ExceedanceSystemVars
    {
        /// <summary>
        /// Each registered expression name is shared by two overloads, so changing a constant
        /// renames both the indexed and the index-less form.
        /// </summary>
        public const string ExceedanceName = "Qdb.Measurement.Exceedance";
        public const string ExceedanceForFirstCharacteristicName = "Qdb.Measurement.ExceedanceForFirstCharacteristic";

        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService.IMeasurementService _MeasurementService;
        private readonly ISettingsService _SettingsService;
        private readonly IInstanceResolver _InstanceResolver;

        /// <summary>
        /// All four dependencies are required, so a null argument fails here at construction
        /// instead of at the first evaluation.
        /// </summary>
        public ExceedanceSystemVars( IInspectionPlanService inspectionPlanService, Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService.IMeasurementService measurementService, ISettingsService settingsService, IInstanceResolver instanceResolver )
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( "inspectionPlanService" );
            _MeasurementService = measurementService ?? throw new ArgumentNullException( "measurementService" );
            _SettingsService = settingsService ?? throw new ArgumentNullException( "settingsService" );
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException( nameof( instanceResolver ) );
        }

        /// <summary>
        /// The indexed overload, flagged as the default. It leaves the meaning and range checking
        /// of index entirely to MeasurementValueHelper.
        /// </summary>
        [SysVarName( ExceedanceName ), DescriptionMethod( nameof( CreateDescription ) ), DefaultOverload]
        public object Exceedance( CallingContext context, [DefValue( -1 )] int? index )
        {
            var element = context.ExtractElement();
            var systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider( _InstanceResolver, context );
            return ComputeValue( element, systemVarDataProvider, index, false );
        }

        /// <summary>
        /// The index-less form forwards null rather than the declared default of -1, so the helper
        /// receives a null index.
        /// </summary>
        [SysVarName( ExceedanceName ), DescriptionMethod( nameof( CreateDescription ) )]
        public object Exceedance( CallingContext context )
        {
            return Exceedance( context, null );
        }

        /// <summary>
        /// Follows the same flow as Exceedance but passes true, so the helper only considers the
        /// element's first characteristic.
        /// </summary>
        [SysVarName( ExceedanceForFirstCharacteristicName ), DescriptionMethod( nameof( CreateDescriptionForFirstCharacteristic ) ), DefaultOverload]
        public object ExceedanceForFirstCharacteristic( CallingContext context, [DefValue( -1 )] int? index )
        {
            var element = context.ExtractElement();
            var systemVarDataProvider = CallingContextHelper.ExtractSystemVarDataProvider( _InstanceResolver, context );
            return ComputeValue( element, systemVarDataProvider, index, true );
        }

        [SysVarName( ExceedanceForFirstCharacteristicName ), DescriptionMethod( nameof( CreateDescriptionForFirstCharacteristic ) )]
        public object ExceedanceForFirstCharacteristic( CallingContext context )
        {
            return ExceedanceForFirstCharacteristic( context, null );
        }

        /// <summary>
        /// A missing data provider yields null instead of an exception, so the variable's value is
        /// null when the context offers no measurement source.
        /// </summary>
        private object ComputeValue( Element element, ISystemVarDataProvider systemVarDataProvider, int? index, bool restrictToFirstCharacteristic )
        {
            if ( systemVarDataProvider == null )
            {
                return null;
            }
            // The lambda reads ToleranceLimitsConfiguration on every invocation. A settings change
            // therefore applies to the next converted value without rebuilding this object.
            return MeasurementValueHelper.GetMeasurementValueAttribute( _InspectionPlanService, _MeasurementService, element, systemVarDataProvider, restrictToFirstCharacteristic, index, 1, null, ( value, entity ) =>
                {
                    return GetExceedance( value, entity, _SettingsService.ToleranceLimitsConfiguration );
                } );
        }

        /// <summary>
        /// Only doubles get a result. A double such as 10.5 is checked against the entity's Active
        /// tolerance limits through GetLimitExceedance. A boxed int, a string or null fails the
        /// pattern match and returns null.
        /// </summary>
        [DoNotGenerateSystemVariable]
        private static object GetExceedance( object value, IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration )
        {
            if ( value is double doubleValue )
            {
                return entity.GetLimitExceedance( doubleValue, Common.WellKnownToleranceLimits.Active, limitsConfiguration );
            }

            return null;
        }

        #region DescriptionMethod

        /// <summary>
        /// Both description methods ignore the context and the arguments, so every call gets the
        /// same title.
        /// </summary>
        [DoNotGenerateSystemVariable]
        public string CreateDescription( FreeCallContext context, object[] arguments )
        {
            return ResourceHelper.Get<ExceedanceSystemVars>( "Exceedance.Title" );
        }

        [DoNotGenerateSystemVariable]
        public string CreateDescriptionForFirstCharacteristic( FreeCallContext context, object[] arguments )
        {
            // Appends the suffix from MeasurementValueAttributeSystemVars' resources in
            // parentheses. For example, title T and suffix S give "T (S)".
            return ResourceHelper.Get<ExceedanceSystemVars>( "Exceedance.Title" ) + " (" + ResourceHelper.Get<MeasurementValueAttributeSystemVars>( "ForFirstCharacteristic" ) + ")";
        }

        #endregion
    }
}
