/*
 * A value filter that accepts a MeasurementValue only when its characteristic UUID is in a fixed
 * set. Equality and the hash ignore the order of that set, so filters built from the same UUIDs in
 * different orders match.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NGPS.Data.PlotData.Filter.Value;

    /// <summary>
    /// This filter filters for <see cref="MeasurementValue">MeasurementValues</see> of given <see cref="Characteristic">Characteristics</see>.
    /// </summary>
    internal class IsMeasurementValueOfCharacteristicFilter : ValueFilterEntry
    {
        private readonly Guid[] _Characteristics;
        /// <summary>
        /// Computed once in the constructor, since the array never changes afterwards.
        /// </summary>
        private readonly int _HashCode;

        /// <summary>
        /// Creates a new <see cref="IsMeasurementValueOfCharacteristicFilter"/>
        /// </summary>
        public IsMeasurementValueOfCharacteristicFilter(Guid[] characteristics)
        {
            _Characteristics = characteristics ?? new Guid[0];
            _HashCode = CalculateHashCode(_Characteristics);
        }

        public IEnumerable<Guid> Characteristics
        {
            get { return _Characteristics; }
        }

        /// <summary>
        /// Sorting before folding makes the hash independent of order, so {a, b} and {b, a} give
        /// the same result. An empty set hashes to 0, and a single UUID hashes to its own hash
        /// code.
        /// </summary>
        private static int CalculateHashCode(Guid[] guids)
        {
            switch (guids.Length)
            {
                case 0:
                    return 0;

                case 1:
                    return guids[0].GetHashCode();

                default:
                    return guids.OrderBy(guid => guid).Aggregate<Guid, int>(0, (i, guid) => i * 17 + guid.GetHashCode());
            }
        }

        /// <summary>
        /// Checks that the <see cref="MeasurementValue"/> is for one of the <see cref="Characteristics"/>.
        /// </summary>
        public override bool IsValid(MeasurementValue entity)
        {
            // A linear search over the array.
            return _Characteristics.Contains(entity.Characteristic.Uuid);
        }

        public override string GetName()
        {
            return "IsMeasurementValueOfCharacteristicFilter";
        }

        public override bool Equals(object obj)
        {
            if (obj is IsMeasurementValueOfCharacteristicFilter otherFilter)
            {
                // Requires equal lengths and then requires that the distinct shared UUIDs number
                // as many as this filter's entries.
                return _Characteristics.Length == otherFilter._Characteristics.Length && _Characteristics.Intersect(otherFilter._Characteristics).Count() == _Characteristics.Length;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return _HashCode;
        }
    }
}
