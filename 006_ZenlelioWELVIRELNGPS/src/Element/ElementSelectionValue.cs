/*
 * Describes one selectable entry: a category, a key, display text, an optional image and sort key,
 * and the elements the entry stands for. Two entries are equal when both category and key match.
 * Entries that have a SortKey sort first, by that number, and the rest follow, ordered by their
 * Text.
 */
using System;
using System.Drawing;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class ElementSelectionValue : IComparable
    {
        public ElementSelectionValue(string category, object key, string text, Element[] elements, Image image = null, int? sortKey = null)
        {
            Category = category;
            Key = key;
            Text = text;
            Elements = elements;
            Image = image;
            SortKey = sortKey;
        }

        public string Category { get; private set; }

        public object Key { get; private set; }

        public string Text { get; private set; }

        public Image Image { get; private set; }

        public int? SortKey { get; private set; }

        public Element[] Elements { get; private set; }

        /// <summary>
        /// A null Text shows as an empty string rather than null.
        /// </summary>
        public override string ToString()
        {
            return Text ?? "";
        }

        public override bool Equals(object obj)
        {
            ElementSelectionValue other = obj as ElementSelectionValue;
            if (other != null)
                return string.Equals(Category, other.Category) && Equals(Key, other.Key);

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so entries that are equal by
            // Category and Key hash alike.
            return Category.GetHashCode() ^ Key.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            ElementSelectionValue other = (ElementSelectionValue)obj;
            // When both values have a SortKey, only the numbers decide the order. For example, 3
            // sorts before 7 whatever their texts are.
            if (other.SortKey.HasValue)
            {
                if (this.SortKey.HasValue)
                    return this.SortKey.Value.CompareTo(other.SortKey.Value);
            }
            // Mixed case: an entry without a SortKey sorts after one that has one. The Text
            // comparison only runs when neither has a SortKey.
            if (other.SortKey.HasValue)
                return 1;
            if (this.SortKey.HasValue)
                return -1;
            return StringLogicalComparer.Default.Compare(Text, other.Text);
        }
    }
}
