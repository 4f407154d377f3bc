/*
 * Keeps connector lines from selritra elements pointed at the CAD locations of the elements at
 * their other ends, and offers lookups over such lines. UpdateSelritraLines deletes orphaned lines
 * first, then groups the remaining lines by the non-selritra element they reach and builds one
 * context per element. Each line then follows the location named by its SelritraLineDataName or,
 * when no location has that name, the element's single location. Every reconnect goes through
 * ReconnectSelritraLineInternal, which reuses or adds a SelritraConnectionPoint at the target and
 * stores the location's path on the line.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.NGPS.Element.Table;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Keeps connector lines between a selritra element and the report elements bound to its CAD
    /// locations consistent; only lines whose edge sits on a SelritraConnectionPoint of the selritra are
    /// touched.
    /// </summary>
    public static class SelritraHelper
    {
        /// <summary>
        /// For a normal tag this returns its CAD location. For a drawing tag it returns the 2D
        /// drawing target with Z set to 0, so a target at (12, 5) gives (12, 5, 0). The result is
        /// null for a null tag, a tag of the wrong type, or a drawing tag without a target.
        /// </summary>
        public static Point3D? Get3DLocationFrom(IDataTag tag, bool isTagFromDrawing)
        {
            if (tag == null)
                return null;

            if (!isTagFromDrawing)
            {
                if (tag.Tag is IReadOnlyCadLocation tagPoint)
                    return tagPoint.GetCadLocation();
            }
            else
            {
                if (tag.Tag is IReadOnlyDrawingTarget drawingPoint)
                {
                    System.Windows.Point? p = drawingPoint.GetDrawingTarget();
                    if (p != null)
                        return new Point3D(p.Value.X, p.Value.Y, 0);
                }
            }

            return null;
        }

        /// <summary>
        /// Holds what one connected element needs for updating its lines; it is built once per
        /// element and shared by all lines leading to it.
        /// </summary>
        private struct ConnectedElementToSelritraProviderContext
        {
            public readonly ISelritraInfoProvider SelritraProvider;
            public readonly Element.Element SelritraElement;
            public readonly Element.Element ConnectedElement;
            public readonly CadLocation[] CadLocations;
            public readonly IReadOnlyList<Point3D> CadLocationPoints;

            public ConnectedElementToSelritraProviderContext(ICadDataProvider cadDataProvider, ISelritraInfoProvider selritraProvider, Element.Element selritraElement, Element.Element connectedElement)
            {
                SelritraProvider = selritraProvider;
                SelritraElement = selritraElement;
                ConnectedElement = connectedElement;

                // Drawing selritras use the element's drawing targets instead of its 3D CAD
                // locations.
                CadLocations = selritraProvider.IsDrawing ? cadDataProvider.GetCadDrawingTargets(connectedElement) : cadDataProvider.GetCadLocations(connectedElement);
                // Keeps only points the selritra can transform; a point not in this list cannot be
                // shown on the selritra and is never used as a reconnect target.
                CadLocationPoints = CadLocations.Select(l => l.Location).Where(p => selritraProvider.SelritraTransform(p) != null).ToList();
            }
        }

        /// <summary>
        /// Does nothing unless the provider is an Element placed on a page; the page's lines are
        /// read once and re-read only if orphans were removed.
        /// </summary>
        public static void UpdateSelritraLines(this ISelritraInfoProvider selritraProvider, ICadDataProvider cadDataProvider)
        {
            var selritraElem = selritraProvider as Element.Element;

            if (selritraElem == null || selritraElem.Page == null)
                return;

            var lines = selritraElem.Page.FindAll<LineElement>();
            // Orphans are removed first so that deleted lines are never reconnected.
            lines = RemoveOrphanedLines(lines, selritraElem);

            foreach (var kvp in FindConnectedLinesToCadLocations(selritraElem, lines))
            {
                var connectedElementToSelritraContext = kvp.Key;
                var connectedLineInformation = kvp.Value;
                if (connectedLineInformation.Count > 0)
                {
                    var context = new ConnectedElementToSelritraProviderContext(cadDataProvider, selritraProvider, selritraElem, connectedElementToSelritraContext);

                    foreach (var lineInf in connectedLineInformation)
                        UpdateSelritraLineInternal(lineInf, context);
                }
            }
        }

        private static void UpdateSelritraLineInternal(LineInformation lineInformation, ConnectedElementToSelritraProviderContext context)
        {
            var lineElem = lineInformation.Line;

            // Lines with auto update switched off are never moved or renamed.
            if (!lineElem.EnableSelritraAutoUpdate)
                return;

            // The cast holds because FindConnectedLinesToCadLocations keeps only lines attached at
            // a SelritraConnectionPoint.
            var connectionPoint = (SelritraConnectionPoint)lineInformation.ConnectionPoint;

            // No DataName definied in SelritraLine enpoint => Use CadLocation from QDB and reconnect
            if (lineElem.SelritraLineDataName.IsEmpty || !context.CadLocations.Any(location => Equals(location.Path, lineElem.SelritraLineDataName.Path)))
            {
                var cadLoc = context.CadLocations.UniqueOrDefault(null, CadLocationEqualityComparer.Default);
                // When no single location is found, or the found one cannot be shown on the
                // selritra, the line is left unchanged.
                if (cadLoc == null || !context.CadLocationPoints.Contains(cadLoc.Location))
                    return;

                // Connectionpoint has no valid Point from SelritraConnectionPoint and Cadlocation from QDB is not mibatransformable => Silently remove LineEdge and reset SelritraConnectionPoint
                if (!context.CadLocationPoints.Contains(connectionPoint.CadLocation))
                {
                    if (connectionPoint.CadLocation != cadLoc.Location)
                        ReconnectSelritraLineInternal(context.SelritraElement, lineElem, lineInformation.Edge, cadLoc);
                }
                // ConnectionPoint has a transformable cadloation but SelritraLine endpoint ist not virtual => Silently update SelritraLineEndpoint
                else if (connectionPoint.CadLocation == cadLoc.Location)
                {
                    // Storing the path makes later updates take the named branch below for this
                    // line.
                    lineElem.SelritraLineDataName = new DataName(cadLoc.Path);
                }
            }
            // DataName is definied in SelritraLine, Reconnect DataName in QDB with SelritraLine EndPoint
            else
            {
                // Picks the first location whose path equals the line's stored name.
                var cadLoc = context.CadLocations.FirstOrDefault(location => Equals(location.Path, lineElem.SelritraLineDataName.Path));
                if (cadLoc != null)
                {
                    // The transform result is used only as a test of whether the selritra can show
                    // the location.
                    var pt = context.SelritraProvider.SelritraTransform(cadLoc.Location);
                    // A named location the selritra cannot transform is ignored, leaving the line
                    // where it is.
                    if (pt != null && connectionPoint.CadLocation != cadLoc.Location)
                    {
                        ReconnectSelritraLineInternal(context.SelritraElement, lineElem, lineInformation.Edge, cadLoc);
                    }
                }
            }
        }

        /// <summary>
        /// Orphans are copied to a list before removal so the page's children are not changed while
        /// being enumerated. Orphans without a parent container stay in place. After any removal
        /// the page is queried again, so the returned list holds no removed lines; otherwise the
        /// input list is returned as is.
        /// </summary>
        private static IList<LineElement> RemoveOrphanedLines(IList<LineElement> allLines, Element.Element selritraElem)
        {
            bool somethingDeleted = false;
            foreach (var l in allLines.Where(l => IsOrphanedSelritraLine(selritraElem, l)).ToList().
                Where(l => l.ParentContainer != null))
            {
                l.ParentContainer.Children.Remove(l);
                somethingDeleted = true;
            }
            if (somethingDeleted)
                allLines = selritraElem.Page.FindAll<LineElement>();
            return allLines;
        }

        /// <summary>
        /// Moves the first edge of the line that is attached to the selritra; nothing happens if an
        /// argument is null, the selritra is not an Element, or the line is not attached to it.
        /// </summary>
        public static void ReconnectSelritraLine(ISelritraInfoProvider selritra, LineElement line, CadLocation location)
        {
            var selritraElem = selritra as Element.Element;
            if (selritraElem != null && line != null && location != null)
            {
                var edge = line.Edges.FirstOrDefault(e => e.IsConnectedTo(selritraElem));
                if (edge != null)
                    ReconnectSelritraLineInternal(selritraElem, line, edge, location);
            }
        }

        private static void ReconnectSelritraLineInternal(Element.Element selritraElement, LineElement line, Edge edge, CadLocation location)
        {
            // The edge is detached before its new connection point is looked up and attached.
            edge.Disconnect();

            // A point already at exactly this location is reused, so several lines to one location
            // share a single connection point; otherwise a new point gets an ID generated from the
            // existing ones.
            var selritraConPoint = selritraElement.ConnectionPoints.OfType<SelritraConnectionPoint>().
                FirstOrDefault(pt => pt.CadLocation == location.Location);
            if (selritraConPoint == null)
            {
                selritraConPoint = new SelritraConnectionPoint(location.Location, ConnectionPointCollection.GenerateID(selritraElement.ConnectionPoints));
                selritraElement.ConnectionPoints.AddSilent(selritraConPoint);
            }

            edge.Connect(selritraElement, selritraConPoint);

            // A location without a path clears the name, which sends the next update through the
            // unnamed branch.
            line.SelritraLineDataName = location.Path != null ? new DataName(location.Path) : DataName.Empty;
        }

        /// <summary>
        /// At most one selritra per page is the line target: this one becomes it only if no other selritra
        /// on the page already is. Mibas without connection point support or selritra info are never
        /// targets.
        /// </summary>
        public static void SetSelritraLineTarget(ISelritraInfoProvider selritra)
        {
            if (selritra == null)
                return;

            if (selritra.SupportsSelritraConnectionPoints && selritra.HasSelritraInfo)
            {
                var foundOtherLineTarget = false;
                // Cast assumes every provider passed here with selritra info is an Element on a page.
                foreach (ISelritraInfoProvider other in ((Element.Element)selritra).Page.FindAll(false).OfType<ISelritraInfoProvider>())
                {
                    if (!ReferenceEquals(other, selritra) && other.IsSelritraLineTarget)
                    {
                        foundOtherLineTarget = true;
                        break;
                    }
                }
                // If selritra A on the page is already the target, setting B leaves B false; if no
                // other selritra is the target, B becomes it.
                selritra.IsSelritraLineTarget = !foundOtherLineTarget;
            }
            else
            {
                selritra.IsSelritraLineTarget = false;
            }
        }

        /// <summary>
        /// Returns the page's providers that have selritra info; a null page gives an empty list,
        /// never null.
        /// </summary>
        public static IList<ISelritraInfoProvider> FindAllMibas(Page page)
        {
            if (page != null)
                return page.FindAll(true).OfType<ISelritraInfoProvider>().Where(i => i.HasSelritraInfo).ToList();

            return new List<ISelritraInfoProvider>();
        }

        /// <summary>
        /// Each line yields at most one LineInformation: the start edge is checked first and the
        /// end edge only when the start does not match. Returns an empty list when the element or
        /// its page is null, and reads all lines of the page when allLines is null.
        /// </summary>
        public static IList<LineInformation> FindConnectedLines(Element.Element elem, IEnumerable<LineElement> allLines = null, bool recursive = false)
        {
            var results = new List<LineInformation>();

            if (elem?.Page != null)
            {
                allLines = allLines ?? elem.Page.FindAll<LineElement>();

                if (recursive)
                {
                    // In recursive mode the element and the elements from elem.FindAll(true, true)
                    // are keyed by ID, so a line attached to any of them is reported with that
                    // element.
                    var elementIdMap = elem.FindAll(true, true).ToDictionary(k => k.ID, v => v);

                    foreach (var line in allLines)
                    {
                        // A match on the start edge's ID decides the line, and the end edge is
                        // then not examined even if the connection check fails.
                        if (elementIdMap.TryGetValue(line.Edges.StartEdge.ConnectedElementID, out var otherElement))
                        {
                            if (line.Edges.StartEdge.IsConnectedTo(otherElement))
                                results.Add(new LineInformation(line, line.Edges.StartEdge, otherElement));
                        }
                        else if (elementIdMap.TryGetValue(line.Edges.EndEdge.ConnectedElementID, out otherElement) &&
                            line.Edges.EndEdge.IsConnectedTo(otherElement))
                        {
                            results.Add(new LineInformation(line, line.Edges.EndEdge, otherElement));
                        }
                    }
                }
                else
                {
                    foreach (var line in allLines)
                    {
                        if (line.Edges.StartEdge.IsConnectedTo(elem))
                            results.Add(new LineInformation(line, line.Edges.StartEdge, elem));
                        else if (line.Edges.EndEdge.IsConnectedTo(elem))
                            results.Add(new LineInformation(line, line.Edges.EndEdge, elem));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// True for an auto-updated line whose two edges both name an element connection, where one
        /// edge is attached to elem and the other edge's connection is not valid.
        /// </summary>
        public static bool IsOrphanedSelritraLine(Element.Element elem, LineElement line)
        {
            return elem?.Page != null && line != null && line.EnableSelritraAutoUpdate &&
                line.Edges.StartEdge.ElementConnectionSpecified && line.Edges.EndEdge.ElementConnectionSpecified &&
                ((line.Edges.StartEdge.IsConnectedTo(elem) && !line.Edges.EndEdge.ElementConnectionValid) ||
                    (line.Edges.EndEdge.IsConnectedTo(elem) && !line.Edges.StartEdge.ElementConnectionValid));
        }

        /// <summary>
        /// When a line is connected to more than one selritra, the last one found wins.
        /// </summary>
        public static Dictionary<LineElement, ISelritraInfoProvider> FindConnectedLinesAndMibas(Element.Element elem, IList<LineElement> allLines, bool recursive = false)
        {
            var selritraByLine = new Dictionary<LineElement, ISelritraInfoProvider>();

            if (elem?.Page != null)
            {
                var connectedLines = FindConnectedLines(elem, allLines, recursive);
                if (connectedLines.Count > 0)
                {
                    foreach (var lineInf in connectedLines)
                    {
                        // Only other ends that are selritras with selritra info are recorded, and
                        // the indexer overwrites an earlier selritra for the same line.
                        if (lineInf.OtherElement is ISelritraInfoProvider other && other.HasSelritraInfo)
                            selritraByLine[lineInf.Line] = other;
                    }
                }
            }

            return selritraByLine;
        }

        public static ICollection<ISelritraInfoProvider> FindConnectedMibas(Element.Element elem, IList<LineElement> allLines, bool recursive = false)
        {
            // The set keeps one entry per selritra, even when several lines lead to it.
            return new HashSet<ISelritraInfoProvider>(FindConnectedLinesAndMibas(elem, allLines, recursive).Values);
        }

        /// <summary>
        /// Finds all Element-Types which are connected to a selritra and have the Selritra CP as the ConnectedPoint and don't provide Selritra Transformation. 
        /// </summary>
        /// <param name="selritra">Selritra from which it should be looked for connected Elements.</param>
        /// <param name="allLines">All lines of the page.</param>
        private static Dictionary<Element.Element, IList<LineInformation>> FindConnectedLinesToCadLocations(Element.Element selritra, IEnumerable<LineElement> allLines)
        {
            var result = new Dictionary<Element.Element, IList<LineInformation>>();
            var connectedLines = FindConnectedLines(selritra, allLines, false);

            foreach (var conLine in connectedLines)
            {
                // Keeps lines attached to the selritra itself at a SelritraConnectionPoint whose
                // other end is an element that is not a selritra; lines between two selritras are
                // excluded.
                if(conLine.Element.ID == selritra.ID && conLine.ConnectionPoint is SelritraConnectionPoint && conLine.OtherElement != null && !(conLine.OtherElement is ISelritraInfoProvider))
                {
                    // Lines are grouped under the element they lead to, so one element with three
                    // such lines gets one list of three.
                    if (!result.TryGetValue(conLine.OtherElement, out var pointList))
                        result[conLine.OtherElement] = pointList = new List<LineInformation>();

                    pointList.Add(conLine);
                }
            }

            return result;
        }

        /// <summary>
        /// Selects the selritra's lines together with the elements they lead to, taking the outermost
        /// group so a grouped item is selected as a whole. Returns null when nothing is linked.
        /// </summary>
        public static ElementSelectionValue CreateAllConnectedElementsSelectionCriteria(Element.Element selritra)
        {
            if (selritra == null)
                return null;

            var allElements = new HashSet<Element.Element>();
            var lineInfos = FindConnectedLines(selritra);

            foreach (var lineInf in lineInfos)
            {
                // Only lines attached at a SelritraConnectionPoint count; lines on ordinary
                // connection points are not selected.
                if (lineInf.Element.ID == selritra.ID && lineInf.ConnectionPoint is SelritraConnectionPoint)
                {
                    allElements.Add(lineInf.Line);
                    if (lineInf.OtherElement != null)
                        allElements.Add(lineInf.OtherElement.GetParentGroup(true) ?? lineInf.OtherElement);
                }
            }

            if (allElements.Count > 0)
                return new ElementSelectionValue(ResourceHelper.Get(typeof(SelritraHelper), "SelritraElements"), 1, ResourceHelper.Get(typeof(SelritraHelper), "SelectAllConnectectedElements"), allElements.ToArray());

            return null;
        }

        /// <summary>
        /// Sets the element's checked data names to the map's values. Then, for each line attached
        /// to the element that has a non-empty SelritraLineDataName, replaces that name when its
        /// path is a key of the map. A line named by path P with a map entry P to N gets N, and
        /// names not in the map stay unchanged. Lines are only visited when the element is on a
        /// page.
        /// </summary>
        public static void ChangeDataNames(this Element.Element elem, IDictionary<PathInformation, DataName> newDataNameMap)
        {
            elem.DataBinding.SetCheckedDataNames(newDataNameMap.Values.ToList(), false);

            if (elem.Page == null)
                return;

            foreach (var l in elem.Page.FindAll<LineElement>())
            {
                if (l.Edges.StartEdge.IsConnectedTo(elem) || l.Edges.EndEdge.IsConnectedTo(elem))
                {
                    if (!l.SelritraLineDataName.IsEmpty)
                    {
                        if (newDataNameMap.TryGetValue(l.SelritraLineDataName.Path, out DataName newName))
                            l.SelritraLineDataName = newName;
                    }
                }
            }
        }
    }
}
