/*
 * Keeps an element's connection points in a table keyed by point Id, raises Changed after edits,
 * and writes the points to and reads them from a node tree. Each point kind works out its location
 * from its parent element in its own way: a fixed spot on the local bounds, a fraction of the
 * element size, a line end, or a projected 3D CAD point. Each kind can also give a preview
 * location under a pending modification, using the modified matrix and size that the parent's
 * ModificationHelper returns. The copy-on-write collection reads through a shared collection until
 * its first write, and the read-only collection ignores edits made after construction. The base
 * Deserialize always seeds the eight default points before it restores the stored ones, because
 * default points are never written.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Drawing;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Element.Line;

using Zenlelio.WELVIREL.Globals;
using System.Linq;

using System.Runtime.CompilerServices;
using Point = System.Windows.Point;

namespace Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints
{
    /// <summary>
    /// Ids are the table keys, so a collection never holds two points with the same Id, and adding
    /// a point whose Id is already present replaces the old one. A null _InnerTable means the
    /// collection is empty: AddInternal creates it on first use, and Remove and Clear set it back
    /// to null.
    /// </summary>
    public class ConnectionPointCollection : IEnumerable<ConnectionPoint>
    {
        #region Classes

        #region CompatibleConnectionPoint

        /// <summary>
        /// Holds a relative position as PointF fractions of the parent's size, plus an Id. It
        /// serializes to the same "Id" and "RelativeLocation" layout that RelativeConnectionPoint
        /// uses.
        /// </summary>
        public class CompatibleConnectionPoint : ConnectionPoint
        {
            #region Variablen

            private int _Id;
            private PointF _Point;

            #endregion

            #region Konstruktor
            /// <summary>
            /// The collection's Deserialize creates points with Activator.CreateInstance(type),
            /// which needs this public parameterless constructor; the fields are then filled by
            /// Deserialize.
            /// </summary>
            public CompatibleConnectionPoint()
            {

            }

            public CompatibleConnectionPoint(PointF p, int id)
            {
                _Id = id;
                _Point = p;
            }

            #endregion

            #region Methoden
            public PointF RelativePosition
            {
                get
                {
                    return _Point;
                }
            }

            #endregion

            #region override

            public override int Id
            {
                get
                {
                    return _Id;
                }
            }

            /// <summary>
            /// Scales the stored fractions by the parent's Transform size, for example (0.5, 0.25)
            /// on a 40 × 20 element gives (20, 5). It reads parent.Transform directly, so it
            /// expects a non-null parent.
            /// </summary>
            public override UnitPoint GetLocation(Element parent)
            {
                return new UnitPoint(_Point.X * parent.Transform.Size.Width, _Point.Y * parent.Transform.Size.Height);
            }

            /// <summary>
            /// The floats are widened to double on write and narrowed back to float by Deserialize.
            /// </summary>
            public override void Serialize(IWritableNode node)
            {
                node.WriteIntegerElement("Id", Id);
                node.PushNode("RelativeLocation");
                node.WriteDoubleAttribute("X", _Point.X);
                node.WriteDoubleAttribute("Y", _Point.Y);
                node.PopNode();
            }

            /// <summary>
            /// Called once for each child node of the point's "Point" node; a node with any other
            /// name is ignored, so the order of Id and location does not matter.
            /// </summary>
            public override void Deserialize(IReadableNode node)
            {
                switch (node.Name)
                {
                    case "Id":
                        _Id = node.ReadIntegerElement();
                        break;
                    case "RelativeLocation":
                        _Point = new PointF((float)node.ReadDoubleAttribute("X"), (float)node.ReadDoubleAttribute("Y"));
                        break;
                }
            }
            #endregion


        }

        #endregion

        #endregion

        #region Variablen

        /// <summary>
        /// Shared static instances in a fixed order; the same objects go into every collection that
        /// gets defaults. Their Ids are the DefaultConnectionPointType values cast to int, and
        /// Deserialize re-adds them from this array because they are never serialized.
        /// </summary>
        private static readonly ConnectionPoint[] _DefaultConnectionPoints = new ConnectionPoint[] {
            DefaultConnectionPoint.Top,
            DefaultConnectionPoint.Left,
            DefaultConnectionPoint.Bottom,
            DefaultConnectionPoint.Right,
            DefaultConnectionPoint.TopLeft,
            DefaultConnectionPoint.TopRight,
            DefaultConnectionPoint.BottomRight,
            DefaultConnectionPoint.BottomLeft
        };

        /// <summary>
        /// Starts as Empty so OnChanged can invoke it without a null check; Add and Remove return a
        /// value that replaces this field rather than changing it in place.
        /// </summary>
        private WeakEventHandler<EventArgs> _Changed = WeakEventHandler<EventArgs>.Empty;

		#region InnerCollection

		/// <summary>
		/// Null stands for an empty collection; every reader checks for null before touching it.
		/// </summary>
		private Dictionary<int, ConnectionPoint> _InnerTable;

		#endregion
		#endregion

		#region Konstruktor

		public ConnectionPointCollection()
        {
			
        }

		/// <summary>
		/// Add is virtual, so a subclass override runs here; Changed is raised, but nothing can
		/// have subscribed yet.
		/// </summary>
		public ConnectionPointCollection(params ConnectionPoint[] pts)
		{
			Add(pts);
		}

		#endregion

		#region Events

		/// <summary>
		/// MethodImplOptions.Synchronized on these instance accessors locks on the collection
		/// itself, so concurrent subscribe and unsubscribe calls do not lose each other's
		/// reassignment of _Changed.
		/// </summary>
		public event EventHandler<EventArgs> Changed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_Changed = _Changed.Add(value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_Changed = _Changed.Remove(value);
			}
		}

		#endregion

		#region Properties 

		/// <summary>
		/// Returns null, rather than throwing, both for an unknown Id and for an empty collection
		/// whose table is null.
		/// </summary>
		public virtual ConnectionPoint this[int id]
        {
            get
			{
				ConnectionPoint result = null;
				if (_InnerTable != null && _InnerTable.ContainsKey(id))
				{
					result = _InnerTable[id];
				}

                return result;
            }
        }

        public virtual int Count
        {
            get
            {
				if (_InnerTable == null)
				{
					return 0;
				}

				return _InnerTable.Count;
			}
        }

        #endregion

        #region public methods
        #region add/remove/clear/contains/getenumerator

        /// <summary>
        /// Inserts all points first and then raises Changed once per call, not once per point.
        /// Within one call, a later point with a repeated Id wins: Add(a, b) with both Ids 3 leaves
        /// only b.
        /// </summary>
        public virtual void Add(params ConnectionPoint[] pts)
        {
			AddInternal(pts);
			OnChanged();
		}

        /// <summary>
        /// Same insertion as Add but raises no Changed event, which lets a caller insert without
        /// notifying subscribers.
        /// </summary>
        public virtual void AddSilent(params ConnectionPoint[] pts)
        {
			AddInternal(pts);
        }

        private void AddInternal(params ConnectionPoint[] pts)
        {
			if (_InnerTable == null)
			{
				_InnerTable = new Dictionary<int, ConnectionPoint>();
			}

            foreach (var pt in pts)
            {
                _InnerTable[pt.Id] = pt;
            }
		}

        /// <summary>
        /// Removes by Id, so any stored point that shares pt's Id is removed even if it is a
        /// different object. Dropping an emptied table keeps the rule that an empty collection has
        /// a null table. Changed is raised even when nothing was removed.
        /// </summary>
        public virtual void Remove(ConnectionPoint pt)
        {
			_InnerTable?.Remove(pt.Id);
			if (_InnerTable != null && _InnerTable.Count == 0)
			{
				_InnerTable = null;
			}
			OnChanged();
        }

        public virtual bool Contains(int id)
        {
            return _InnerTable != null && _InnerTable.ContainsKey(id);
        }

        private void OnChanged()
        {
            _Changed.Invoke(this, EventArgs.Empty);
		}

        /// <summary>
        /// Raises Changed even if the collection was already empty.
        /// </summary>
        public virtual void Clear()
        {
			_InnerTable = null;
			OnChanged();
		}

        /// <summary>
        /// Reads _InnerTable once when enumeration starts, so a Clear during enumeration leaves the
        /// old table being walked. A Remove that leaves points behind changes that same dictionary,
        /// and the next MoveNext then throws InvalidOperationException. The order is the
        /// dictionary's enumeration order, not Id order.
        /// </summary>
        public virtual IEnumerator<ConnectionPoint> GetEnumerator()
        {
			if (_InnerTable != null)
			{
				foreach (var pt in _InnerTable.Values)
				{
					yield return pt;
				}
			}
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion

        #region static Methods 

        /// <summary>
        /// Finds the smallest Id in one pass and then looks it up through the virtual indexer, so
        /// it also works on copy-on-write wrappers; for Ids {5, 2, 7} it returns the point with Id
        /// 2. An empty collection gives null.
        /// </summary>
        public static ConnectionPoint GetFirst(ConnectionPointCollection collection)
        {
            ConnectionPoint pt = null;
            if (collection.Count > 0)
            {
                int minId = int.MaxValue;
                foreach (var point in collection)
                {
                    minId = Math.Min(point.Id, minId);
                }
                pt = collection[minId];
            }
            return pt;
        }

        /// <summary>
        /// Goes through Add, so Changed is raised once, and any existing point whose Id equals a
        /// default Id is replaced by the default.
        /// </summary>
        public static void AddDefaultConnectionPoints(ConnectionPointCollection collection)
        {
            collection.Add(_DefaultConnectionPoints);
        }

        /// <summary>
        /// Returns one past the largest Id, so gaps are never reused: Ids {0, 3} give 4, and an
        /// empty collection gives 0.
        /// </summary>
        public static int GenerateID(ConnectionPointCollection collection)
        {
            if (collection.Count == 0)
            {
                return 0;
            }
            return collection.Max(p => p.Id) + 1;
        }

        /// <summary>
        /// True only when the count is exactly 8 and every point compares equal to one of the eight
        /// static defaults; an empty collection gives false.
        /// </summary>
        public static bool HasDefaultConnectionPointsOnly(ConnectionPointCollection collection) => collection.Count == 8 &&
                                                                                                  collection.All(pt => pt == DefaultConnectionPoint.Top ||
                                                                                                                       pt == DefaultConnectionPoint.Left ||
                                                                                                                       pt == DefaultConnectionPoint.Bottom ||
                                                                                                                       pt == DefaultConnectionPoint.Right ||
                                                                                                                       pt == DefaultConnectionPoint.TopLeft ||
                                                                                                                       pt == DefaultConnectionPoint.TopRight ||
                                                                                                                       pt == DefaultConnectionPoint.BottomLeft ||
                                                                                                                       pt == DefaultConnectionPoint.BottomRight);

        #endregion

        #region Serialize/Deserialize

        /// <summary>
        /// Points whose NeedsSerialization is false, such as default and line points, are skipped.
        /// Each written point gets its own "Point" node with type info first, which Deserialize
        /// needs to create the right point class.
        /// </summary>
        public virtual void Serialize(IWritableNode node)
        {
            foreach(var pt in this)
            {
                if (pt.NeedsSerialization)
                {
                    node.PushNode("Point");

                    node.WriteTypeInfo(pt);
                    pt.Serialize(node);
                    node.PopNode();
                }

            }
        }

        /// <summary>
        /// Reads every stored point into a temporary list before touching _InnerTable, so if
        /// creating or reading a point throws, the current contents stay as they were. Changed is
        /// not raised.
        /// </summary>
        public virtual void Deserialize(IReadableNode node)
        {
            var tempList = new List<ConnectionPoint>();

            foreach (var pointNode in node.ReadNodes("Point"))
            {
                var type = pointNode.ReadTypeInfo("Type");
                // DefaultConnectionPoint entries and unreadable types are skipped; the defaults
                // come from the static array below instead.
                if (type != null && type != typeof(DefaultConnectionPoint))
                {
                    var pt = (ConnectionPoint)Activator.CreateInstance(type);
                    // Each child node goes to the point's Deserialize, which picks out the nodes
                    // it knows by name.
                    foreach (var valueNode in pointNode.ReadNodes())
                    {
                        pt.Deserialize(valueNode);
                    }
                    tempList.Add(pt);
                }
            }

            // Replaces the whole table, so points present before the call are dropped.
            _InnerTable = new Dictionary<int, ConnectionPoint>();

            // Defaults go in first so that a stored point with the same Id overrides the default
            // in the next step.
            Array.ForEach(_DefaultConnectionPoints, pt => _InnerTable[pt.Id] = pt);

            tempList.ForEach(pt => _InnerTable[pt.Id] = pt);
		}
		#endregion
	}

	/// <summary>
	/// Forwards every read to the shared inner collection until the first write. It then copies the
	/// inner points into its own table and drops the reference, so writes never reach the shared
	/// collection. Serialize is inherited and walks this object's enumerator, so it writes the
	/// inner points while no write has happened. A null inner collection makes it act as a plain
	/// empty collection.
	/// </summary>
	public class CopyOnWriteConnectionPointCollection : ConnectionPointCollection
	{
        #region Variablen

        private ConnectionPointCollection _InnerCollection;

        #endregion

        public CopyOnWriteConnectionPointCollection(ConnectionPointCollection innerCollection)
        {
            _InnerCollection = innerCollection;
        }

        public override ConnectionPoint this[int id]
        {
            get
            {
                if (_InnerCollection != null)
                {
                    return _InnerCollection[id];
                }

                return base[id];
            }
        }

        public override int Count
        {
            get
            {
                if (_InnerCollection != null)
                {
                    return _InnerCollection.Count;
                }
                return base.Count;
			}
        }

        /// <summary>
        /// The copy has to happen before the base call, so the added points land on top of the
        /// inner points and not in an empty table.
        /// </summary>
        public override void Add(params ConnectionPoint[] pts)
        {
            CopyOnWrite();
            base.Add(pts);
        }

        public override void AddSilent(params ConnectionPoint[] pts)
        {
			CopyOnWrite();
			base.AddSilent(pts);
		}

        /// <summary>
        /// Copying first means the removal applies to the copied points, while the shared inner
        /// collection keeps the point.
        /// </summary>
        public override void Remove(ConnectionPoint pt)
        {
            CopyOnWrite();
            base.Remove(pt);
        }

        public override bool Contains(int id)
        {
			if (_InnerCollection != null)
			{
				return _InnerCollection.Contains(id);
			}
			return base.Contains(id);
		}

        /// <summary>
        /// Copies first and then clears, so after this the wrapper is empty and detached from the
        /// inner collection, which stays unchanged.
        /// </summary>
        public override void Clear()
        {
            CopyOnWrite();
            base.Clear();
        }

        /// <summary>
        /// Runs at most once, because setting _InnerCollection to null turns later calls into
        /// no-ops and switches all reads to the base table. Each copied point goes through
        /// base.Add, which raises this collection's Changed for that point.
        /// </summary>
        private void CopyOnWrite()
        {
            if (_InnerCollection != null)
            {
                foreach (var pt in _InnerCollection)
                {
                    base.Add(pt);
                }
                _InnerCollection = null;
            }
        }

        /// <summary>
        /// Returns the inner collection's own enumerator, so until the first write, enumeration
        /// sees the shared points in the inner collection's order.
        /// </summary>
        public override IEnumerator<ConnectionPoint> GetEnumerator()
        {
            if (_InnerCollection != null)
            {
                return _InnerCollection.GetEnumerator();
            }
            return base.GetEnumerator();
        }
    }

    /// <summary>
    /// One of eight fixed positions on the parent's local bounds, chosen by
    /// DefaultConnectionPointType; the Id is that type's integer value.
    /// </summary>
    public class DefaultConnectionPoint : ConnectionPoint
    {
        #region Static
        public static readonly DefaultConnectionPoint Top = new DefaultConnectionPoint(DefaultConnectionPointType.Top);
        public static readonly DefaultConnectionPoint Left = new DefaultConnectionPoint(DefaultConnectionPointType.Left);
        public static readonly DefaultConnectionPoint Bottom = new DefaultConnectionPoint(DefaultConnectionPointType.Bottom);
        public static readonly DefaultConnectionPoint Right = new DefaultConnectionPoint(DefaultConnectionPointType.Right);
        public static readonly DefaultConnectionPoint TopLeft = new DefaultConnectionPoint(DefaultConnectionPointType.TopLeft);
        public static readonly DefaultConnectionPoint TopRight = new DefaultConnectionPoint(DefaultConnectionPointType.TopRight);
        public static readonly DefaultConnectionPoint BottomRight = new DefaultConnectionPoint(DefaultConnectionPointType.BottomRight);
        public static readonly DefaultConnectionPoint BottomLeft = new DefaultConnectionPoint(DefaultConnectionPointType.BottomLeft);

        #endregion

        #region Vars

        private DefaultConnectionPointType _Type;

        #endregion

        #region ctors

        /// <summary>
        /// Leaves _Type at the enum's default value until Deserialize reads a "Type" node.
        /// </summary>
        public DefaultConnectionPoint()
        {

        }

        public DefaultConnectionPoint(DefaultConnectionPointType type)
        {
            _Type = type;
        }

        #endregion
        #region Properties

        public override int Id
        {
            get
            {
                return (int)_Type;
            }
        }

        /// <summary>
        /// Always false, so the collection's Serialize never writes these points and never reaches
        /// the Serialize override below; the collection's Deserialize restores them from its static
        /// array.
        /// </summary>
        public override bool NeedsSerialization
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always true; the setter ignores the value it is given.
        /// </summary>
        public override bool OptimizeConnectionPointEnabled
        {
            get
            { 
                return true; 
            }
            set
            {
            }
        }

        public DefaultConnectionPointType Type
        {
            get
            {
                return _Type;
            }
        }

        #endregion

        /// <summary>
        /// A null parent gives UnitPoint.Zero; otherwise the position is taken from the parent's
        /// local bounds.
        /// </summary>
        public override UnitPoint GetLocation(Element parent)
        {
            var result = UnitPoint.Zero;

			if (parent != null)
			{
				var bounds = parent.GetBounds(BoundsReference.Local);
				result = GetLocation(bounds);
            }
            
            return result;
		}

        /// <summary>
        /// Builds the parent's path at the modified size, places the point on that path's bounds,
        /// and then maps it through the modified matrix into mm. When no modified matrix is
        /// returned, the base preview location is used. The parent is used without a null check.
        /// </summary>
        public override UnitPoint GetGlobalPreviewLocation(Element parent, Modification modification)
        {
            var modifiedMatrix = parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);

            if (modifiedMatrix != null)
            {
                var matrix = modifiedMatrix.Item1;
                var size = modifiedMatrix.Item2;
                var path = parent.CalculateElementPath(size);
                var absolutePosition = GetLocation(path.Bounds);
                absolutePosition = new UnitPoint(matrix.Transform(absolutePosition.AsMm), PageUnit.Mm);

                return absolutePosition;
            }

            return base.GetGlobalPreviewLocation(parent, modification);
        }

        /// <summary>
        /// The values are read as mm. For bounds Left 10, Top 20, Width 40, Height 30: Top gives
        /// (30, 20), Right gives (50, 35), BottomLeft gives (10, 50). A type outside these eight
        /// cases gives Zero.
        /// </summary>
        protected virtual UnitPoint GetLocation(Rect bounds)
        {
            var result = UnitPoint.Zero;

            switch (Type)
            {
                case DefaultConnectionPointType.Top:
                    result = new UnitPoint(bounds.Left + bounds.Width / 2, bounds.Top, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.Bottom:
                    result = new UnitPoint(bounds.Left + bounds.Width / 2, bounds.Bottom, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.Left:
                    result = new UnitPoint(bounds.Left, bounds.Top + bounds.Height / 2, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.Right:
                    result = new UnitPoint(bounds.Right, bounds.Top + bounds.Height / 2, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.TopLeft:
                    result = new UnitPoint(bounds.TopLeft, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.TopRight:
                    result = new UnitPoint(bounds.TopRight, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.BottomRight:
                    result = new UnitPoint(bounds.BottomRight, PageUnit.Mm);
                    break;
                case DefaultConnectionPointType.BottomLeft:
                    result = new UnitPoint(bounds.BottomLeft, PageUnit.Mm);
                    break;
            }
            return result;
        }

        public override void Serialize(IWritableNode node)
        {
            node.WriteEnumElement("Type", Type);
		}

        public override void Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "Type":
                    _Type = node.ReadEnumElement<DefaultConnectionPointType>();
                    break;
            }
        }
    }

    /// <summary>
    /// Stores its position as fractions of the image's SelritraSize, measured from SelritraLocation
    /// minus Transform.Location.
    /// </summary>
    public class ImageConnectionPoint : RelativeConnectionPoint
    {
        #region ctors

        public ImageConnectionPoint()
        {

        }

        public ImageConnectionPoint(Point relativeLocation, int id) : base(relativeLocation, id)
        {
        }

        public ImageConnectionPoint(ImageElement image, UnitPoint globalLocation, int id) : base(CalculateLocation(image, globalLocation), id)
        {

        }

        /// <summary>
        /// The inverse of GetLocation: convert the global point to element space, remove the
        /// offset, and divide by SelritraSize. For example, with size 100 × 50, offset (10, 5) and
        /// local point (60, 30), the result is (0.5, 0.5).
        /// </summary>
        private static Point CalculateLocation(ImageElement image, UnitPoint globalLocation)
        {
            var localLocation = image.Global2Element(globalLocation, false);
            localLocation -= image.SelritraLocation - image.Transform.Location;

            return new Point(localLocation.X / image.SelritraSize.Width, localLocation.Y / image.SelritraSize.Height);
        } 

        #endregion

        /// <summary>
        /// Any parent that is not an ImageElement gives UnitPoint.Zero. For an image, the result is
        /// the fractions times SelritraSize plus the offset, so (0.5, 0.5) with the numbers above
        /// gives back (60, 30).
        /// </summary>
        public override UnitPoint GetLocation(Element parent)
        {
            if (parent is ImageElement image)
            {
                return new UnitPoint(RelativeLocation.X * image.SelritraSize.Width, RelativeLocation.Y * image.SelritraSize.Height) +
                                  (image.SelritraLocation - image.Transform.Location);
            }

            return UnitPoint.Zero;
        }

        /// <summary>
        /// A trimming modification leaves the point where it currently is globally. For other
        /// modifications, the current element position is turned into a ratio of the Transform size
        /// and then scaled to the modified path bounds. For example, x 30 on width 60 gives 0.5,
        /// which becomes 40 on a path 80 wide before it is mapped through the matrix.
        /// </summary>
        public override UnitPoint GetGlobalPreviewLocation(Element parent, Modification modification)
        {
            UnitPoint? resultLocation = null;
            if (modification is ImageTrimmingModification)
            {
                resultLocation = GetGlobalLocation(parent);
            }
            else
            {
                var modifiedMatrix = parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);
                if (modifiedMatrix != null)
                {
                    var matrix = modifiedMatrix.Item1;
                    var size = modifiedMatrix.Item2;
                    var path = parent.CalculateElementPath(size);
                    var pathBounds = path.Bounds;

                    var alignedLocation = GetLocation(parent);
                    var widthScale = (alignedLocation.X.AsMm / parent.Transform.Size.Width.AsMm);
                    var heightScale = (alignedLocation.Y.AsMm / parent.Transform.Size.Height.AsMm);
                    alignedLocation = new UnitPoint(widthScale * pathBounds.Width,
                        heightScale * pathBounds.Height, PageUnit.Mm);
                    resultLocation = new UnitPoint(matrix.Transform(alignedLocation.AsMm),
                        PageUnit.Mm);
                }
            }
            return resultLocation ?? base.GetGlobalPreviewLocation(parent, modification);
        }
    }

    /// <summary>
    /// Attached to one end of a line. The Id is 0 for Start and 1 for every other EdgeType. There
    /// is no parameterless constructor, which fits NeedsSerialization always being false: the
    /// collection never writes or re-creates these points.
    /// </summary>
    public class LineConnectionPoint : ConnectionPoint
    {
        #region ctors

        public LineConnectionPoint(EdgeType edgeType)
        {
            EdgeType = edgeType;
        }

        #endregion

        public EdgeType EdgeType { get; private set; }

        public override int Id
        {
            get
            {
                return (EdgeType == EdgeType.Start) ? 0 : 1;
            }
        }

        public override bool NeedsSerialization
        {
            get
            {
                return false;
            }
        }

        public override bool OptimizeConnectionPointEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Any parent that is not a LineElement, and any EdgeType other than Start or End, gives
        /// UnitPoint.Zero; otherwise the matching edge location is returned as it is.
        /// </summary>
        public override UnitPoint GetLocation(Element parent)
        {
            var lineElement = parent as LineElement;
            if (lineElement != null)
            {
                var lineElementEdges = lineElement.Edges;

                switch (EdgeType)
                {
                    case EdgeType.Start:
                        return lineElementEdges.StartEdge.Location;
                    case EdgeType.End:
                        return lineElementEdges.EndEdge.Location;
                    default:
                        return UnitPoint.Zero;
                }
            }
            return UnitPoint.Zero;
        }
    }

    /// <summary>
    /// Holds a 3D CAD point and an Id; its 2D location comes from projecting the CAD point through
    /// a parent that implements ISelritraInfoProvider.
    /// </summary>
    public class SelritraConnectionPoint : ConnectionPoint
    {
        #region Variablen

        private int _Id;
        private System.Windows.Media.Media3D.Point3D _CadLocation;

        #endregion

        #region Konstruktor

        public SelritraConnectionPoint()
        {

        }

        public SelritraConnectionPoint(System.Windows.Media.Media3D.Point3D vec, int id)
        {
            _Id = id;
            _CadLocation = vec;
        }

        #endregion

        #region Methoden


        public System.Windows.Media.Media3D.Point3D CadLocation
        {
            get
            {
                return _CadLocation;
            }
        }

        #endregion

        #region override
        public override int Id
        {
            get
            {
                return _Id;
            }
        }

        public override UnitPoint GetLocation(Element parent)
        {
            return GetLocation(parent, CadLocation);
		}

		/// <summary>
		/// A parent that is not an ISelritraInfoProvider, or that cannot project the CAD point, gives
		/// the origin.
		/// </summary>
		public static UnitPoint GetLocation(Element parent, System.Windows.Media.Media3D.Point3D cadLocation)
		{
			var resultLocation = UnitPoint.Zero;
			var selritra = parent as ISelritraInfoProvider;
			if (selritra != null)
			{
				UnitPoint? selritraPoint = selritra.SelritraTransform(cadLocation);
				if (selritraPoint != null)
				{
					resultLocation = selritraPoint.Value;
				}
			}

			return resultLocation;
		}

		public override UnitPoint GetGlobalPreviewLocation(Element parent, Modification modification)
		{
            UnitPoint? resultLocation = null;
            // The trimming branch applies only when this image is the one being trimmed. Trimming
            // of any other element falls through to the general SelritraTransform branch.
            if (modification is ImageTrimmingModification && modification.Source == parent)
            {
                // A trimmed parent that is not an ImageElement, or a missing modified matrix,
                // leaves the result null and falls through to the base preview location.
                var image = parent as ImageElement;
                var modifiedMatrix = parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);
                if (image != null && modifiedMatrix != null)
                {
                    var relativMatrix = modifiedMatrix.Item1;
                    var size = modifiedMatrix.Item2;

                    UnitPoint? relativeLocation = null;
                    // A visible point keeps the base preview location. A hidden one is projected
                    // with the extra true argument and then converted from element space to global
                    // space.
                    if (image.IsPointVisible(CadLocation))
                    {
                        relativeLocation = base.GetGlobalPreviewLocation(parent, modification);
                    }
                    else
                    {
                        var relativeElementLocation = image.SelritraTransform(CadLocation, true);
                        if (relativeElementLocation != null)
                        {
                            relativeLocation = parent.Element2Global(relativeElementLocation.Value, false);
                        }
                    }

                    if (relativeLocation != null)
                    {
                        var path = parent.CalculateElementPath(size);
                        // add relative trimming matrix to transformation
                        path.Transform = new System.Windows.Media.MatrixTransform(path.Transform.Value * relativMatrix);

                        // FillContains with tolerance 0 tests whether the point lies inside the
                        // trimmed outline. A point outside it snaps to where the relative matrix
                        // maps the origin (0, 0).
                        if (path.FillContains(relativeLocation.Value.AsMm, 0, System.Windows.Media.ToleranceType.Absolute))
                        {
                            resultLocation = relativeLocation;
                        }
                        else
                        {
                            resultLocation = new UnitPoint(relativMatrix.Transform(new Point(0, 0)),
                                PageUnit.Mm);
                        }
                    }

                }
            }
            else if (parent is ISelritraInfoProvider)
            {
                // For other modifications, the CAD point is projected at origin Zero with the
                // modified size and then mapped through the modified matrix into mm. A null
                // projection falls back to the base preview location.
                var modifiedMatrix = parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);

                if (modifiedMatrix != null)
                {
                    var matrix = modifiedMatrix.Item1;
                    var size = modifiedMatrix.Item2;
                    var absolutePosition = ((ISelritraInfoProvider) parent).SelritraTransform(CadLocation, UnitPoint.Zero, size);

                    if (absolutePosition != null)
                    {
                        resultLocation = new UnitPoint(matrix.Transform(absolutePosition.Value.AsMm),
                            PageUnit.Mm);
                    }
                }
            }
            return resultLocation ?? base.GetGlobalPreviewLocation(parent, modification);
        }

		/// <summary>
		/// Writes the Id as an element and the three CAD coordinates as attributes of one
		/// "CadLocation" node, which is the layout Deserialize reads back.
		/// </summary>
		public override void Serialize(IWritableNode node)
        {
            node.WriteIntegerElement("Id", Id);
            node.PushNode("CadLocation");
            node.WriteDoubleAttribute("X", CadLocation.X);
            node.WriteDoubleAttribute("Y", CadLocation.Y);
            node.WriteDoubleAttribute("Z", CadLocation.Z);
            node.PopNode();
        }

		public override void Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "Id":
					_Id = node.ReadIntegerElement();
					break;
				case "CadLocation":
					_CadLocation = new System.Windows.Media.Media3D.Point3D(node.ReadDoubleAttribute("X"), node.ReadDoubleAttribute("Y"), node.ReadDoubleAttribute("Z"));
					break;
			}
		}

		#endregion
    }

    /// <summary>
    /// Holds the points given to its constructor and ignores later edits without reporting
    /// anything. Serialize is inherited unchanged, while Deserialize does nothing.
    /// </summary>
    public class ReadOnlyConnectionPointCollection : ConnectionPointCollection
    {
        #region ctors

        public ReadOnlyConnectionPointCollection(params ConnectionPoint[] connectionPoints)
        {
            // Calls base.Add explicitly because this class's own Add override does nothing.
            base.Add(connectionPoints);
        }

        #endregion

        #region overrides

        public override void Add(params ConnectionPoint[] pts)
        {
        }

        public override void AddSilent(params ConnectionPoint[] pts)
        {
        }

        public override void Remove(ConnectionPoint pt)
        {
        }

        public override void Clear()
        {
        }

        public override void Deserialize(IReadableNode node)
        {
            // kann nichts lesen
        }

        #endregion
    }

    /// <summary>
    /// Stores its position as fractions of the parent's Transform size. For example, (0.25, 1) on
    /// an 80 × 40 element gives (20, 40).
    /// </summary>
    public class RelativeConnectionPoint : ConnectionPoint
    {
        #region Variablen

        private int _Id;
        private Point _RelativeLocation;

        #endregion

        #region Konstruktor

        public RelativeConnectionPoint()
        {

        }

        public RelativeConnectionPoint(Point relativeLocation, int id)
        {
            _Id = id;
            _RelativeLocation = relativeLocation;
        }

        #endregion

        #region Methoden


        public Point RelativeLocation
        {
            get
            {
                return _RelativeLocation;
            }
        }

        #endregion

        #region override
        public override int Id
        {
            get
            {
                return _Id;
            }
        }

        /// <summary>
        /// A null parent gives UnitPoint.Zero.
        /// </summary>
        public override UnitPoint GetLocation(Element parent)
        {
			if (parent != null)
			{
				return new UnitPoint(RelativeLocation.X * parent.Transform.Size.Width, RelativeLocation.Y * parent.Transform.Size.Height);
			}
            return UnitPoint.Zero;
		}

		/// <summary>
		/// Applies the same fractions to the bounds of the path built at the modified size, then
		/// maps the result through the modified matrix into mm. When no modified matrix is
		/// returned, the base preview location is used.
		/// </summary>
		public override UnitPoint GetGlobalPreviewLocation(Element parent, Modification modification)
		{
            UnitPoint? resultLocation = null;
            var modifiedMatrix = parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);
			if (modifiedMatrix != null)
			{
				var matrix = modifiedMatrix.Item1;
				var size = modifiedMatrix.Item2;
				var path = parent.CalculateElementPath(size);
				var pathBounds = path.Bounds;
				var alignedLocation = new UnitPoint(RelativeLocation.X * pathBounds.Width,
					RelativeLocation.Y * pathBounds.Height, PageUnit.Mm);
				resultLocation = new UnitPoint(matrix.Transform(alignedLocation.AsMm),
					PageUnit.Mm);
			}
            return resultLocation ?? base.GetGlobalPreviewLocation(parent, modification);
        }

		public override void Serialize(IWritableNode node)
        {
            node.WriteIntegerElement("Id", Id);
            node.PushNode("RelativeLocation");
            node.WriteDoubleAttribute("X", RelativeLocation.X);
            node.WriteDoubleAttribute("Y", RelativeLocation.Y);
            node.PopNode();
        }

		/// <summary>
		/// As in the other point kinds, this is called once per child node, and names it does not
		/// know are ignored.
		/// </summary>
		public override void Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "Id":
					_Id = node.ReadIntegerElement();
					break;
				case "RelativeLocation":
					_RelativeLocation = new Point(node.ReadDoubleAttribute("X"), node.ReadDoubleAttribute("Y"));
					break;
			}
		}

		#endregion
    }
}
