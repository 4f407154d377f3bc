/*
 * Provides the move and resize handles of an element: each instance stands for one handle (an
 * edge, a corner or the whole body) and reports where it sits, which cursor and snap lines it
 * offers, how it draws and hit-tests, and what change a drag produces. For the cursor and snap
 * lines, the handle is first mirrored by the element's mirror flags and then turned by its global
 * rotation in 45° steps, so the choice follows the handle's on-screen position. A drag enters
 * through CreateModification, which yields a move for the body and a size change for the others.
 * CalculateSizeModification turns a size drag into size and position deltas through CalcShift, the
 * minimum-size and aspect-ratio clamps and ModifyRect. Every value is read live from
 * Element.Transform, so nothing is cached between calls.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
	#region Usings
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;

	using Zenlelio.WELVIREL.Globals;
	using PiWeb.Common.Math;

	#endregion

	#region DefaultModificationPoint

	public class DefaultModificationPoint : ModificationPoint
	{
		#region Constructors

		public DefaultModificationPoint(Element element, DefaultModificationPointType modificationType)
			: base(element)
		{
			this.Type = modificationType;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Fixed at construction; every branch below depends on it.
		/// </summary>
		public DefaultModificationPointType Type { get; }

		public override bool Connectable
		{
			get { return false; }
		}

		public override Cursor MouseCursor
		{
			get
			{
				// The body keeps the same cursor whatever the mirroring or rotation.
				if (this.Type == DefaultModificationPointType.ElementBody)
				{
					return Cursors.SizeAll;
				}

				// Mirroring is applied before rotation. Example: TopLeft with MirrorH at 90°
				// becomes TopRight, then two steps give BottomRight, so the cursor is SizeNWSE.
				return GetCursorFor(RotateModificationPointType(MirrorModificationPointType(this.Type, this.Element.Transform.MirrorH, this.Element.Transform.MirrorV), this.Element.GlobalRotationAngle));
			}
		}

		public override UnitPoint Location
		{
			get
			{
				// Fraction of the element size on each axis; the default (0,0) is the local
				// top-left corner.
				Point factor = new Point();

				switch (this.Type)
				{
					// The body point stays at the local origin unless the element is mirrored. A
					// mirrored axis moves it to the far side, e.g. MirrorH on a 30-wide element
					// gives x = 30.
					case DefaultModificationPointType.ElementBody:
						if (this.Element.Transform.MirrorH)
						{
							factor = new Point(1, factor.Y);
						}
						if (this.Element.Transform.MirrorV)
						{
							factor = new Point(factor.X, 1);
						}
						break;
					case DefaultModificationPointType.Top:
						factor = new Point(.5, 0);
						break;
					case DefaultModificationPointType.Bottom:
						factor = new Point(.5, 1);
						break;
					case DefaultModificationPointType.Left:
						factor = new Point(0, .5);
						break;
					case DefaultModificationPointType.Right:
						factor = new Point(1, .5);
						break;
					case DefaultModificationPointType.TopLeft:
						factor = new Point(0, 0);
						break;
					case DefaultModificationPointType.TopRight:
						factor = new Point(1, 0);
						break;
					case DefaultModificationPointType.BottomLeft:
						factor = new Point(0, 1);
						break;
					case DefaultModificationPointType.BottomRight:
						factor = new Point(1, 1);
						break;
				}

				// The result is in element-local coordinates. Example: Bottom on a 40×20 element
				// gives (20, 20).
				return new UnitPoint(this.Element.Transform.Size.Width * factor.X, this.Element.Transform.Size.Height * factor.Y);
			}
		}

		public override SnapLine[] SnapLines
		{
			get
			{
				if (this.Type == DefaultModificationPointType.ElementBody)
				{
					// The body gets the full set of snap lines built from its unmirrored,
					// unrotated type.
					return GetSnapLinesFor(this.Type, this.Element.GlobalSnapLineBounds);
				}

				// Edge and corner snap lines are offered only when the rotation is a multiple of
				// 90° within epsilon and there is no shear. In any other case an empty array is
				// returned, not null.
				if (Math.Abs(this.Element.Transform.RotationAngle % 90) < ElementTransform.ValueChangeEpsilon
					&& Math.Abs(this.Element.Transform.ShearX) < ElementTransform.ValueChangeEpsilon
					&& Math.Abs(this.Element.Transform.ShearY) < ElementTransform.ValueChangeEpsilon)
				{
					return GetSnapLinesFor(RotateModificationPointType(MirrorModificationPointType(this.Type, this.Element.Transform.MirrorH, this.Element.Transform.MirrorV), this.Element.GlobalRotationAngle), this.Element.GlobalSnapLineBounds);
				}

				return new SnapLine[0];
			}
		}

		private ModificationRectangle ModifyRectangle
		{
			get
			{
				// A fresh rectangle is built on each read, at the origin, with the size in mm and
				// the current angle and shear. Reading it twice in CalculateSizeModification
				// therefore yields equal values.
				ModificationRectangle modifyRect = new ModificationRectangle
				{
					Location = new Vector(0, 0),
					Size = new Vector(this.Element.Transform.Size.AsMm.Width, this.Element.Transform.Size.AsMm.Height),
					Angle = this.Element.Transform.RotationAngle,
					ShearX = this.Element.Transform.ShearX,
					ShearY = this.Element.Transform.ShearY
				};
				return modifyRect;
			}
		}

		#endregion

		#region Public methods

		public override void Draw(DrawingContext dc, bool highlight, double zoom)
		{
			// The body has no grip to draw.
			if (this.Type == DefaultModificationPointType.ElementBody)
			{
				return;
			}

			// The flag is true only for corner handles, and only while the aspect ratio is locked.
			// Edge handles never pass it.
			bool preserveAspectRatio = this.Element.ModificationHelper.PreserveAspectRatio &&
																 (this.Type == DefaultModificationPointType.TopLeft ||
																	this.Type == DefaultModificationPointType.TopRight ||
																	this.Type == DefaultModificationPointType.BottomLeft ||
																	this.Type == DefaultModificationPointType.BottomRight);

			DrawInternal(dc, highlight, preserveAspectRatio, zoom, HighlightModificationPointBrush, DefaultModificationPointBrush);
		}

		public override Geometry GetGraphicsPath(double zoom)
		{
			Geometry geometry = null;

			switch (this.Type)
			{
				case DefaultModificationPointType.ElementBody:

					// For an explorable container only a widened outline is hit-testable. Its
					// width is the grip width divided by zoom, so the band keeps the same screen
					// width at every zoom level.
					if (this.Element is Container && ((Container)this.Element).Explorable)
					{
						geometry = new RectangleGeometry(new Rect(this.Element.Transform.Size.AsMm));
						geometry = geometry.GetWidenedPathGeometry(new Pen(Brushes.Black, DefaultModifyPointGripSize.AsMm.Width / zoom));
					}
					else
					{
						geometry = this.Element.CalculateHitTestPath(zoom);
					}

					break;

				case DefaultModificationPointType.Top:
				case DefaultModificationPointType.Bottom:
				case DefaultModificationPointType.Right:
				case DefaultModificationPointType.Left:
					geometry = base.GetGraphicsPath(zoom);
					break;

				case DefaultModificationPointType.TopLeft:
				case DefaultModificationPointType.TopRight:
				case DefaultModificationPointType.BottomLeft:
				case DefaultModificationPointType.BottomRight:

					// With the aspect ratio locked, a corner's hit area becomes the ellipse inside
					// the square grip's bounds.
					geometry = this.Element.ModificationHelper.PreserveAspectRatio ? new EllipseGeometry(base.GetGraphicsPath(zoom).Bounds) : base.GetGraphicsPath(zoom);

					break;
			}

			return geometry;
		}

		public virtual Modification CreateModification(Vector locationDelta, Element[] context)
		{
			if (this.Type == DefaultModificationPointType.ElementBody)
			{
				// A body drag is converted through Element2Global into a global mm vector. A
				// resize keeps its delta as given, and CalcShift later reads that delta along the
				// handle's axes.
				locationDelta = (Vector)this.Element.Element2Global(new UnitPoint(locationDelta, PageUnit.Mm), true).AsMm;

				return new DefaultModification(this, context, DefaultModificationType.Location, locationDelta);
			}

			return new DefaultModification(this, context, DefaultModificationType.Size, locationDelta);
		}

		public SimpleModification CalculateSizeModification(Vector delta, Element[] context)
		{
			var locationDelta = new Vector(delta.X, delta.Y);
			// Resizes a rectangle at the origin, then subtracts the unchanged one. The difference
			// carries only the location and size changes, which become the transform and size
			// deltas.
			ModificationRectangle newRect = ModifyRect(ModifyRectangle, locationDelta);

			ModificationRectangle diff = newRect - ModifyRectangle;
			var sizeDelta = new Vector(diff.Size.X, diff.Size.Y);
			var transformDelta = new Vector(diff.Location.X, diff.Location.Y);
			return new SimpleModification(this, context, transformDelta, sizeDelta);
		}

		#endregion

		#region Private methods

		private static DefaultModificationPointType RotateModificationPointType(DefaultModificationPointType type, double rotationAngle)
		{
			if (type == DefaultModificationPointType.ElementBody)
			{
				return type;
			}

			// Steps are counted in whole 45° units of the adjusted angle and rounded up past
			// 22.5°. Example: 70° gives 1 step plus 1 for a remainder of 25°, so 2 steps; 100°
			// gives 2 steps with a remainder of 10°.
			double adjustedAngle = Angle.AdjustAngle(rotationAngle);
			int stepCount = (int)adjustedAngle / 45;

			if ((adjustedAngle % 45) > 22.5)
			{
				stepCount++;
			}

			DefaultModificationPointType modificationType = type;

			// Each step moves one place along the cycle Top, TopRight, Right, BottomRight, Bottom,
			// BottomLeft, Left, TopLeft.
			for (int i = 0; i < stepCount; i++)
			{
				modificationType = GetNextPointType(modificationType);
			}

			return modificationType;
		}

		/// <summary>
		/// ElementBody and any value not listed are returned unchanged.
		/// </summary>
		private static DefaultModificationPointType GetNextPointType(DefaultModificationPointType type)
		{
			switch (type)
			{
				case DefaultModificationPointType.Top:
					return DefaultModificationPointType.TopRight;
				case DefaultModificationPointType.Bottom:
					return DefaultModificationPointType.BottomLeft;
				case DefaultModificationPointType.Left:
					return DefaultModificationPointType.TopLeft;
				case DefaultModificationPointType.Right:
					return DefaultModificationPointType.BottomRight;
				case DefaultModificationPointType.TopLeft:
					return DefaultModificationPointType.Top;
				case DefaultModificationPointType.BottomRight:
					return DefaultModificationPointType.Bottom;
				case DefaultModificationPointType.TopRight:
					return DefaultModificationPointType.Right;
				case DefaultModificationPointType.BottomLeft:
					return DefaultModificationPointType.Left;
			}

			return type;
		}

		private static DefaultModificationPointType MirrorModificationPointType(DefaultModificationPointType type, bool horizontal, bool vertical)
		{
			if (!horizontal && !vertical)
			{
				return type;
			}

			var mirroredType = type;

			// A horizontal mirror swaps left and right and leaves Top and Bottom as they are. The
			// vertical pass then swaps top and bottom, so both flags together map a corner to its
			// opposite, e.g. TopLeft to TopRight to BottomRight.
			if (horizontal)
			{
				switch (mirroredType)
				{
					case DefaultModificationPointType.Top:
						mirroredType = DefaultModificationPointType.Top;
						break;
					case DefaultModificationPointType.Bottom:
						mirroredType = DefaultModificationPointType.Bottom;
						break;
					case DefaultModificationPointType.Left:
						mirroredType = DefaultModificationPointType.Right;
						break;
					case DefaultModificationPointType.Right:
						mirroredType = DefaultModificationPointType.Left;
						break;
					case DefaultModificationPointType.TopLeft:
						mirroredType = DefaultModificationPointType.TopRight;
						break;
					case DefaultModificationPointType.BottomRight:
						mirroredType = DefaultModificationPointType.BottomLeft;
						break;
					case DefaultModificationPointType.TopRight:
						mirroredType = DefaultModificationPointType.TopLeft;
						break;
					case DefaultModificationPointType.BottomLeft:
						mirroredType = DefaultModificationPointType.BottomRight;
						break;
				}
			}

			if (vertical)
			{
				switch (mirroredType)
				{
					case DefaultModificationPointType.Top:
						mirroredType = DefaultModificationPointType.Bottom;
						break;
					case DefaultModificationPointType.Bottom:
						mirroredType = DefaultModificationPointType.Top;
						break;
					case DefaultModificationPointType.Left:
						mirroredType = DefaultModificationPointType.Left;
						break;
					case DefaultModificationPointType.Right:
						mirroredType = DefaultModificationPointType.Right;
						break;
					case DefaultModificationPointType.TopLeft:
						mirroredType = DefaultModificationPointType.BottomLeft;
						break;
					case DefaultModificationPointType.BottomRight:
						mirroredType = DefaultModificationPointType.TopRight;
						break;
					case DefaultModificationPointType.TopRight:
						mirroredType = DefaultModificationPointType.BottomRight;
						break;
					case DefaultModificationPointType.BottomLeft:
						mirroredType = DefaultModificationPointType.TopLeft;
						break;
				}
			}

			return mirroredType;
		}

		private static Cursor GetCursorFor(DefaultModificationPointType type)
		{
			switch (type)
			{
				case DefaultModificationPointType.ElementBody:
					return Cursors.SizeAll;
				case DefaultModificationPointType.Top:
				case DefaultModificationPointType.Bottom:
					return Cursors.SizeNS;
				case DefaultModificationPointType.Right:
				case DefaultModificationPointType.Left:
					return Cursors.SizeWE;
				case DefaultModificationPointType.TopLeft:
				case DefaultModificationPointType.BottomRight:
					return Cursors.SizeNWSE;
				case DefaultModificationPointType.TopRight:
				case DefaultModificationPointType.BottomLeft:
					return Cursors.SizeNESW;
			}

			// Types not listed get the plain arrow.
			return Cursors.Arrow;
		}

		/// <summary>
		/// Builds lines for each bounds edge the handle touches. The body also adds both center
		/// lines and the center point.
		/// </summary>
		private static SnapLine[] GetSnapLinesFor(DefaultModificationPointType type, Rect bounds)
		{
			var result = new List<SnapLine>();

			switch (type)
			{
				case DefaultModificationPointType.Top:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
					break;
				case DefaultModificationPointType.Bottom:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
					break;
				case DefaultModificationPointType.Left:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
					break;
				case DefaultModificationPointType.Right:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));
					break;
				case DefaultModificationPointType.TopLeft:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
					break;
				case DefaultModificationPointType.TopRight:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));
					break;
				case DefaultModificationPointType.BottomLeft:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
					break;
				case DefaultModificationPointType.BottomRight:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));
					break;
				case DefaultModificationPointType.ElementBody:
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
					result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));
					result.Add(SnapLine.CreateCenterSnapLine(SnapLineOrientation.Horizontal, bounds));
					result.Add(SnapLine.CreateCenterSnapLine(SnapLineOrientation.Vertical, bounds));
					result.Add(SnapLine.CreatePointSnapLine(new Point(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height / 2))));

					break;
			}

			return result.ToArray();
		}

		/// <summary>
		/// Returns the resized rectangle. The formula keeps the opposite edge or corner fixed in
		/// the mirrored, sheared and rotated frame, while the stored Location refers to the
		/// untransformed rectangle.
		/// </summary>
		private ModificationRectangle ModifyRect(ModificationRectangle rect, Vector s)
		{
			Vector t;
			// s goes in as the drag vector. It comes out as the signed location shift, and t as
			// the clamped size change.
			CalcShift(ref s, out t);

			// The transformation is built as mirror, then shear, then rotation; its result depends
			// on this order.
			Matrix transformation = Matrix.Identity;

			if (this.Element.Transform.MirrorH)
			{
				transformation *= MirrorXMatrix;
			}

			if (this.Element.Transform.MirrorV)
			{
				transformation *= MirrorYMatrix;
			}

			// Shear is stored in degrees, so it is negated and converted to radians here. shearY
			// is then passed through AvoidShearSingularity before use.
			double shearX = -rect.ShearX * Math.PI / 180;
			double shearY = -rect.ShearY * Math.PI / 180;
			shearY = ElementTransform.AvoidShearSingularity(shearX, shearY);
			transformation *= new Matrix(1, 0, shearX, 1, 0, 0);
			transformation *= new Matrix(1, shearY, 0, 1, 0, 0);

			transformation.Rotate(rect.Angle);

			var swapedTransformation = Matrix.Identity;

			Vector stepA = (.5 * rect.Size * Subtract(swapedTransformation, transformation)) + rect.Location + (.5 * ((s - t) * transformation));
			Vector scaledSize = (rect.Size + (t));
			// Solves back for the Location that puts the new size's mapped origin at stepA.
			Vector scaledTopLeftPosition = stepA - (.5 * scaledSize * Subtract(swapedTransformation, transformation));

			return new ModificationRectangle(rect.Angle, scaledTopLeftPosition, scaledSize, rect.ShearX, rect.ShearY);
		}

		/// <summary>
		/// Subtracts element by element, offsets included, because Matrix defines no subtraction
		/// operator.
		/// </summary>
		private Matrix Subtract(Matrix m1, Matrix m2)
		{
			return new Matrix(m1.M11 - m2.M11, m1.M12 - m2.M12, m1.M21 - m2.M21, m1.M22 - m2.M22, m1.OffsetX - m2.OffsetX, m1.OffsetY - m2.OffsetY);
		}

		/// <summary>
		/// Returns the correct delta for a size change
		/// </summary>
		private void CalcShift(ref Vector s, out Vector t)
		{
			// The drag is turned into a size change that grows when the handle moves outward. For
			// Top, dragging up by 4 (s.Y = −4) gives t = (0,4) and s = (0,−4), so the top edge
			// moves up 4 while the bottom stays.
			switch (this.Type)
			{
				case DefaultModificationPointType.Top:
					t = CheckMinimumSize(new Vector(0, -s.Y));
					s = new Vector(0, -t.Y);
					break;
				case DefaultModificationPointType.Bottom:
					t = CheckMinimumSize(new Vector(0, s.Y));
					s = new Vector(0, t.Y);
					break;
				case DefaultModificationPointType.Left:
					t = CheckMinimumSize(new Vector(-s.X, 0));
					s = new Vector(-t.X, 0);
					break;
				case DefaultModificationPointType.Right:
					t = CheckMinimumSize(new Vector(s.X, 0));
					s = new Vector(t.X, 0);
					break;
				// Corners go through the minimum-size clamp first and the aspect-ratio clamp
				// second. s is rebuilt from the final t.
				case DefaultModificationPointType.TopLeft:
					t = CheckMinimumSize(new Vector(-s.X, -s.Y));
					t = CheckAspectRatio(t);
					s = new Vector(-t.X, -t.Y);
					break;
				case DefaultModificationPointType.TopRight:
					t = CheckMinimumSize(new Vector(s.X, -s.Y));
					t = CheckAspectRatio(t);
					s = new Vector(t.X, -t.Y);
					break;
				case DefaultModificationPointType.BottomLeft:
					t = CheckMinimumSize(new Vector(-s.X, s.Y));
					t = CheckAspectRatio(t);
					s = new Vector(-t.X, t.Y);
					break;
				case DefaultModificationPointType.BottomRight:
					t = CheckMinimumSize(new Vector(s.X, s.Y));
					t = CheckAspectRatio(t);
					s = new Vector(t.X, t.Y);
					break;
				// The body and other types give no size change, and s is left as passed.
				default:
					t = new Vector(0, 0);
					break;
			}
		}

		/// <summary>
		/// Only shrinking components are clamped, so that the size plus t does not fall below
		/// MinElementSize. Example: width 10 and a minimum of 2 give minWidth = −8, so t.X = −12
		/// becomes −8. If the element is already below the minimum, a negative t is raised to a
		/// positive value.
		/// </summary>
		private Vector CheckMinimumSize(Vector t)
		{
			double minWidth = Element.MinElementSize.AsMm - this.Element.Transform.Size.AsMm.Width;
			double minHeight = Element.MinElementSize.AsMm - this.Element.Transform.Size.AsMm.Height;

			return new Vector(t.X < 0 ? Math.Max(minWidth, t.X) : t.X, t.Y < 0 ? Math.Max(minHeight, t.Y) : t.Y);
		}

		/// <summary>
		/// While the aspect ratio is locked, the side that fell behind is enlarged to restore the
		/// original ratio. Example: 20×10 (ratio 2) with t = (4,1) gives 24×11; since 24/11 &gt; 2,
		/// the height becomes 12 and t = (4,2). When the ratio is unlocked, or either height is not
		/// positive, t is returned unchanged.
		/// </summary>
		private Vector CheckAspectRatio(Vector t)
		{
			double newWidth = this.Element.Transform.Size.AsMm.Width + t.X;
			double newHeight = this.Element.Transform.Size.AsMm.Height + t.Y;

			if (this.Element.ModificationHelper.PreserveAspectRatio)
			{
				if (this.Element.Transform.Size.AsMm.Height > 0 && newHeight > 0)
				{
					double refRatio = this.Element.Transform.Size.Width / this.Element.Transform.Size.Height;

					if (newWidth / newHeight > refRatio)
					{
						newHeight = newWidth / refRatio;
					}
					else
					{
						newWidth = newHeight * refRatio;
					}
				}
			}


			return new Vector(newWidth - this.Element.Transform.Size.AsMm.Width, newHeight - this.Element.Transform.Size.AsMm.Height);
		}

		#endregion

		#region Privates/Internals

		/// <summary>
		/// Mutable rectangle used only within ModifyRect and CalculateSizeModification.
		/// </summary>
		private class ModificationRectangle
		{
			public double Angle;
			public Vector Location;
			public Vector Size;
			public double ShearX;
			public double ShearY;

			public ModificationRectangle()
				: this(0, new Vector(), new Vector(), 0, 0)
			{
			}

			public ModificationRectangle(double angle, Vector location, Vector size, double shearX, double shearY)
			{
				this.Angle = angle;
				this.Location = location;
				this.Size = size;
				this.ShearX = shearX;
				this.ShearY = shearY;
			}

			/// <summary>
			/// Calc difference
			/// </summary>
			public static ModificationRectangle operator -(ModificationRectangle r1, ModificationRectangle r2)
			{
				return new ModificationRectangle
				{
					Location = r1.Location - r2.Location,
					Size = r1.Size - r2.Size
				};
			}
		}

		/// <summary>
		/// Negates x; MirrorYMatrix negates y. They are applied for MirrorH and MirrorV
		/// respectively.
		/// </summary>
		public static readonly Matrix MirrorXMatrix = new Matrix(-1, 0, 0, 1, 0, 0);
		public static readonly Matrix MirrorYMatrix = new Matrix(1, 0, 0, -1, 0, 0);

		#endregion
	}

	#endregion
}
