/*
 * Converts a SearchCriterion to and from SearchCriteriaFavoriteContext. The context keeps the base
 * criteria, the layer list and the AMS descriptions keyed by layer ID.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public static class SearchCriterionMappingExtensions
    {
        public static SearchCriteriaFavoriteContext ToPageContext(this SearchCriterion searchCriterion)
        {
            return new SearchCriteriaFavoriteContext
            {
                CommonSearchCriteria = searchCriterion.BaseSearchCriteriaDescription,
                AmsLayers = new AmsLayerCollection(searchCriterion.AmsLayers),
                AmsSearchCriterias = searchCriterion.AmsSearchCriteria.ToDictionary(kvp => kvp.Key.ID, kvp => kvp.Value)
            };
        }

        public static SearchCriterion ToSearchCriterion(this SearchCriteriaFavoriteContext searchCriteriaFavoriteContext)
        {
            // SetAmsLayers first creates a default entry for each layer. The loop then replaces
            // each one with the stored description, which throws InvalidOperationException if its
            // PageCriteria is not the context's CommonSearchCriteria.
            var searchCriterion = new SearchCriterion(searchCriteriaFavoriteContext.CommonSearchCriteria);
            searchCriterion.SetAmsLayers(searchCriteriaFavoriteContext.AmsLayers);
            foreach (var amsLayer in searchCriteriaFavoriteContext.AmsLayers)
            {
                searchCriterion.SetAmsSearchCriteriaDescription(amsLayer,
                    searchCriteriaFavoriteContext.AmsSearchCriterias[amsLayer.ID]);
            }

            return searchCriterion;
        }
    }
}
