/*
 * Turns an inspection plan attribute definition into a legacy data-provider system variable whose
 * value, when evaluated, is fetched through SharedSystemVarsOperations for that attribute's key.
 * CreateVariableForInspectionPlanAttribute derives the variable name from the optional prefix and
 * the key. It then picks a string, date, integer or double conversion from the definition's
 * attribute type and wraps the result with ParameterSystemVarBuilder. Every variable built this
 * way routes evaluation back into GetSystemVariable, which forwards the services held by this
 * instance. The variables therefore keep the creator and its services reachable.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
    internal class InspectionPlanAttributeSystemVarCreator
    {
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly ISearchCriteriaManager _SearchCriteriaManager;
        private readonly ISettingsService _SettingsService;
        private readonly IInstanceResolver _InstanceResolver;

        /// <summary>
        /// Every dependency is mandatory. They are only stored here and are first used when a
        /// created variable is evaluated.
        /// </summary>
        public InspectionPlanAttributeSystemVarCreator( IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, ISettingsService settingsService, IInstanceResolver instanceResolver )
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException( nameof( inspectionPlanService ) );
            _SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException( nameof( searchCriteriaManager ) );
            _SettingsService = settingsService ?? throw new ArgumentNullException( nameof( settingsService ) );
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException( nameof( instanceResolver ) );
        }

        /// <summary>
        /// This is the single evaluation path for all variables from this creator. The remaining
        /// fixed arguments are the same for every attribute type, so the type only changes the
        /// conversion applied to what this returns.
        /// </summary>
        private object GetSystemVariable( SystemVar var, CallingContext context, [I18NDescription( "Qdb.AttributeKey.Parameter", typeof( DataProvider ) )] int? key )
        {
            return SharedSystemVarsOperations.GetSystemVariable( _InspectionPlanService, _SearchCriteriaManager, _SettingsService, _InstanceResolver, var, context, key, 0, null, null, false );
        }

        public SystemVar CreateVariableForInspectionPlanAttribute( AbstractAttributeDefinition attributeDefinition, params string[] prefix )
        {
            var key = attributeDefinition.Key;

            #region create name
            // For example, prefix {"Qdb","Part"} with key 1001 gives "Qdb.Part.1001", and a null
            // or empty prefix gives just "1001". Prefix parts are joined as they are, so {"A",""}
            // gives "A..1001".
            string finalName;
            if ( prefix != null && prefix.Length > 0 )
            {
                finalName = string.Format( "{0}.{1}", string.Join( ".", prefix ), key );
            }
            else
            {
                finalName = key.ToString();
            }
            #endregion create name

            // Only a concrete AttributeDefinition is inspected for its Type. Any other
            // AbstractAttributeDefinition falls through to the string variable at the end.
            if ( attributeDefinition is AttributeDefinition attrDef )
            {
                // Each case builds the same kind of variable and differs only in the conversion
                // applied to the raw value. The lambdas capture key, so each variable always
                // queries its own attribute.
                switch ( attrDef.Type )
                {
                    case AttributeType.String:
                        return ParameterSystemVarBuilder.Build( new DataProviderSystemVar( finalName, ReportingSystemVarCategories.DataProvider, attributeDefinition.Description ) { IsLegacySystemVar = true },
                                                            ( v, c ) => v.ToString( c, ( variable, context ) => GetSystemVariable( variable, context, key ) ) );

                    case AttributeType.Date:
                        return ParameterSystemVarBuilder.Build( new DataProviderSystemVar( finalName, ReportingSystemVarCategories.DataProvider, attributeDefinition.Description ) { IsLegacySystemVar = true },
                                                            ( v, c ) => v.ToDateTime( c, ( variable, context ) => GetSystemVariable( variable, context, key ) ) );

                    case AttributeType.Integer:
                        return ParameterSystemVarBuilder.Build( new DataProviderSystemVar( finalName, ReportingSystemVarCategories.DataProvider, attributeDefinition.Description ) { IsLegacySystemVar = true },
                                                            ( v, c ) => v.ToInteger( c, ( variable, context ) => GetSystemVariable( variable, context, key ) ) );

                    case AttributeType.Double:
                        return ParameterSystemVarBuilder.Build( new DataProviderSystemVar( finalName, ReportingSystemVarCategories.DataProvider, attributeDefinition.Description ) { IsLegacySystemVar = true },
                                                            ( v, c ) => v.ToDouble( c, ( variable, context ) => GetSystemVariable( variable, context, key ) ) );

                    // An unknown attribute type is rejected when the variable is created, not
                    // later during evaluation.
                    default:
                        throw new NotSupportedException( $"attribute type '{attrDef.Type}' isn't supported" );
                }
            }

            // Fallback for definitions that are not AttributeDefinition: the value is exposed as
            // text, like the String case.
            return ParameterSystemVarBuilder.Build( new DataProviderSystemVar( finalName, ReportingSystemVarCategories.DataProvider, attributeDefinition.Description ) { IsLegacySystemVar = true },
                                                                              ( v, c ) => v.ToString( c, ( variable, context ) => GetSystemVariable( variable, context, key ) ) );
        }
    }
}
