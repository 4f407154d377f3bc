/*
 * An attribute that sets the category of a system variable, either to a predefined category looked
 * up from an enum value or to a custom category built from a key, a name and a priority.
 */
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
    public class ReportingCategoryAttribute : CustomSystemVarAttribute
    {
        /// <summary>
        /// GetCategory gives null for an enum value not in its map, and that null is then assigned
        /// as the category.
        /// </summary>
        public ReportingCategoryAttribute(EnumReportingSystemVarCategory category)
        {
            Category = ReportingSystemVarCategories.GetCategory(category);
        }

        public ReportingCategoryAttribute(string key, string name, int priority)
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

            variable.Category = Category;
        }
    }
}
