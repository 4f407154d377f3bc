/*
 * Computes pixel rectangles for defects in a volume and draws the defects into 2D images seen
 * along a chosen direction. Positions and sizes are divided by the plot size to give normalized
 * coordinates. They are then multiplied by a matrix built from the direction: projected X and Y
 * become image coordinates, and Z serves as depth. The two GetDetailImageBounds overloads produce
 * a crop rectangle, either a fixed window around the mean defect centre or the padded bounding box
 * of every voxel. CreateDetailPixelImage fills voxels into an image of that rectangle's size,
 * optionally keeping only voxels whose depth span contains a plane. CreateDetailImage and
 * WriteDetailImage wrap it to return a BitmapSource or to write into an existing WriteableBitmap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.PiWeb.Volume;
using Formplot = Zenlelio.WELVIREL.PiWeb.Formplot;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    public static class DefectHelper
    {
        /// <summary>
        /// Centres a fixed-size window on the mean of the defect centres. Defects without voxels
        /// add nothing to the sum and are not counted.
        /// </summary>
        public static Int32Rect GetDetailImageBounds( ICollection<DefectItem> defects, Direction direction, int horizontalResolution, int verticalResolution, int detailImageWidth, int detailImageHeight )
        {
            // Running sums of the normalized centres; if no defect has voxels they stay 0, so the
            // window is placed at the image origin.
            double defectCenterX = 0;
            double defectCenterY = 0;
            int defectCount = 0;

            // The same direction matrix is used by every method here, so the bounds and the
            // rendered image share one axis mapping.
            Matrix3D projectionMatrix = direction.ToPermutation( ).ToMatrix( );

            foreach ( DefectItem defect in defects )
            {
                if ( defect.Defect.Voxels == null || defect.Defect.Voxels.Length == 0 )
                {
                    continue;
                }

                defectCount++;
                Size3D reference = defect.Plot.GetSize( );
                var position = ProjectToPoint( projectionMatrix, Normalize( defect.Defect.Position, reference ) );
                var size = ProjectToPoint( projectionMatrix, Normalize( defect.Defect.Size, reference ) );

                // The centre of a defect is its projected corner plus half its projected size,
                // still in normalized units.
                defectCenterX += position.X + 0.5 * size.X;
                defectCenterY += position.Y + 0.5 * size.Y;
            }

            if ( defectCount > 0 )
            {
                defectCenterX /= defectCount;
                defectCenterY /= defectCount;
            }

            // The window is clipped at the image edges, not shifted inward. Example: centre 0.95,
            // resolution 1000, width 200 gives x1 = 850 and x2 = min(1050, 1000) = 1000, so the
            // result is only 150 pixels wide.
            int x1 = ( int )Math.Max( 0, ( defectCenterX * horizontalResolution ) - 0.5 * detailImageWidth );
            int x2 = Math.Min( x1 + detailImageWidth, horizontalResolution );
            int y1 = ( int )Math.Max( 0, ( defectCenterY * verticalResolution ) - 0.5 * detailImageHeight );
            int y2 = Math.Min( y1 + detailImageHeight, verticalResolution );

            return new Int32Rect( x1, y1, x2 - x1, y2 - y1 );
        }

        public static Int32Rect GetDetailImageBounds( ICollection<DefectItem> defects, Direction direction, int horizontalResolution, int verticalResolution )
        {
            bool initialized = false;
            int xMinimum = 0;
            int xMaximum = 0;
            int yMinimum = 0;
            int yMaximum = 0;

            Matrix3D projectionMatrix = direction.ToPermutation( ).ToMatrix( );

            foreach ( DefectItem defect in defects )
            {
                if ( defect.Defect.Voxels == null || defect.Defect.Voxels.Length == 0 )
                {
                    continue;
                }

                Size3D reference = defect.Plot.GetSize( );
                foreach ( Formplot.FileFormat.Voxel voxel in defect.Defect.Voxels )
                {
                    var voxelMin = ProjectToPoint( projectionMatrix, Normalize( voxel.Position, reference ) );
                    var voxelMax = ProjectToPoint( projectionMatrix, Normalize( voxel.Position + voxel.Size, reference ) );

                    // Adding 0.5 before the int cast rounds non-negative values to the nearest
                    // pixel. Example: 0.1234 × 1000 + 0.5 = 123.9 becomes 123.
                    int x0 = ( int )( voxelMin.X * horizontalResolution + 0.5 );
                    int y0 = ( int )( voxelMin.Y * verticalResolution + 0.5 );
                    int x1 = ( int )( voxelMax.X * horizontalResolution + 0.5 );
                    int y1 = ( int )( voxelMax.Y * verticalResolution + 0.5 );

                    // The first voxel seeds the extremes, so the box does not start from a false 0
                    // corner.
                    if ( !initialized )
                    {
                        initialized = true;
                        // Both corners are compared on each axis, so the box is correct whichever
                        // corner projects to the smaller value.
                        xMinimum = Math.Min( x0, x1 );
                        xMaximum = Math.Max( x0, x1 );
                        yMinimum = Math.Min( y0, y1 );
                        yMaximum = Math.Max( y0, y1 );
                    }
                    else
                    {
                        xMinimum = Math.Min( x1, Math.Min( xMinimum, x0 ) );
                        yMinimum = Math.Min( y1, Math.Min( yMinimum, y0 ) );
                        xMaximum = Math.Max( x1, Math.Max( xMaximum, x0 ) );
                        yMaximum = Math.Max( y1, Math.Max( yMaximum, y0 ) );
                    }
                }
            }

            // The box is widened by one pixel on every side. Example: x from 10 to 20 gives X = 9
            // and width 12. It is Int32Rect.Empty when no defect has any voxel.
            return initialized ? new Int32Rect( xMinimum - 1, yMinimum - 1, xMaximum - xMinimum + 2, yMaximum - yMinimum + 2 ) : Int32Rect.Empty;
        }

        public static PixelImage CreateDetailPixelImage( IReadOnlyCollection<DefectItem> defects, Direction direction, double? plane, int horizontalResolution, int verticalResolution, Int32Rect bounds, Func<DefectItem, Color> defectColorProvider )
        {
            if ( defects == null )
            {
                return null;
            }

            Matrix3D projectionMatrix = direction.ToPermutation( ).ToMatrix( );
            // Matrix3D.Scale appends the scale after the direction matrix, so projected X and Y
            // come out in pixels, while Z keeps the normalized depth that the plane tests compare.
            projectionMatrix.Scale( new Vector3D( horizontalResolution + 0.5, verticalResolution + 0.5, 1 ) );

            // The image covers only the bounds rectangle, so pixel coordinates are shifted by
            // bounds.X and bounds.Y further down.
            PixelImage image = new PixelImage( bounds.Width, bounds.Height );

            foreach ( DefectItem defectItem in defects )
            {
                Formplot.FileFormat.Defect defect = defectItem.Defect;
                if ( defect.Voxels == null || defect.Voxels.Length == 0 )
                {
                    continue;
                }

                // The colour is taken once per defect with voxels, and every voxel of that defect
                // is painted with it.
                Color color = defectColorProvider( defectItem );

                Size3D reference = DefectPlotExtensions.GetSize( defectItem.Plot );

                Point3D ? originPoint = default;
                if ( plane != null )
                {
                    // The plane value is placed in all three components, so whichever axis becomes
                    // depth after projection holds it. It is normalized by the same plot size as
                    // the defect, so both depths use the same units.
                    originPoint = ProjectToPoint( projectionMatrix, Normalize( new Point3D ( plane.Value, plane.Value, plane.Value ), reference ) );
                }

                if ( originPoint != null )
                {
                    Point3D defectPosition = ProjectToPoint( projectionMatrix, Normalize( defect.Position, reference ) );
                    Point3D defectSize = ProjectToPoint( projectionMatrix, Normalize( defect.Size, reference ) );

                    // A defect is skipped as a whole when the plane lies outside its depth span.
                    // Both ends count as inside.
                    if ( originPoint.Value.Z < defectPosition.Z )
                    {
                        continue;
                    }

                    if ( originPoint.Value.Z > defectPosition.Z + defectSize.Z )
                    {
                        continue;
                    }
                }

                foreach ( Formplot.FileFormat.Voxel voxel in defect.Voxels )
                {
                    Point3D position = ProjectToPoint( projectionMatrix, Normalize( voxel.Position, reference ) );
                    Point3D size = ProjectToPoint( projectionMatrix, Normalize( voxel.Size, reference ) );

                    if ( originPoint != null )
                    {
                        // The same inclusive depth test is repeated for each voxel, so only voxels
                        // cut by the plane are drawn.
                        if ( originPoint.Value.Z < position.Z )
                        {
                            continue;
                        }

                        if ( originPoint.Value.Z > position.Z + size.Z )
                        {
                            continue;
                        }
                    }

                    // The cast truncates the pixel position; subtracting the bounds origin gives
                    // coordinates inside the image.
                    int x = ( int )position.X - bounds.X;
                    int y = ( int )position.Y - bounds.Y;
                    // A voxel always covers at least one pixel. Example: a projected width of 0.4
                    // truncates to 0 and becomes 1.
                    int width = Math.Max( 1, ( int )size.X );
                    int height = Math.Max( 1, ( int )size.Y );

                    for ( int xx = x; xx < x + width; xx++ )
                    {
                        for ( int yy = y; yy < y + height; yy++ )
                        {
                            // Pixels outside the bounds are dropped. Where defects overlap, the
                            // defect drawn later overwrites the earlier colour.
                            if ( xx >= 0 && xx < bounds.Width &&
                                 yy >= 0 && yy < bounds.Height )
                            {
                                image.SetPixel( xx, yy, color );
                            }
                        }
                    }
                }
            }

            return image;
        }

        public static BitmapSource CreateDetailImage( IReadOnlyCollection<DefectItem> defects, Direction direction, double? plane, int horizontalResolution, int verticalResolution, Int32Rect bounds, Func<DefectItem, Color> defectColorProvider )
        {
            // A null defect collection gives a null result here, not an exception.
            return CreateDetailPixelImage( defects, direction, plane, horizontalResolution, verticalResolution, bounds, defectColorProvider )?.CreateImageSource( );
        }

        public static BitmapSource CreateDetailImage( IReadOnlyCollection<DefectItem> defects, Direction direction, double? plane, int horizontalResolution, int verticalResolution, Int32Rect bounds, Color color )
        {
            // Every defect gets the same fixed colour.
            return CreateDetailPixelImage( defects, direction, plane, horizontalResolution, verticalResolution, bounds, _ => color )?.CreateImageSource( );
        }

        public static void WriteDetailImage( WriteableBitmap bitmap, IReadOnlyCollection<DefectItem> defects, Direction direction, double? plane, int horizontalResolution, int verticalResolution, Int32Rect bounds, Func<DefectItem, Color> defectColorProvider )
        {
            // When defects is null, the bitmap is left unchanged.
            CreateDetailPixelImage( defects, direction, plane, horizontalResolution, verticalResolution, bounds, defectColorProvider )?.WriteImage( bitmap );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Point3D ProjectToPoint( Matrix3D projectionMatrix, Point3D point )
        {
            // Point3D times Matrix3D applies the whole transform to the point as a row vector,
            // translation included.
            return point * projectionMatrix;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private static Point3D Normalize( Formplot.FileFormat.Vector value, Size3D reference )
        {
            // Each component is divided by the matching plot dimension, so a position equal to the
            // plot size maps to 1.
            return new Point3D( value.X / reference.X, value.Y / reference.Y, value.Z / reference.Z );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Point3D Normalize( Point3D value, Size3D reference )
        {
            return new Point3D( value.X / reference.X, value.Y / reference.Y, value.Z / reference.Z );
        }
    }
}
