/*
 * Converts between the volume library's Direction, the element's DefectVolumeDirection and the
 * volume library's Permutation and ProjectionPlane types. FromVolumeDirection handles every input,
 * returning null for Dynamic or an unknown value. The other three methods throw
 * ArgumentOutOfRangeException for values outside x, y and z. ToVolumeDirection and
 * FromVolumeDirection are inverses for the three axes.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Direction extension methods
    /// </summary>
    public static class DirectionExtensions
    {
        /// <summary>
        /// Returns a permutation for the given <see cref="Direction" />.
        /// </summary>
        /// <param name="direction">The related <see cref="Direction" />.</param>
        /// <returns>The related <see cref="Permutation" />.</returns>
        public static Permutation ToPermutation(this Direction direction)
        {
            // In every case the chosen axis becomes the third index: y gives (X, Z, Y), x gives
            // (Y, Z, X), and z keeps the identity order (X, Y, Z).
            switch (direction)
            {
                case Direction.y:
                    return new Permutation(CoordIdx.X, CoordIdx.Z, CoordIdx.Y);
                case Direction.x:
                    return new Permutation(CoordIdx.Y, CoordIdx.Z, CoordIdx.X);
                case Direction.z:
                    return Permutation.Identity;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// To the projection
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>Projection</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static ProjectionPlane ToProjection(this Direction direction)
        {
            // Returns the plane spanned by the two remaining axes; for example, y gives XZ and x
            // gives YZ.
            switch (direction)
            {
                case Direction.y:
                    return ProjectionPlane.XZ;
                case Direction.z:
                    return ProjectionPlane.XY;
                case Direction.x:
                    return ProjectionPlane.YZ;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts form volume direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>Direction?</returns>
        public static Direction? FromVolumeDirection(this DefectVolumeDirection direction)
        {
            // Dynamic and any undefined value give null; the element treats null as "leave
            // SelectedDirection unchanged".
            switch (direction)
            {
                case DefectVolumeDirection.X:
                    return Direction.x;
                case DefectVolumeDirection.Y:
                    return Direction.y;
                case DefectVolumeDirection.Z:
                    return Direction.z;
                case DefectVolumeDirection.Dynamic:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts volume direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>DefectVolumeDirection</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static DefectVolumeDirection ToVolumeDirection(this Direction direction)
        {
            // Reverses FromVolumeDirection for the three axes; an enum value outside x, y and z,
            // for example one produced by a cast, throws.
            switch (direction)
            {
                case Direction.x:
                    return DefectVolumeDirection.X;
                case Direction.y:
                    return DefectVolumeDirection.Y;
                case Direction.z:
                    return DefectVolumeDirection.Z;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
