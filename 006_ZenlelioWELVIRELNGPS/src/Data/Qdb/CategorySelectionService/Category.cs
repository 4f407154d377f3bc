/*
 * Represents one category value with a display text and a color index, where identity, hashing and
 * ordering all come from Key alone. Two categories with equal keys are equal even if their texts
 * or colors differ. Ordering compares two string keys with a logical string comparer, same-typed
 * comparable keys directly, and every other pair by their string forms.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService
{
    public class Category : IComparable
    {
        public Category(object key, string value, int colorIndex = 0)
        {
            Key = key;
            Value = value;
            ColorIndex = colorIndex;
        }

        public object Key { get; }

        public string Value { get; }

        public int ColorIndex { get; }

        /// <summary>
        /// Both placeholders use a short zero key, so they are equal to each other and to any
        /// category keyed by a short zero, despite their different texts.
        /// </summary>
        public static readonly Category Undefined = new Category(default(short), ResourceHelper.Get<Category>(nameof(Undefined)), 0);

        public static readonly Category InvariantUndefined = new Category(default(short), "n.def.", 0);

        public override string ToString()
        {
            return Value ?? "";
        }

        public override bool Equals(object obj)
        {
            return obj is Category other && other.Key.Equals(Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        /// <summary> Compare the Key of the categories </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            if (!(obj is Category other))
            {
                throw new ArgumentException("Argument must be Category");
            }

            // Example: keys (short)2 and 10 (an int) have different types, so neither branch
            // matches and the fallback compares the strings "2" and "10" with
            // StringLogicalComparer.
            if (Key is string thisKeyString && other.Key is string thatKeyString)
            {
                return StringLogicalComparer.Default.Compare(thisKeyString, thatKeyString);
            }

            // use if result of GetType is Equals and Key is IComparable
            if (Key is IComparable keyComparable && keyComparable.GetType() == other.Key.GetType())
            {
                return keyComparable.CompareTo(other.Key);
            }

            // fallback: compare String
            return StringLogicalComparer.Default.Compare(Convert.ToString(Key), Convert.ToString(other.Key));
        }
    }
}
