/*
 * Models one point of a line element, with a stored position and an optional binding, by element
 * ID and connection point ID, to a connection point of another element on the page. An edge learns
 * its owning collection through SetEdgeCollection. Through that collection it reaches the parent
 * line, which converts between global and line coordinates and receives OnEdgeChanged. Reading
 * Location re-derives the position from a resolvable binding, so the edge follows the element it
 * is attached to. Connect accepts only start or end edges and then re-runs
 * OptimizeConnectionPoints on every edge, which can rebind to a nearer point.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	[DebuggerDisplay("{" + nameof(Location) + "}")]
	public class Edge
	{
		/// <summary>
		/// Re-entrancy guard for the Location getter: a nested read of Location during a
		/// recalculation returns the cached _Location instead of recursing.
		/// </summary>
		private bool _CalculatingLocation;
		public Edge() : this(UnitPoint.Zero)
		{
		}

		/// <summary>
		/// Cached position in the parent line's coordinates; Deserialize writes it directly, so
		/// loading raises no change notification.
		/// </summary>
		internal UnitPoint _Location = UnitPoint.Zero;

		public Edge(UnitPoint location)
		{
			_Location = location;
			Disconnect();
		}

		public EdgeCollection EdgeCollection { get; private set; }

		public ElementID ConnectedElementID { get; private set; }

		public int ConnectionPointID { get; private set; }

		public bool ElementConnectionSpecified
		{
			get { return ConnectedElementID != ElementID.Empty; }
		}

		public bool ElementConnectionValid
		{
			// True only when the ID resolves on the parent's page and that element still has the
			// stored connection point.
			get { return FindConnectedElement() != null; }
		}

		public UnitPoint Location
		{
			get
			{
				if (_CalculatingLocation == false)
				{
					_CalculatingLocation = true;

					// When bound, the connection point's global position is converted into the
					// parent line's coordinates, and the parent is notified only if the cached
					// value actually moved.
					var connectedElement = FindConnectedElement();
					if (connectedElement != null)
					{
						var oldLocation = _Location;
						_Location = EdgeCollection.Parent.Global2Element(connectedElement.ConnectionPoints[ConnectionPointID].GetGlobalLocation(connectedElement), false);

						if (oldLocation != _Location)
						{
							EdgeCollection.Parent.OnEdgeChanged(this, EventArgs.Empty);
						}
					}

					_CalculatingLocation = false;
				}

				return _Location;
			}
			set
			{
				// Setting keeps any binding, so on a connected edge the next read overwrites this
				// value with the connection point's position.
				_Location = value;
				EdgeCollection?.Parent?.OnEdgeChanged(this, EventArgs.Empty);
			}
		}

		public EdgeType Type
		{
			get
			{
				// Unknown when detached or not contained; a single-edge collection reports Start,
				// because that check runs before End.
				var result = EdgeType.Unknown;
				if (EdgeCollection != null && EdgeCollection.Contains(this))
				{
					result = EdgeType.Middle;
					if (this == EdgeCollection.StartEdge)
					{
						result = EdgeType.Start;
					}
					else if (this == EdgeCollection.EndEdge)
					{
						result = EdgeType.End;
					}
				}
				return result;
			}
		}

		[Browsable(false)]
		public UnitValue DistanceToPrevious
		{
			get
			{
				var result = UnitValue.Zero;
				// Zero for the start edge and for detached edges; each Location read here may
				// recalculate a connected position.
				if (EdgeCollection != null && EdgeCollection.Contains(this) && this != EdgeCollection.StartEdge)
				{
					result = Location.DistanceTo(EdgeCollection[EdgeCollection.IndexOf(this) - 1].Location);
				}
				return result;
			}
		}
		[Browsable(false)]
		public UnitValue DistanceToNext
		{
			get
			{
				var result = UnitValue.Zero;
				if (EdgeCollection != null && EdgeCollection.Contains(this) && this != EdgeCollection.EndEdge)
				{
					result = Location.DistanceTo(EdgeCollection[EdgeCollection.IndexOf(this) + 1].Location);
				}
				return result;
			}
		}

		public Element FindConnectedElement()
		{
			var parent = EdgeCollection?.Parent;
			// A found element that lacks the stored connection point counts as not connected, so
			// callers never index a missing point.
			Element result = parent == null ? null : ElementFinder.Find(parent.Page, ConnectedElementID);
			if (result == null || result.ConnectionPoints.Contains(ConnectionPointID) == false)
			{
				return null;
			}
			return result;
		}

		public ConnectionPoint GetConnectionPoint(Element element)
		{
			if (IsConnectedTo(element) == false)
			{
				return null;
			}
			return element.ConnectionPoints[ConnectionPointID];
		}

		public void Connect(Element element, ConnectionPoint pt)
		{
			if (element == null || pt == null)
			{
				return;
			}
			// Type is checked before any change, so a middle or detached edge throws with its
			// binding untouched.
			var type = Type;
			if ((type == EdgeType.Start) ||
				(type == EdgeType.End))
			{
				var lastElementID = ConnectedElementID;
				var lastConnectionPointID = ConnectionPointID;

				ConnectedElementID = element.ID;
				ConnectionPointID = pt.Id;

				// Re-optimizing every edge may rebind this edge away from pt if another candidate
				// lies closer to its neighbour.
				foreach (var edge in EdgeCollection)
				{
					edge.OptimizeConnectionPoints();
				}

				// Compared with the binding before the call, so only a net change after
				// optimization raises OnEdgeChanged.
				if (ConnectedElementID != lastElementID || ConnectionPointID != lastConnectionPointID)
				{
					EdgeCollection?.Parent?.OnEdgeChanged(this, EventArgs.Empty);
				}
			}
			else
			{
				throw new NotSupportedException("Edges with type \"" + type.ToString() + "\" cannot be connected!");
			}
		}

		public void Disconnect()
		{
			ConnectedElementID = ElementID.Empty;
			ConnectionPointID = -1;
		}

		public bool IsConnectedTo(Element element)
		{
			return (element != null) &&
				(element.ID == ConnectedElementID) &&
				element.ConnectionPoints.Contains(ConnectionPointID);
		}

		public bool IsConnectedTo(Element element, int connectionPointID)
		{
			return
				(connectionPointID == ConnectionPointID) &&
				IsConnectedTo(element);
		}

		/// <summary>
		/// Returns true only if a strictly closer enabled point was found, measured from the
		/// adjacent edge. Example: bound point 10 units from edge 1, candidates at 12 and 4, so the
		/// edge rebinds to the 4-unit point and returns true.
		/// </summary>
		public bool OptimizeConnectionPoints()
		{
			var success = false;
			if (EdgeCollection.Count > 1)
			{
				if (EdgeCollection.Parent?.Page != null)
				{
					var connectedElement = FindConnectedElement();
					var conPoint = connectedElement?.ConnectionPoints[ConnectionPointID];
					if (connectedElement != null && conPoint.OptimizeConnectionPointEnabled)
					{
						var lineConnectedOnGroup = false;
						// If all elements the line touches fall into one non-null parent group,
						// the line counts as attached inside a group, which blocks widening the
						// search.
						var lineConnectedElements = EdgeCollection.Parent.GetConnectedElements();
						var distinctGroup = lineConnectedElements.GroupBy(el => ElementFinder.GetParentGroup(el, true)).ToArray();

						if (distinctGroup.Length == 1 && distinctGroup[0] != null)
						{
							lineConnectedOnGroup = true;
						}

						var elementsToConsider = new Element[] { connectedElement };
						var parentGroup = ElementFinder.GetParentGroup(connectedElement, true);

						// Widens candidates to group members with group connection points when the
						// group allows optimization and the line is neither inside one group nor
						// in that same group.
						if (parentGroup != null && parentGroup.CanOptimizeConnectionPoint && !lineConnectedOnGroup && !parentGroup.Equals((Element)ElementFinder.GetParentGroup(EdgeCollection.Parent, true)))
						{
							elementsToConsider = ElementFinder.FindAll(parentGroup, true, true, false).Where(e => e.HasGroupConnectionPoints).ToArray();
						}

						if (connectedElement.CanOptimizeConnectionPoint || (parentGroup != null && parentGroup.CanOptimizeConnectionPoint))
						{
							var currentLocation = UnitPoint.Zero;
							// If both ends sit on points of the same element, nothing changes and
							// false is returned.
							if (this == EdgeCollection.StartEdge)
							{
								if (EdgeCollection.EndEdge.ConnectedElementID == ConnectedElementID &&
									connectedElement.ConnectionPoints.Contains(EdgeCollection.EndEdge.ConnectionPointID))
								{
									return false;
								}
								currentLocation = EdgeCollection.Parent.Element2Global(EdgeCollection[1].Location, false);
							}
							else if (this == EdgeCollection.EndEdge)
							{
								if (EdgeCollection.StartEdge.ConnectedElementID == ConnectedElementID &&
									connectedElement.ConnectionPoints.Contains(EdgeCollection.StartEdge.ConnectionPointID))
								{
									return false;
								}

								currentLocation = EdgeCollection.Parent.Element2Global(EdgeCollection[EdgeCollection.Count - 2].Location, false);
							}
							else
							{
								throw new InvalidProgramException("This exception should never ever be thrown!");
							}

							var bestElemID = ConnectedElementID;
							var bestConPointID = ConnectionPointID;
							// The current binding is the baseline, so ties keep the existing
							// point.
							var distance = currentLocation.DistanceTo(EdgeCollection.Parent.Element2Global(Location, false));

							foreach (var element in elementsToConsider)
							{
								foreach (var connectionPoint in element.ConnectionPoints.Where(p => p.OptimizeConnectionPointEnabled))
								{
									var newDistance = connectionPoint.GetGlobalLocation(element).DistanceTo(currentLocation);
									if (newDistance < distance)
									{
										bestElemID = element.ID;
										bestConPointID = connectionPoint.Id;
										distance = newDistance;
										success = true;
									}
								}
							}
							ConnectedElementID = bestElemID;
							ConnectionPointID = bestConPointID;
						}
					}
				}
			}
			return success;
		}

		internal void SetEdgeCollection(EdgeCollection collection)
		{
			EdgeCollection = collection;
		}

		public void Serialize(IWritableNode node)
		{
			// Location goes through the getter, so a connected edge writes its refreshed position.
			if (ConnectedElementID != ElementID.Empty)
			{
				ConnectedElementID.Serialize(node, "LinkID");
				node.WriteIntegerElement("ConnPtIdx", ConnectionPointID);
			}
			node.WriteSerializableElement("Location", Location);
		}

		public void Deserialize(IReadableNode rootNode)
		{
			// Resetting first makes a node without link entries load as unconnected; unknown node
			// names are skipped.
			Disconnect();

			foreach (var node in rootNode.ReadNodes())
			{
				switch (node.Name)
				{
					case "Location":
						_Location = node.ReadSerializableElement<UnitPoint>();
						break;
					case "LinkID":
						ConnectedElementID = ElementID.Deserialize(node);
						break;
					case "ConnPtIdx":
						ConnectionPointID = node.ReadIntegerElement();
						break;
				}
			}
		}
	}
}
