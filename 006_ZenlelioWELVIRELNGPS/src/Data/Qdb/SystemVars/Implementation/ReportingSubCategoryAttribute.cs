/*
 * An attribute that sets the subcategory of a system variable, either to a predefined subcategory
 * looked up from an enum value or to a custom one built from a key, a name and a priority.
 */
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
    public class ReportingSubCategoryAttribute : CustomSystemVarAttribute
    {
        /// <summary>
        /// GetCategory gives null for an enum value not in its map, and ModifySystemVar then
        /// assigns that null.
        /// </summary>
        public ReportingSubCategoryAttribute(EnumReportingSystemVarSubCategory category)
        {
            Category = ReportingSystemVarSubCategories.GetCategory(category);
        }

        public ReportingSubCategoryAttribute(string key, string name, int priority)
        {
            Category = new SystemVarCategory(key, name, priority);
        }

        public SystemVarCategory Category { get; }

        /// <summary>
        /// callee is only checked for null and not used otherwise.
        /// </summary>
        public override void ModifySystemVar(SystemVar variable, IDynamicCallable callee)
        {
            if (callee == null)
            {
                throw new ArgumentNullException("callee");
            }

            variable.SubCategory = Category;
        }
    }
}
