/*
 * Extension methods that turn an InspectionPlanEntityComparer's Mode into a localized display name
 * and into normal, hot and disabled icons. Each getter maps Alphabetical and Attribute to their
 * own resource, and any other mode to the grouped alphabetical one. GetName also appends a
 * localized "Default" suffix when the comparer matches the default comparer, which the private
 * IsDefault resolves from the optional service. Icons come from static fields: bitmaps are taken
 * when the type initializes, while hot icons are converted to ImageSource lazily on first request.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{

    public static class InspectionPlanEntityComparerExtensions
    {
        /// <summary>
        /// When both the service and its DefaultInspectionPlanComparer are non-null, that comparer
        /// replaces InspectionPlanEntityComparer.Default as the value compared against; otherwise
        /// the static default decides.
        /// </summary>
        private static bool IsDefault(this InspectionPlanEntityComparer comparer, IInspectionPlanService? inspectionPlanService)
        {
            var isDefault = comparer == InspectionPlanEntityComparer.Default;

            if (inspectionPlanService?.DefaultInspectionPlanComparer != null)
            {
                isDefault = comparer == inspectionPlanService.DefaultInspectionPlanComparer;
            }

            return isDefault;
        }

        public static string GetName(this InspectionPlanEntityComparer comparer, IInspectionPlanService? inspectionPlanService, string? attributeName = null)
        {
            var builder = new StringBuilder();

            switch (comparer.Mode)
            {
                case CompareMode.Alphabetical:
                    builder.Append(ResourceHelper.Get(typeof(QdbDataProviderHelper), "LogicalSorting"));
                    break;

                case CompareMode.Attribute:
                    // A null or empty attribute name gives the generic default text; otherwise the
                    // name is formatted into the characteristic-number sorting string.
                    builder.Append(string.IsNullOrEmpty(attributeName) ? ResourceHelper.Get(typeof(QdbDataProviderHelper), "CharacteristicNumberSorting_Default") : ResourceHelper.Format(typeof(QdbDataProviderHelper), "CharacteristicNumberSorting", attributeName));
                    break;

                default:
                    // Every mode other than Alphabetical and Attribute is named as grouped logical
                    // sorting, matching the fallback arm of the icon getters.
                    builder.Append(ResourceHelper.Get(typeof(QdbDataProviderHelper), "GroupedLogicalSorting"));
                    break;
            }

            if (comparer.IsDefault(inspectionPlanService))
            {
                builder.Append(" ");
                builder.Append(ResourceHelper.Get(typeof(QdbDataProviderHelper), "Default"));
            }

            return builder.ToString();
        }

        public static Bitmap GetIcon(this InspectionPlanEntityComparer comparer)
        {
            return comparer.Mode switch
            {
                CompareMode.Alphabetical => SortAlphabeticalImage,
                CompareMode.Attribute => SortByNumberImage,
                _ => SortAlphabeticalAndGroupImage,
            };
        }

        public static ImageSource GetHotIcon(this InspectionPlanEntityComparer comparer)
        {
            return comparer.Mode switch
            {
                CompareMode.Alphabetical => SortAlphabeticalImageHot.Value,
                CompareMode.Attribute => SortByNumberImageHot.Value,
                _ => SortAlphabeticalAndGroupImageHot.Value,
            };
        }

        public static Bitmap GetDisabledIcon(this InspectionPlanEntityComparer comparer)
        {
            return comparer.Mode switch
            {
                CompareMode.Alphabetical => SortAlphabeticalImageDisabled,
                CompareMode.Attribute => SortByNumberImageDisabled,
                _ => SortAlphabeticalAndGroupImageDisabled,
            };
        }

        private static readonly Bitmap SortAlphabeticalImage = Icons16.sort_az;
        private static readonly Bitmap SortAlphabeticalAndGroupImage = Icons16.sort_az_grouped;
        private static readonly Bitmap SortByNumberImage = Icons16.sort_number;
        /// <summary>
        /// Lazy defers the ImageHelper conversion until the hot icon is first asked for and then
        /// reuses the same ImageSource; with this constructor, Lazy also lets only one thread run
        /// the factory.
        /// </summary>
        private static readonly Lazy<ImageSource> SortAlphabeticalImageHot = new(() => ImageHelper.ConvertImage(Icons16.sort_az_hot, true));
        private static readonly Lazy<ImageSource> SortAlphabeticalAndGroupImageHot = new(() => ImageHelper.ConvertImage(Icons16.sort_az_grouped_hot, true));
        private static readonly Lazy<ImageSource> SortByNumberImageHot = new(() => ImageHelper.ConvertImage(Icons16.sort_number_hot, true));

        private static readonly Bitmap SortAlphabeticalImageDisabled = Icons16.sort_az_disabled;
        private static readonly Bitmap SortAlphabeticalAndGroupImageDisabled = Icons16.sort_az_grouped_disabled;
        private static readonly Bitmap SortByNumberImageDisabled = Icons16.sort_number_disabled;
    }
}
