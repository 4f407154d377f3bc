/*
 * Provides category checks and builds one Category from a raw attribute value. The interface
 * extensions read the service's stored selection for a data binding source's selector. They treat
 * an empty selection as matching everything and otherwise compare by Category equality, by color
 * index or by key. GetCategory on a Configuration derives key, display text and color index from
 * the attribute definition, and IsGroupedByTime tells the service when such a category is a time
 * bucket whose color must be shared.
 */
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService
{
    public static class CategorySelectionServiceExtensions
    {
        /// <summary>
        /// Rebuilds the whole map through GetMeasurementCategories for each lookup, and returns
        /// null rather than Category.Undefined when the index has no category.
        /// </summary>
        public static Category GetCategory(this ICategorySelectionService categorySelectionService, SearchCriteriaSelector searchCriteriaSelector, CategoryIndex index)
        {
            if (!categorySelectionService.GetMeasurementCategories(searchCriteriaSelector).TryGetValue(index, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Returns the selected categories for the source's selector, not the list from the
        /// service's own GetAvailableCategories.
        /// </summary>
        public static Category[] GetAvailableCategories(this ICategorySelectionService categorySelectionService, DataBinding.IDataBindingSource dataBindingSource)
        {
            return categorySelectionService.GetSelectedCategories(dataBindingSource.SearchCriteriaSelector);
        }

        public static bool IsSelectedCategory(this ICategorySelectionService categorySelectionService, DataBinding.IDataBindingSource dataBindingSource, Category category)
        {
            if (category == null)
            {
                return false;
            }

            Category[] selectedCategories = categorySelectionService.GetSelectedCategories(dataBindingSource.SearchCriteriaSelector);
            // An empty selection means no filter, so every non-null category counts as selected.
            if (selectedCategories.Length == 0)
            {
                return true;
            }

            return selectedCategories.Contains(category);
        }

        public static bool IsSelectedCategoryIndex(this ICategorySelectionService categorySelectionService, DataBinding.IDataBindingSource dataBindingSource, int categoryIndex)
        {
            Category[] selectedCategories = categorySelectionService.GetSelectedCategories(dataBindingSource.SearchCriteriaSelector);
            if (selectedCategories.Length == 0)
            {
                return true;
            }

            // Matches on color index alone, so any selected category with that index makes the
            // index selected.
            return selectedCategories.FirstOrDefault((Category category) => category.ColorIndex == categoryIndex) != null;
        }

        public static bool IsSelectedCategoryKey(this ICategorySelectionService categorySelectionService, DataBinding.IDataBindingSource dataBindingSource, object categoryKey)
        {
            Category[] selectedCategories = categorySelectionService.GetSelectedCategories(dataBindingSource.SearchCriteriaSelector);
            if (selectedCategories.Length == 0)
            {
                return true;
            }

            // object.Equals lets a null key match a selected category whose key is null.
            return selectedCategories.FirstOrDefault((Category category) => object.Equals(category.Key, categoryKey)) != null;
        }

        /// <summary>
        /// A null value or an undefined attribute gives Category.Undefined; by default the key is
        /// the raw value and the text is its invariant-culture string.
        /// </summary>
        public static Category GetCategory(this Configuration configuration, CatalogCollection catalogs, object attValue, ushort groupByKey, DateTimeRange groupByTimeSpan, int? colorIndex = null)
        {
            if (attValue == null)
            {
                return Category.Undefined;
            }

            AbstractAttributeDefinition definition = configuration.GetDefinition(groupByKey);
            if (definition == null)
            {
                return Category.Undefined;
            }

            string text = Convert.ToString(attValue, CultureInfo.InvariantCulture);
            object key = attValue;
            // A DateTime on a DateTime attribute without a time span keeps its raw key and only
            // gets the long display text. With a span, the key becomes the span's bucket, so all
            // times in one bucket compare equal as keys.
            if (definition is AttributeDefinition attributeDefinition && attValue is DateTime dateTime)
            {
                if (attributeDefinition.Type == AttributeType.DateTime)
                {
                    if (groupByTimeSpan == null)
                    {
                        text = QdbDataProviderHelper.GetDateTimeDisplayString(null, dateTime, Zenlelio.WELVIREL.NGPS.Element.XAxisTextAppearance.LongText);
                    }
                    else
                    {
                        key = groupByTimeSpan.GetCategory(dateTime);
                        text = QdbDataProviderHelper.GetDateTimeDisplayString(groupByTimeSpan, dateTime, Zenlelio.WELVIREL.NGPS.Element.XAxisTextAppearance.LongText);
                    }
                }
            }
            else if (attValue is CatalogEntry catalogEntry)
            {
                text = catalogEntry.GetDescription(configuration.CatalogAttributes);
                key = catalogEntry;
                Catalog catalog = (definition is CatalogAttributeDefinition catalogAttributeDefinition) ? catalogs[catalogAttributeDefinition.Catalog] : null;
                // A supplied color index wins; otherwise the catalog's color for the entry is
                // used, and an entry without one gets 0.
                colorIndex = colorIndex ?? catalog.GetColorIndexForEntry(catalogEntry.Key).GetValueOrDefault();
            }

            // Null gives 0 and a negative index is raised to 0, so -3 becomes 0.
            int finalColorIndex = Math.Max(0, colorIndex ?? 0);
            return new Category(key, text, finalColorIndex);
        }

        /// <summary>
        /// True only for a DateTime value on an attribute defined as DateTime; whether a time span
        /// is set is not checked.
        /// </summary>
        public static bool IsGroupedByTime(Configuration configuration, object attValue, ushort groupByKey)
        {
            if (attValue == null)
            {
                return false;
            }

            if (!(configuration.GetDefinition(groupByKey) is AttributeDefinition attributeDefinition) || !(attValue is DateTime))
            {
                return false;
            }

            return attributeDefinition.Type == AttributeType.DateTime;
        }
    }
}
