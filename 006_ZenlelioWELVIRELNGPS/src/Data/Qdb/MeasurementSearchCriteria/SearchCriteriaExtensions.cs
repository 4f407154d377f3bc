/*
 * Builds measurement filter attributes from a search-criteria description, first looking up the
 * time of the newest measurement when the description asks for it.
 * CreateMeasurementFilterAttributes passes that time, possibly null, together with the model to
 * ToMeasurementSearchCriteria.
 */
using System;
using System.Linq;

using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public static class SearchCriteriaExtensions
    {
        public static MeasurementFilterAttributes CreateMeasurementFilterAttributes(this ISearchCriteriaDescription searchCriteria, AbstractInspectionPlanModel model, MeasurementHandler measurementHandler, Guid[] parts = null)
        {
            if (measurementHandler == null || model == null)
                return null;

            DateTime? dateTime = GetLastMeasurementSearchCriteriaDate(searchCriteria, measurementHandler, parts);
            return searchCriteria.ToMeasurementSearchCriteria(model, dateTime);
        }

        public static DateTime? GetLastMeasurementSearchCriteriaDate(this ISearchCriteriaDescription searchCriteria, MeasurementHandler measurementHandler, Guid[] parts = null)
        {
            // Returns null unless NeedLastMeasurementTime is exactly true; a missing
            // RequestLastMeasurementSearchCriteria counts as false.
            if (measurementHandler == null || (searchCriteria == null || searchCriteria.RequestLastMeasurementSearchCriteria?.NeedLastMeasurementTime != true))
                return null;

            // Asks for a single measurement ordered descending, so the one returned is the first
            // in that order.
            MeasurementFilterAttributes measurementFilterAttributes = new MeasurementFilterAttributes
            {
                LimitResult = 1,
                OrderBy = new Order[] { new Order(4, OrderDirection.Desc, Entity.Measurement) }
            };

            // An empty parts array adds no part filter, the same as null.
            if (parts != null && parts.Length > 0)
                measurementFilterAttributes.PartUuids = parts;

            // LastOrDefault yields null on an empty result, so the time is then null too.
            return measurementHandler(measurementFilterAttributes, false).LastOrDefault()?.Time;
        }
    }
}
