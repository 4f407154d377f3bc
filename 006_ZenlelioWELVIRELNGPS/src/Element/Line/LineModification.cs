/*
 * Describes one change to a line at a modification point. It can be a plain move of an edge by a
 * delta, a snap to a connection point, or a placement at a 3D point on a target element. The
 * latter two constructors leave the delta as a zero vector.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	public class LineModification : Modification
	{
		public LineModification( LineModificationPoint modPoint, Element[] context, Vector edgeLocationDelta )
			: base( modPoint, context )
		{
			this.EdgeLocationDelta = edgeLocationDelta;
		}

		public LineModification( LineModificationPoint modPoint, Element[] context, ModificationHelper.ConnectionPointInfo connectionPoint )
			: this( modPoint, context, new Vector() )
		{
			this.ConnectionPoint = connectionPoint;
		}

		public LineModification( LineModificationPoint modPoint, Element[] context, Element selritraPointTargetElement, Point3D selritraPoint )
			: this( modPoint, context, new Vector() )
		{
			this.SelritraPointTargetElement = selritraPointTargetElement;
			this.SelritraPoint = selritraPoint;
		}

		public Vector EdgeLocationDelta { get; }

		public ModificationHelper.ConnectionPointInfo ConnectionPoint { get; }

		public Point3D? SelritraPoint { get; }

		public Element SelritraPointTargetElement { get; }

		/// <summary>
		/// True only for modifications created with the connection-point constructor.
		/// </summary>
		public bool IsConnected => this.ConnectionPoint != null;
	}
}
