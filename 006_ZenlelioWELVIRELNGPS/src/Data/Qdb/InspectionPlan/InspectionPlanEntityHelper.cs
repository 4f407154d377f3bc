/*
 * Builds a text description of an inspection plan entity from its children and reads a class-limit
 * interval from a catalog entry. GetDescription groups the children by tolerance and writes, per
 * group, the filtered children's name suffixes followed by the tolerance text. GetClassLimit turns
 * two optional double attributes into an Interval.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{
#nullable disable
    public static class InspectionPlanEntityHelper
    {
        /// <summary>
        /// Catalog attribute keys read by GetClassLimit for the lower and upper class limit.
        /// </summary>
        private const ushort FurtherLowerLimitOfClassKey = 2135;
        private const ushort FurtherUpperLimitOfClassKey = 2136;

        /// <summary>
        /// Gets the description of the specified inspection plan entity.
        /// </summary>
        public static string GetDescription(this IInspectionPlanEntity entity, IInspectionPlanLookupService inspectionPlanLookupService, Filter.Filter filter)
        {
            var builder = new StringBuilder();

            if (entity is not null)
            {
                foreach (var toleranceGroup in inspectionPlanLookupService.GetChildren(entity.Path, true).Select(i => new { Entity = i, i.Path.Name, Tol = i.GetTolerances() }).GroupBy(g => g.Tol))
                {
                    // Groups are separated by one space, never before the first group; within a
                    // group the suffixes are appended with no separator.
                    if (builder.Length > 0)
                    {
                        builder.Append(" ");
                    }

                    foreach (var child in toleranceGroup)
                    {
                        // A null filter lets every child through.
                        if (filter is null || filter.IsDirectMatch(child.Entity))
                        {
                            // Only text after the first dot is kept, so "P.12.3" yields "12.3"; a
                            // name without a dot or starting with one adds nothing.
                            var index = child.Name.IndexOf(".", System.StringComparison.Ordinal);

                            if (index > 0)
                            {
                                builder.Append(child.Name.Substring(index + 1));
                            }
                        }
                    }

                    // An unbounded tolerance adds no text to its group.
                    if (!toleranceGroup.Key.IsUnbounded)
                    {
                        builder.Append(" ").Append(toleranceGroup.Key.ToString(CultureInfo.CurrentCulture));
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the class limit of the catalog entry or null if the entry has none.
        /// </summary>
        public static Interval GetClassLimit(this CatalogEntry entry)
        {
            Interval limit = null;

            if (entry is not null)
            {
                var lowerLimit = entry.GetDoubleAttributeValue(FurtherLowerLimitOfClassKey);
                var upperLimit = entry.GetDoubleAttributeValue(FurtherUpperLimitOfClassKey);

                if (lowerLimit.HasValue || upperLimit.HasValue)
                {
                    // A missing side is left open: only a lower value of 5 gives Interval(5,
                    // double.MaxValue); with neither value the method returns null.
                    limit = new Interval(lowerLimit ?? double.MinValue, upperLimit ?? double.MaxValue);
                }
            }

            return limit;
        }
    }
}
