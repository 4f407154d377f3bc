using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Line;

namespace Zenlelio.WELVIREL.NGPS.Globals;

/// <summary>
/// Cache information about a line element.
/// </summary>
public class LineInformation
{
    /// <summary>
    /// This field is valid only once OtherElementAlreadyDetected is true.
    /// </summary>
    private Zenlelio.WELVIREL.NGPS.Element.Element _OtherElement;
    /// <summary>
    /// Initializes a new instance of the <see cref="LineInformation"/> class.
    /// </summary>
    /// <param name="line">The line element.</param>
    /// <param name="edge">The edge with the connection.</param>
    /// <param name="element">The element the edge is connected to.</param>
    public LineInformation(LineElement line, Edge edge, Zenlelio.WELVIREL.NGPS.Element.Element element)
    {
        Line = line;
        Edge = edge;
        Element = element;
        ConnectionPointId = Edge.ConnectionPointID;
        // The other edge is whichever end of the line this edge is not. If the edge is not the
        // start edge, the start edge is chosen.
        OtherEdge = Line.Edges.StartEdge == Edge ? Line.Edges.EndEdge : Line.Edges.StartEdge;
        OtherConnectionPointId = OtherEdge.ConnectionPointID;
    }

    /// <summary>
    /// The line element.
    /// </summary>
    public LineElement Line { get; }

    /// <summary>
    /// The edge with the connection.
    /// </summary>
    public Edge Edge { get; }

    /// <summary>
    /// The element the edge is connected to.
    /// </summary>
    public Zenlelio.WELVIREL.NGPS.Element.Element Element { get; }

    /// <summary>
    /// The id of the connection point of the connected element.
    /// </summary>
    public int ConnectionPointId { get; }

    /// <summary>
    /// The connection point of the connected element.
    /// </summary>
    public ConnectionPoint ConnectionPoint => Element?.ConnectionPoints[ConnectionPointId];

    /// <summary>
    /// The other line edge.
    /// </summary>
    public Edge OtherEdge { get; }

    /// <summary>
    /// The element the other line edge is connected to.
    /// </summary>
    public Zenlelio.WELVIREL.NGPS.Element.Element OtherElement
    {
        get
        {
            // Detection runs lazily and at most once, so later changes to the connection are not
            // picked up.
            DetectOtherElement();

            return _OtherElement;
        }
    }

    /// <summary>
    /// The id of the connection point of the connected element of the other line edge.
    /// </summary>
    public int OtherConnectionPointId { get; }

    /// <summary>
    /// The connection point of the connected element of the other line edge.
    /// </summary>
    public ConnectionPoint OtherConnectionPoint
    {
        get
        {
            DetectOtherElement();

            return _OtherElement?.ConnectionPoints[OtherConnectionPointId];
        }
    }

    /// <summary>
    /// Flag you may use to check if the expensive detection of the other element/connection point was already used.
    /// </summary>
    public bool OtherElementAlreadyDetected { get; private set; }

    private void DetectOtherElement()
    {
        if (OtherElementAlreadyDetected)
        {
            return;
        }

        // A null result is cached too, and the lookup is not retried.
        _OtherElement = OtherEdge.FindConnectedElement();
        OtherElementAlreadyDetected = true;
    }
}
