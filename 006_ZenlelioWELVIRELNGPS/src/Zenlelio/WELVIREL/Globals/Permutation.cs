/*
 * Represents a signed reordering of the X, Y and Z axes and turns it into a WPF Matrix3D. _Pos[i]
 * names which input axis feeds output axis i and _Sign[i] gives its sign; both come from a
 * CoordIdx whose sign is the sign and whose magnitude minus one is the axis index. Permutations
 * can be built per projection plane and composed with the * operator.
 */
using System;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.Globals
{
    public class Permutation
    {
        public static readonly Permutation Identity = new Permutation();

        #region Fields

        /// <summary>
        /// The fourth slot is the homogeneous coordinate and keeps sign 1 and index 3 in every
        /// instance.
        /// </summary>
        private readonly int[] _Sign = new int[] { 1, 1, 1, 1 };
        private readonly int[] _Pos = new int[] { 0, 1, 2, 3 };

        #endregion

        #region Construction

        private Permutation()
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Permutation"/> class.
        /// </summary>
        /// <example>
        /// <code>
        /// var perm = new Permutation(CoordIdx.Y, CoordIdx.X, CoordIdx.Z);  // X and Y are swapped against each other (except the signum might be inverted)
        /// </code>
        /// </example>
        /// <param name="xPerm">The permitation of the X axis.</param>
        /// <param name="yPerm">The permutation of the Y axis.</param>
        /// <param name="zPerm">The permuations of the Z axis.</param>
        public Permutation(CoordIdx xPerm, CoordIdx yPerm, CoordIdx zPerm)
        {
            _Sign[0] = Math.Sign((int)xPerm);
            _Sign[1] = Math.Sign((int)yPerm);
            _Sign[2] = Math.Sign((int)zPerm);

            _Pos[0] = Math.Abs((int)xPerm) - 1;
            _Pos[1] = Math.Abs((int)yPerm) - 1;
            _Pos[2] = Math.Abs((int)zPerm) - 1;
        }

        public Matrix3D ToMatrix()
        {
            var M = new double[4, 4];

            // Column i gets a single signed 1 in row _Pos[i]; under WPF's row-vector convention
            // output axis i receives _Sign[i] times input axis _Pos[i]. For YX, _Pos is {1, 0, 2},
            // so x and y are exchanged.
            M[_Pos[0], 0] = _Sign[0];
            M[_Pos[1], 1] = _Sign[1];
            M[_Pos[2], 2] = _Sign[2];

            M[3, 3] = 1;

            return new Matrix3D(
                M[0, 0], M[0, 1], M[0, 2], M[0, 3],
                M[1, 0], M[1, 1], M[1, 2], M[1, 3],
                M[2, 0], M[2, 1], M[2, 2], M[2, 3],
                M[3, 0], M[3, 1], M[3, 2], M[3, 3]);
        }

        public static Permutation FromProjectionPlane(ProjectionPlane plane)
        {
            // Each plane's first named axis is placed on X, the second on Y and the remaining axis
            // on Z; unknown values fall back to Identity.
            switch (plane)
            {
                case ProjectionPlane.XY: return Identity;
                case ProjectionPlane.YX: return new Permutation(CoordIdx.Y, CoordIdx.X, CoordIdx.Z);
                case ProjectionPlane.XZ: return new Permutation(CoordIdx.X, CoordIdx.Z, CoordIdx.Y);
                case ProjectionPlane.ZX: return new Permutation(CoordIdx.Z, CoordIdx.X, CoordIdx.Y);
                case ProjectionPlane.YZ: return new Permutation(CoordIdx.Y, CoordIdx.Z, CoordIdx.X);
                case ProjectionPlane.ZY: return new Permutation(CoordIdx.Z, CoordIdx.Y, CoordIdx.X);
                default:
                    return Identity;
            }
        }

        public static Permutation operator *(Permutation a, Permutation b)
        {
            // Rebuilds a's signed CoordIdx values so b can pick from them; result axis i is
            // b._Sign[i] times a's entry at b._Pos[i]. For a = b = YX, p is {Y, X, Z} and b picks
            // p[1], p[0], p[2], giving X, Y, Z, the identity; two negative signs multiply back to
            // positive.
            var p = new[]
            {
                (a._Sign[0] * (a._Pos[0] + 1)),
                (a._Sign[1] * (a._Pos[1] + 1)),
                (a._Sign[2] * (a._Pos[2] + 1)),
            };

            return new Permutation((CoordIdx)(b._Sign[0] * p[b._Pos[0]]),
                                   (CoordIdx)(b._Sign[1] * p[b._Pos[1]]),
                                   (CoordIdx)(b._Sign[2] * p[b._Pos[2]]));
        }

        #endregion
    }
}
