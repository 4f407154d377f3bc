/*
 * An attribute that attaches a measurement data type hint to a system variable by keeping it in a
 * SystemVarReportHintsContainer in the variable's Tag, where
 * ReportSystemVarHelper.GetMeasurementDataType reads it back.
 */
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
    public class ReportHintAttribute : CustomSystemVarAttribute
    {
        public ReportHintAttribute(SystemVarMeasurementDataType measurementDataType)
        {
            MeasurementDataType = measurementDataType;
        }

        public SystemVarMeasurementDataType MeasurementDataType { get; set; }

        /// <summary>
        /// Reuses a container already in Tag. Any other object in Tag is replaced and lost, and
        /// callee is not used.
        /// </summary>
        public override void ModifySystemVar(SystemVar variable, IDynamicCallable callee)
        {
            SystemVarReportHintsContainer c = variable.Tag as SystemVarReportHintsContainer;
            if (c == null)
            {
                c = new SystemVarReportHintsContainer();
                variable.Tag = c;
            }

            c.MeasurementDataType = MeasurementDataType;
        }
    }
}
