/*
 * Orders attribute value providers by the value each holds at one key, for sorting rows. Each side
 * is first mapped through the extractor when one is given. A null provider or a null value sorts
 * before any non-null one. A catalog value is compared through its own CompareTo.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeValueProviderComparer : IComparer<IAttributeValueProviderViewModel>
    {
        private readonly ushort _Key;
        private readonly Func<object, IAttributeValueProviderViewModel> _Extractor;


        public AttributeValueProviderComparer(ushort key, Func<object, IAttributeValueProviderViewModel> extractor)
        {
            _Key = key;
            _Extractor = extractor;
        }

        /// <summary>
        /// When the extractor is null, the arguments are compared as they are.
        /// </summary>
        public int Compare(IAttributeValueProviderViewModel first, IAttributeValueProviderViewModel second)
        {
            var x = first;
            if (_Extractor != null)
                x = _Extractor(first);

            var y = second;
            if (_Extractor != null)
                y = _Extractor(second);

            // This is reference equality on the interface type, so the same provider, or two
            // nulls, gives 0.
            if (x == y)
                return 0;

            // A missing provider sorts first: if x is null and y is not, the result is -1.
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            var firstValue = x[_Key];
            var secondValue = y[_Key];

            // The static Equals uses the values' own Equals after its null checks, so equal values
            // give 0 before any ordering is done.
            if (Equals(firstValue, secondValue))
                return 0;

            if (firstValue == null)
                return -1;
            if (secondValue == null)
                return 1;

            // Calling through the CatalogAttributeValueViewModel type makes the compiler choose
            // that type's CompareTo rather than the base one.
            return firstValue is CatalogAttributeValueViewModel catalogComparer
                ? catalogComparer.CompareTo(secondValue)
                : firstValue.CompareTo(secondValue);
        }
    }
}
