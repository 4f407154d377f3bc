using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
/// public class holding a PlotAnchor, which can be set for an Context
public class PlotAnchor
    {
        /// <summary>
        ///     Initializes the <see cref="PlotAnchor" /> class.
        /// </summary>
        public PlotAnchor()
            :this(new Point3D(0,0,0), false, false)
        {
        }

        /// <summary>
        ///     Initializes the <see cref="PlotAnchor" /> class.
        /// </summary>
        public PlotAnchor(Point3D position, bool anchorToX, bool anchorToY)
        {
            Position = position;
            AnchorToX = anchorToX;
            AnchorToY = anchorToY;
        }

        /// <summary>
        ///     The Position of the achor
        /// </summary>
        public Point3D Position { get; }

        /// <summary>
        ///     Set wether the achor should move things to the right
        /// </summary>
        public bool AnchorToX { get; }

        /// <summary>
        ///     Set wether the achor should move things up:true or down:false
        /// </summary>
        public bool AnchorToY { get; }
    }
    
    /// <summary>
    ///     Class to build a PlotContext to use as base for every Plot
    /// </summary>
    public class PlotContext
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PlotContext" /> class.
        /// </summary>
        public PlotContext()
            :this(new View())
        {
            
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlotContext" /> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"><paramref name="view" /> may not be <c>null</c>.</exception>
        public PlotContext(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // The subscription must be in place before the view is set, so any stack change
            // invalidates the cached model view from the start.
            Transformation = new TransformationStack();
            Transformation.Changed += TransformationsOnChanged;


            SetViewInternal(view);
        }

        /// <summary>
        ///     Gets the view.
        /// </summary>
        public View View{ get; private set; }

        /// <summary>
        ///     Gets the transformation stack.
        /// </summary>
        public TransformationStack Transformation { get; }

        /// <summary>
        ///     Gets the current transformated model view matrix.
        /// </summary>
        private Matrix3D ModelView
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // The cached matrix is rebuilt lazily; every change to the view, the camera, the
                // stack or the anchor has to go through InvalidateModelView, or paper coordinates
                // go stale.
                if (_ModelView == null)
                {
                    _ModelView = BuildModelView();
                }

                return _ModelView.Value;
            }
        }
        Matrix3D _InvCameraPlacement = Matrix3D.Identity;
        private PlotAnchor _PlotAnchor = new PlotAnchor();

        /// <summary>
        ///     Updates the current Anchor matrix
        /// </summary>
        /// <param name="anchor">The new anchor </param>
        /// <exception cref="System.ArgumentNullException"><paramref name="anchor" /> may not be <c>null</c>.</exception>
        public void SetAnchor(PlotAnchor anchor)
        {
            if (anchor == null)
            {
                throw new ArgumentNullException("anchor");
            }

            // The anchor position is baked with the transformation current at this call, so later
            // pushes or pops on the stack do not move the anchor.
            _PlotAnchor = new PlotAnchor((anchor.Position * Transformation.GetCurrentMatrix()), anchor.AnchorToX, anchor.AnchorToY);
            InvalidateModelView();
        }
        /// <summary>
        ///     Updates the current Transformation in the TransformationStack to the anchorpoint and creates a Matrix with the offset between anchorpoint and the point where it comes to the edge of paper(depending on anchor)
        /// </summary>
        /// <returns>Matrix with offset</returns>
        private Matrix3D CalculateAnchorMatrix()
        {
            // Without aspect correction the native and corrected mappings are not both used, and
            // with no anchored axis there is nothing to shift, so Identity leaves the model view
            // unchanged.
            if (!View.PreserveAspectRatio || (!_PlotAnchor.AnchorToX && !_PlotAnchor.AnchorToY))
            {
                return Matrix3D.Identity;
            }
                
            // Both points start from the same anchor; one goes through the native viewport mapping
            // and one through the aspect-corrected mapping, and their difference is the shift that
            // keeps the anchor where the native mapping would put it.
            var anchorPointCam = _PlotAnchor.Position *  _InvCameraPlacement * View.NativeProjectionViewMappingMatrix;
            var anchorPointCam2 = _PlotAnchor.Position  * _InvCameraPlacement * View.CorrectedProjectionViewMappingMatrix;


            // Clamp the native point into ViewPort so an anchor lying outside the viewport is
            // pulled to the nearest edge before the offset is taken.
            if (anchorPointCam.X.IsLessThan(View.ViewPort.Left))
                anchorPointCam.X = View.ViewPort.Left;

            if (anchorPointCam.X.IsGreaterThan(View.ViewPort.Right))
                anchorPointCam.X = View.ViewPort.Right;

            if (anchorPointCam.Y.IsLessThan(View.ViewPort.Top))
                anchorPointCam.Y = View.ViewPort.Top;

            if (anchorPointCam.Y.IsGreaterThan(View.ViewPort.Bottom))
                anchorPointCam.Y = View.ViewPort.Bottom;

            // Clamp the corrected point into the corrected rectangle the same way, so both points
            // sit on matching edges when the anchor lies outside.
            if (anchorPointCam2.X.IsLessThan(View.GetCorrectedViewRect().Left))
                anchorPointCam2.X = View.GetCorrectedViewRect().Left;

            if (anchorPointCam2.X.IsGreaterThan(View.GetCorrectedViewRect().Right))
                anchorPointCam2.X = View.GetCorrectedViewRect().Right;

            if (anchorPointCam2.Y.IsLessThan(View.GetCorrectedViewRect().Top))
                anchorPointCam2.Y = View.GetCorrectedViewRect().Top;

            if (anchorPointCam2.Y.IsGreaterThan(View.GetCorrectedViewRect().Bottom))
                anchorPointCam2.Y = View.GetCorrectedViewRect().Bottom;

            // Example: native X clamped to Right = 1 and corrected X clamped to the corrected
            // Right = 0.5 gives a shift of 0.5, which moves the plot to the right edge of the
            // native viewport.
            var anchorDif = anchorPointCam - anchorPointCam2;

            Matrix3D anchorMatrix = Matrix3D.Identity;

            // Only the anchored axes get the shift; the other axis stays centred in the corrected
            // viewport. Z is never shifted.
            anchorMatrix.Translate(new Vector3D(_PlotAnchor.AnchorToX ? anchorDif.X : 0 , _PlotAnchor.AnchorToY ? anchorDif.Y : 0, 0));
            return anchorMatrix;
        }
        /// <summary>
        ///     Transforms a local point to a paper point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The same point in paper coordinates.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point TransformLocalToPaper(Point3D point)
        {
            // Point3D multiplication applies translation and the projective divide; the vector
            // overload below ignores translation, so directions are mapped without the offset.
            var vector = point * ModelView;
            return new Point(vector.X, vector.Y);
        }
        
        /// <summary>
        ///     Transforms a local vector to a paper vector.
        /// </summary>
        internal Vector TransformLocalToPaper(Vector3D vector3D)
        {
            var vector = TransformLocalToPaper3D(vector3D);
            return new Vector(vector.X, vector.Y);
        }

        /// <summary>
        ///     Transforms a local vector to a paper vector.
        /// </summary>
        internal Vector3D TransformLocalToPaper3D(Vector3D vector3D)
        {
            return vector3D * ModelView;
        }

        /// <summary>
        ///     Sets the projection used by this context.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="view" /> may not be <c>null</c>.</exception>
        public void SetView(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            SetViewInternal(view);
            InvalidateModelView();
        }
        /// <summary>
        /// Takes the current stack transformation as the camera placement; its inverse moves later
        /// geometry into camera space. A singular matrix makes Invert throw.
        /// </summary>
        public void MountView()
        {
            var camTrans = Transformation.GetCurrentMatrix();
            camTrans.Invert();

            _InvCameraPlacement = camTrans;

            InvalidateModelView();
        }
        /// <summary>
        /// Maps the rectangle's four corners, at z = 0, into camera space with the current
        /// transformation and mounted camera, then lets the view resize the camera volume to
        /// enclose them.
        /// </summary>
        public void FitViewVolumeTo(Rect rect)
        {

            var mvCam = Transformation.GetCurrentMatrix() * _InvCameraPlacement;

            var topLeft = new Point3D(rect.Left, rect.Top, 0) * mvCam;
            var topRight = new Point3D(rect.Right, rect.Top, 0) * mvCam;
            var bottomLeft = new Point3D(rect.Left, rect.Bottom, 0) * mvCam;
            var bottomRight = new Point3D(rect.Right, rect.Bottom, 0) * mvCam;

            View.FitVolumeTo(new List<Point3D>()
            {
                topLeft,
                topRight,
                bottomLeft,
                bottomRight,
            });

        }
        /// <summary>
        ///     Sets the projection used by this context.
        /// </summary>
        /// <param name="view">The view.</param>
        private void SetViewInternal(View view)
        {
            // Detach from the previous view before switching, so an old view that changes later no
            // longer invalidates this context.
            if (View != null)
            {
                View.ProjectionViewChanged -= ViewOnProjectionViewChanged;
            }

            View = view;
            View.ProjectionViewChanged += ViewOnProjectionViewChanged;
        }

        /// <summary>
        ///     Invalidates the model view on a camera change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void ViewOnProjectionViewChanged(object sender, EventArgs e)
        {
            InvalidateModelView();
        }

        /// <summary>
        ///     Invalidates the model view on transformation changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void TransformationsOnChanged(object sender, EventArgs e)
        {
            InvalidateModelView();
        }

        /// <summary>
        ///     Builds the model view to be used in <see cref="TransformLocalToPaper(Point3D)" /> and
        ///     <see cref="TransformLocalToPaper(Vector3D)" />.
        /// </summary>
        /// <returns>The intern used modelview.</returns>
        private Matrix3D BuildModelView()
        {
            var anchor = CalculateAnchorMatrix();
            // Order matters for WPF row-vector matrices: local transform first, then the inverse
            // camera placement, then projection and viewport mapping, and the anchor shift last in
            // paper coordinates.
            return Transformation.GetCurrentMatrix() * _InvCameraPlacement * View.ProjectionViewMappingMatrix *anchor;
        }

        /// <summary>
        ///     Invalidates the model view cache.
        /// </summary>
        private void InvalidateModelView()
        {
            _ModelView = null;
        }

        /// <summary>
        ///     Contains a possible cache for the projection model view matrix.
        /// </summary>
        Matrix3D? _ModelView;
    }
    
    
    
    public class RotationXYZTransformation : ITransformation
    {
        /// <summary>
        /// The Matrix to return on call to <see cref="GetTransformationMatrix"/>
        /// </summary>
        private readonly Matrix3D _TransMatrix;
        /// <summary>
        /// Initializes a Transformation using a Quaternion. Finaly contains: Translate(-center) * RotationMatrix * Translate(center)
        /// </summary>
        /// <param name="angleXAxis">The angle for rotation around the X-Axis</param>
        /// <param name="angleYAxis">The angle for rotation around the Y-Axis</param>
        /// <param name="angleZAxis">The angle for rotation around the Z-Axis</param>
        public RotationXYZTransformation(double angleXAxis, double angleYAxis, double angleZAxis)
            :this(angleXAxis, angleYAxis, angleZAxis, new Point3D(0,0,0))
        {

        }
        /// <summary>
        /// Initializes a Transformation with using Quaternion. Finaly contains: Translate(-center) * RotationMatrix * Translate(center)
        /// </summary>
        /// <param name="angleXAxis">The angle for rotation around the X-Axis</param>
        /// <param name="angleYAxis">The angle for rotation around the Y-Axis</param>
        /// <param name="angleZAxis">The angle for rotation around the Z-Axis</param>
        /// <param name="rotationCenter">The Point where the operations takes place.</param>
        public RotationXYZTransformation(double angleXAxis, double angleYAxis, double angleZAxis, Point3D rotationCenter)
        {
            AngleXAxis = angleXAxis;
            AngleYAxis = angleYAxis;
            AngleZAxis = angleZAxis;
            RotationCenter = rotationCenter;

            // Quaternion takes degrees, so radian inputs are converted with 180 / PI. Example:
            // PI/2 becomes 90 degrees.
            Quaternion quaternionXAxis = new Quaternion(VectorTools.AxisX, 180 * AngleXAxis / Math.PI);
            Quaternion quaternionYAxis = new Quaternion(VectorTools.AxisY, 180 * AngleYAxis / Math.PI);
            Quaternion quaternionZAxis = new Quaternion(VectorTools.AxisZ, 180 * AngleZAxis / Math.PI);

            // The quaternion product sets the order in which the three axis rotations are
            // combined; swapping the factors gives a different rotation for non-zero angles.
            var rotMat = new RotateTransform3D(new QuaternionRotation3D(quaternionXAxis * quaternionYAxis * quaternionZAxis)).Value;

            Matrix3D trans1 = Matrix3D.Identity;
            trans1.Translate(-(Vector3D)rotationCenter);
            Matrix3D trans2 = Matrix3D.Identity;
            trans2.Translate((Vector3D)rotationCenter);

            // Row-vector order: move the centre to the origin, rotate, then move back, so
            // RotationCenter stays fixed.
            _TransMatrix = trans1*rotMat* trans2;
        }

        public double AngleXAxis { get;  }
        public double AngleYAxis { get;  }
        public double AngleZAxis { get;  }
        public Point3D RotationCenter { get; }

        /// <summary>
        /// See <see cref="ITransformation"/>
        /// </summary>
        public Matrix3D GetTransformationMatrix()
        {
            return _TransMatrix;
        }
        
        
    }
    public class ThreeDGraphics
    {
        /// <summary>
        /// The matrices
        /// </summary>
        private readonly Stack<Matrix3D> _Matrices = new Stack<Matrix3D>();

        /// <summary>
        /// The default 2 x 2 size makes the half-size factor 1, so normalized coordinates pass
        /// through without scaling.
        /// </summary>
        public Size ViewportSize { get; set; } = new Size(2, 2);
        /// <summary>
        /// Default c'tor. Using Matrix3D.Identity
        /// </summary>
        public ThreeDGraphics() : this(Matrix3D.Identity) { }

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="matrix">Matrix3D for transformation</param>
        public ThreeDGraphics(Matrix3D matrix)
        {
            ViewportLocation = new Point(0, 0);
            _Matrices.Push(matrix);
        }

        /// <summary>
        /// Point on the 2D screen for the transformed points
        /// </summary>
        public Point ViewportLocation { get; set; }
        /// <summary>
        /// The latest Matrix. :)
        /// </summary>
        public Matrix3D CurrentMatrix => (_Matrices.Peek());

        /// <summary>
        /// Clear all data in Grapics. PushMatrix(Id) and ViewportLocation(0,0). 
        /// </summary>
        public void Clear()
        {
            // One Identity matrix is pushed back so CurrentMatrix and Peek do not fail on an empty
            // stack.
            _Matrices.Clear();
            _Matrices.Push(Matrix3D.Identity);
            ViewportLocation = new Point(0, 0);
        }

        /// <summary>
        /// Transforms given vector. Using [CurrentMatrix], [ViewportSize]  
        /// </summary>
        public Vector TransformVector(Vector3D vec)
        {
            var vector = vec * CurrentMatrix;
            // Half the viewport size maps the -1..1 range onto the full width and height. Example:
            // x = 1 with Width = 200 gives 100. ViewportLocation is not added because vectors
            // carry no position.
            return new Vector(vector.X * ViewportSize.Width / 2, vector.Y * ViewportSize.Height / 2);
        }

        /// <summary>
        /// Transforms given vector and creates gives location needed for painting. Using [CurrentMatrix], [ViewportSize]  and [ViewportLocation]
        /// </summary>
        public Point TransformToPaper(Point3D vec)
        {
            var vector = vec * CurrentMatrix;
            // Same half-size scaling as for vectors, plus ViewportLocation as the origin on paper.
            return new Point(ViewportLocation.X + (ViewportSize.Width / 2) * vector.X, ViewportLocation.Y + (ViewportSize.Height / 2) * vector.Y);
        }


        /// <summary>
        /// Replaces the last Matrix by m
        /// </summary>
        /// <param name="m">The new Matrix</param>
        public void SetMatrix(Matrix3D m)
        {
            // Replaces the top entry; an empty stack throws at Pop.
            _Matrices.Pop();
            _Matrices.Push(m);
        }

        /// <summary>
        /// Pushes a new Matrix on the stack
        /// </summary>
        /// <returns><see cref="CurrentMatrix"/> for convienience</returns>
        public Matrix3D PushMatrix()
        {
            // Duplicates the top, so following changes can be undone with PopMatrix.
            _Matrices.Push(CurrentMatrix);
            return CurrentMatrix;
        }

        /// <summary>
        /// Pops the latest Matrix
        /// </summary>
        /// <returns>The popped Matrix for convienience</returns>
        public Matrix3D PopMatrix()
        {
            return _Matrices.Pop();
        }

        public void MultiplyMatrix(Matrix3D matrix)
        {
            // The new matrix goes on the left, so with row vectors it applies before the existing
            // transformation.
            _Matrices.Push(matrix * PopMatrix());
        }

        /// <summary>
        /// Transalate the _Matrices[-1] by <paramref name="offset"/>
        /// </summary>
        /// <param name="offset">Vector used to move the matrix</param>
        public void Translate(Vector3D offset)
        {
            var mat = PopMatrix();
            mat.Translate(offset);
            _Matrices.Push(mat);
        }
        
        /// <summary>
        /// Scales the _Matrices[-1] by <paramref name="scaleFactor"/>
        /// </summary>
        /// <param name="scaleFactor">Number used to scale the matrix</param>        
        public void Scale(double scaleFactor)
        {
            Scale(new Vector3D(scaleFactor, scaleFactor, scaleFactor));
        }

        /// <summary>
        /// Scales the _Matrices[-1] by <paramref name="scaleVector"/>
        /// </summary>
        /// <param name="scaleVector">Vector used to scale the matrix</param>
        public void Scale(Vector3D scaleVector)
        {
            var mat = PopMatrix();
            mat.Scale(scaleVector);
            _Matrices.Push(mat);
        }

        /// <summary>
        /// Rotates the _Matrices[-1] by xAxisAngle in x-Direction
        /// </summary>
        public void RotateX(double angle)
        {
            var mat = PopMatrix();
            // The angle is in radians and converted to degrees for Quaternion.
            mat.Rotate(new Quaternion(new Vector3D(1, 0, 0), angle / Math.PI * 180));
            _Matrices.Push(mat);

        }
        /// <summary>
        /// Rotates the _Matrices[-1] by yAxisAngle in y-Direction
        /// </summary>
        public void RotateY(double angle)
        {
            var mat = PopMatrix();
            mat.Rotate(new Quaternion(new Vector3D(0, 1, 0), angle / Math.PI * 180));
            _Matrices.Push(mat);
        }
        /// <summary>
        /// Rotates the _Matrices[-1] by zAxisAngle in z-Direction
        /// </summary>
        public void RotateZ(double angle)
        {
            var mat = PopMatrix();
            mat.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle / Math.PI * 180));
            _Matrices.Push(mat);
        }
    }
    public class TransformationGroup : ITransformation
    {
        /// <summary>
        ///     The combined transformation matrix.
        /// </summary>
        private readonly Matrix3D _TransformationMatrix;

        /// <summary>
        ///     List of combined transformations.
        /// </summary>
        private readonly List<ITransformation> _Transformations = new List<ITransformation>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="TransformationGroup" /> class.
        /// </summary>
        /// <param name="transformations">The transformations to be combined.</param>
        public TransformationGroup(IEnumerable<ITransformation> transformations)
        {
            foreach (var transformation in transformations)
            {
                _Transformations.Add(transformation);

                // Each later transformation is put on the left, so it applies before the earlier
                // ones. An empty sequence leaves the default all-zero matrix, not Identity.
                _TransformationMatrix = transformation.GetTransformationMatrix() * _TransformationMatrix;
            }
        }

        /// <summary>
        ///     Gets the transformation matrix.
        /// </summary>
        public Matrix3D GetTransformationMatrix()
        {
            return _TransformationMatrix;
        }
    }
    public class TransformationStack
    {
        /// <summary>
        ///     Occurs when the transformation stack has changed.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        /// <summary>
        ///     The stack containing the transformation.
        /// </summary>
        private readonly Stack<ITransformation> _TransformationStack = new Stack<ITransformation>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="TransformationStack" /> class.
        /// </summary>
        public TransformationStack()
        {
            // The stack starts with an Identity transformation so Peek in CombineAndPush and
            // Combine has something to read.
            _TransformationStack.Push(new IdentityTransformation());
        }

        /// <summary>
        ///     Gets the transformation of the current stack.
        /// </summary>
        public Matrix3D GetCurrentMatrix()
        {
            // Gives Identity after Clear instead of throwing on Peek.
            if (_TransformationStack.IsEmpty())
            {
                return Matrix3D.Identity;
            }

            return _TransformationStack.Peek().GetTransformationMatrix();
        }

        /// <summary>
        ///     Removes the top <see cref="ITransformation" /> from the transformation stack.
        /// </summary>
        public ITransformation Pop()
        {
            var transformation = _TransformationStack.Pop();
            OnChanged(EventArgs.Empty);

            return transformation;
        }

        /// <summary>
        ///     Pushes the specified <see cref="ITransformation" /> on top of the stack.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        public void Push(ITransformation transformation)
        {
            _TransformationStack.Push(transformation);
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Pushes a combination of specified <see cref="ITransformation" /> and the currently latest transformation on top
        ///     of the stack.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        public void CombineAndPush(ITransformation transformation)
        {
            // The new transformation is grouped with the current top and pushed, so Pop restores
            // the previous state. Throws if the stack is empty.
            var before = _TransformationStack.Peek();
            var transformationGroup = new TransformationGroup(new[] { transformation, before });

            _TransformationStack.Push(transformationGroup);
            OnChanged(EventArgs.Empty);
        }
        /// <summary>
        ///     Replaces the currently latest transformation by a combination of specified <see cref="ITransformation" /> and
        ///     that transformation.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        public void Combine(ITransformation transformation)
        {
            // Replaces the top with the combined group, so the stack depth stays the same.
            var before = _TransformationStack.Pop();
            var transformationGroup = new TransformationGroup(new[] { transformation, before });

            _TransformationStack.Push(transformationGroup);
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Gets how many transformations the stack contains.
        /// </summary>
        public int Count()
        {
            return _TransformationStack.Count;
        }

        /// <summary>
        ///     Removes all transformations from the transformation stack.
        /// </summary>
        public void Clear()
        {
            // Leaves the stack empty; CombineAndPush, Combine and Pop then throw until something
            // is pushed.
            _TransformationStack.Clear();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Raises the <see cref="Changed" /> event when the transformation stack has changed.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }

    /// <summary>
    ///     Acts as a virtual camera view.
    /// </summary>
    public class View
    {
        /// <summary>
        ///     Default Viewport. (-1,-1,2,2)
        /// </summary>
        private static readonly Rect DefaultViewPort;

        /// <summary>
        ///     Initializes the <see cref="View" /> class.
        /// </summary>
        static View()
        {
            DefaultViewPort = new Rect(-1, -1, 2, 2);
        }

        public View()
            :this(new Camera(),DefaultViewPort)
        {}
        public View(Camera camera)
            :this(camera, DefaultViewPort)
        {}
        public View(Rect viewPort)
            : this(new Camera(), viewPort)
        { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="View" /> class.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public View(Camera camera , Rect viewPort)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("camera");
            }

            // The viewport is set before the camera so the caches cleared next are rebuilt from
            // both values.
            SetViewPortInternal(viewPort);
            SetCameraInternal(camera);
            InvalidateAll();
            OnProjectionViewChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Occurs when the projection view has been changed.
        /// </summary>
        public event EventHandler<EventArgs> ProjectionViewChanged;

        /// <summary>
        ///     Gets the camera of this view. Can be changed with <see cref="SetCamera(Camera)" />
        /// </summary>
        public Camera Camera { get; private set; } = new Camera();

        /// <summary>
        ///     Stores the original view port to make makes setting back to native possible
        /// </summary>
        public Rect ViewPort { get; private set; } = DefaultViewPort;

        public bool PreserveAspectRatio { get; private set; } = true;

        /// <summary>
        ///     The aspect ratio corrected view port.
        /// </summary>
        public Rect CorrectedViewPort
        {
            get
            {
                if (_CorrectedViewPort == null)
                {
                    _CorrectedViewPort = CreateAspectRatioCorrectedViewPortRect();
                }

                return _CorrectedViewPort.Value;
            }
        }
        /// <summary>
        /// The cache fields start with values, but the constructor clears them through
        /// InvalidateAll before any read.
        /// </summary>
        private Rect? _CorrectedViewPort = DefaultViewPort;

        /// <summary>
        ///     Gets the projection view mapping matrix.
        /// </summary>
        public Matrix3D CorrectedProjectionViewMappingMatrix
        {
            get
            {
                if (_CorrectedProjectionViewMappingMatrix == null)
                {
                    _CorrectedProjectionViewMappingMatrix = CreateProjectionViewMappingMatrix(CorrectedViewPort,Camera);
                }

                return _CorrectedProjectionViewMappingMatrix.Value;
            }
        }
        private Matrix3D? _CorrectedProjectionViewMappingMatrix = Matrix3D.Identity;
        /// <summary>
        ///     Gets the projection view mapping matrix.
        /// </summary>
        public Matrix3D NativeProjectionViewMappingMatrix
        {
            get
            {
                if (_NativeProjectionViewMappingMatrix == null)
                {
                    _NativeProjectionViewMappingMatrix = CreateProjectionViewMappingMatrix(ViewPort, Camera);
                }

                return _NativeProjectionViewMappingMatrix.Value;
            }
        }
        private Matrix3D? _NativeProjectionViewMappingMatrix = Matrix3D.Identity;
        /// <summary>
        ///     Gets the projection view mapping matrix.
        /// </summary>
        public Matrix3D ProjectionViewMappingMatrix
        {
            get
            {
                if (!PreserveAspectRatio)
                {
                    return NativeProjectionViewMappingMatrix;
                }
                else
                {
                    return CorrectedProjectionViewMappingMatrix;
                }

            }
        }
        /// <summary>
        ///     Changes the currently used camera.
        /// </summary>
        /// <param name="camera">The camera to be used.</param>
        public void SetCamera(Camera camera)
        {
            SetCameraInternal(camera);
            InvalidateAll();
            OnProjectionViewChanged(EventArgs.Empty);
        }

        public void SetCameraInternal(Camera camera)
        {
            if (Camera != null)
            {
                Camera.Changed -= CameraOnChanged;
            }

            

            // Detaching the old camera before the null check means a null argument throws after
            // that handler is already gone.
            Camera = camera ?? throw new ArgumentNullException("camera"); ;
            Camera.Changed += CameraOnChanged;
        }
        /// <summary>
        ///     Sets the view port of the camera.
        /// </summary>
        public void SetViewPort(Rect viewPort)
        {
            SetViewPortInternal(viewPort);
            InvalidateAll();
            OnProjectionViewChanged(EventArgs.Empty);
        }
        public void SetViewPortInternal(Rect viewPort)
        {
            ViewPort = viewPort;
        }

        /// <summary>
        ///     Toggles aspect ratio correction.
        /// </summary>
        /// <param name="preserveAspectRatio">
        ///     <c>true</c> whether aspect ratio correction is enabled, otherwise <c>false</c>.
        /// </param>
        public void SetAspectRatioPreservation(bool preserveAspectRatio)
        {
            PreserveAspectRatio = preserveAspectRatio;
            InvalidateAll();
            OnProjectionViewChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Creates the aspect ratio corrected view port rect.
        /// </summary>
        private Rect CreateAspectRatioCorrectedViewPortRect()
        {
            _CorrectedViewPort = ViewPort;
            var width = ViewPort.Width;
            var height = ViewPort.Height;
            var center = ViewPort.GetCenter();
            var correctedWidth = width;
            var correctedHeight = height;

            // A view volume with zero height gives an infinite or NaN factor; FitVolumeTo prevents
            // zero sizes by using a minimum span.
            var factor = Math.Abs(Camera.ViewVolume.Width / Camera.ViewVolume.Height);
            var aspectRatio = Math.Abs(width / height);

            // The longer side is shrunk to match the camera volume's ratio, centred on the
            // viewport. Example: a 4 x 2 viewport with factor 1 gives a width of 2.
            if (aspectRatio.IsGreaterThan(factor))
            {
                correctedWidth = factor * height;
            }
            else if (aspectRatio.IsLessThan(factor))
            {
                correctedHeight = width / factor;
            }

            return new Rect(center.X - correctedWidth / 2, center.Y - correctedHeight / 2, correctedWidth, correctedHeight);
        }

        public Rect GetCorrectedViewRect()
        {
            return CorrectedViewPort;
        }
        /// <summary>
        ///     Creates the projection view mapping matrix.
        /// </summary>
        private static Matrix3D CreateProjectionViewMappingMatrix(Rect viewPort, Camera camera)
        {
            var width = viewPort.Width;
            var height = viewPort.Height;
            var center = viewPort.GetCenter();

            // modification combining scale & translate matrix into
            //    single matrix
            var mapMatrix = new Matrix3D(0.5 * width, 0, 0, 0, 0, 0.5 * height, 0, 0, 0, 0, 1, 0, center.X, center.Y, 0, 1);
            return camera.GetProjectionViewMatrix() * mapMatrix;
        }

        /// <summary>
        ///     Transforms the camera point to the viewport point.
        /// </summary>
        public Point TransformCameraToPaper(Point3D point)
        {
            var vector = point * CorrectedProjectionViewMappingMatrix;
            return new Point(vector.X, vector.Y);
        }

        /// <summary>
        ///     Changes the matrix on camera changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void CameraOnChanged(object sender, EventArgs e)
        {
            InvalidateAll();
            OnProjectionViewChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Raises the <see cref="View.ProjectionViewChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnProjectionViewChanged(EventArgs e)
        {
            ProjectionViewChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Invalidates various cache objects.
        /// </summary>
        private void InvalidateAll()
        {
            _CorrectedViewPort = null;
            _CorrectedProjectionViewMappingMatrix = null;
            _NativeProjectionViewMappingMatrix = null;
        }

        public void FitVolumeTo(List<Point3D> points)
        {
            // Points are taken into the camera's look-at space before the bounds are measured.
            var transPoints = new List<Point3D>(points.Select(pt=> Camera.TransformToLookAtCamera(pt)));

            // Max and Min throw if the list is empty.
            var xMax = transPoints.Select(pt => pt.X).Max();
            var yMax = transPoints.Select(pt => pt.Y).Max();
            var xMin = transPoints.Select(pt => pt.X).Min();
            var yMin = transPoints.Select(pt => pt.Y).Min();

            double xDif = xMax - xMin;
            double yDif = yMax - yMin;

            // A flat extent is widened to 0.0001 so the view volume never has zero width or
            // height, which would divide by zero in the aspect factor.
            if (xDif.IsEqualTo(0, 0.0001))
                xDif = 0.0001;
            if (yDif.IsEqualTo(0, 0.0001))
                yDif = 0.0001;
            
            
            Camera.SetViewVolume(new Rect(xMin, yMin, xDif, yDif));
        }
    }
}
