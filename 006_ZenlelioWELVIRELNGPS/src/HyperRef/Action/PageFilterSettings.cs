/*
 * Normalises page filter lists of groups, names and keywords and converts them to and from a
 * semicolon-separated string. Every constructor argument and every conversion passes through
 * VerifiedFilter, so the stored arrays are never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
    public class PageFilterSettings
    {
        public PageFilterSettings(string[] pagefilterGroups = null, string[] pagefilterNames = null, string[] pagefilterKeywords = null)
        {
            this.PageFilterGroups = VerifiedFilter(pagefilterGroups);
            this.PageFilterNames = VerifiedFilter(pagefilterNames);
            this.PageFilterKeywords = VerifiedFilter(pagefilterKeywords);
        }

        public string[] PageFilterGroups { get; }

        public string[] PageFilterNames { get; }

        public string[] PageFilterKeywords { get; }

        private static string[] VerifiedFilter(IEnumerable<string> filter)
        {
            // Drops null and whitespace-only entries, trims the rest and removes duplicates
            // case-sensitively after trimming; a null input yields an empty array. For example, "
            // a;;b; a " split on ';' becomes [a, b].
            return filter?.Where(entry => !string.IsNullOrWhiteSpace(entry))
                          .Select(entry => entry.Trim())
                          .Distinct()
                          .ToArray() ?? new string[0];
        }

        public static string FilterToString(IEnumerable<string> filter)
        {
            return string.Join(";", VerifiedFilter(filter));
        }

        public static string[] StringToFilter(string source)
        {
            // An entry that itself contains ';' comes back as several entries after a round trip
            // through FilterToString and this method.
            return VerifiedFilter(source?.Split(';'));
        }
    }
}
