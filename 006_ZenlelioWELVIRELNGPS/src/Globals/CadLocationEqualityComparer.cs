using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data;

using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Compares <see cref="CadLocation"/> instances by their coordinates.
    /// </summary>
    public class CadLocationEqualityComparer: IEqualityComparer<CadLocation>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type T to compare.</param>
        /// <param name="y">The second object of type T to compare.</param>
        /// <returns><c>true</c> if the specified objects are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(CadLocation x, CadLocation y)
        {
            // Coordinates are compared with IsEqualTo instead of exact equality, so nearly equal
            // points can count as equal.
            return (x.Location.X.IsEqualTo(y.Location.X)
                    && x.Location.Y.IsEqualTo(y.Location.Y)
                    && x.Location.Z.IsEqualTo(y.Location.Z));
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <param name="location">The location to be tested for equality.</param>
        /// <returns>A hash code for the current <see cref="int"/>.</returns>
        public int GetHashCode(CadLocation location)
        {
            // The hash comes from the exact location value, so two locations that IsEqualTo treats
            // as equal but that differ slightly may hash differently and be missed by hashed
            // lookups.
            return location.Location.GetHashCode();
        }

        /// <summary>
        /// Returns the default instance
        /// </summary>
        public static IEqualityComparer<CadLocation> Default = new CadLocationEqualityComparer();
    }
}
