/*
 * Context menu for one or more selected lines that edits their vertices, end caps, text and image
 * anchoring. The first edit object (Line) is the reference: its nearest middle edge, its toggle
 * states and its page decide what happens, and the other edit objects (Lines) follow it.
 * EditObjectsChanged must run before a command, because it rebuilds the edge selection and the
 * enabled and checked states that the handlers rely on. Each handler wraps its changes in
 * NotifyPreAction and NotifyPostAction, using the item header as the action text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using DataTypes = Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
    /// <summary>
    ///     Kontextmenü für eine Hilfslinie.
    /// </summary>
    public class LinePopupMenu : PopupMenu
    {
        #region Fields

        /// <summary>
        /// Used only when Selritra auto update is switched on, to refresh the Selritra lines on the
        /// page.
        /// </summary>
        private readonly ICadDataProvider _CadDataProvider;
        /// <summary>
        /// Rebuilt by EditObjectsChanged. It holds only middle edges and at most one per line, so
        /// removing them never touches a start or end edge.
        /// </summary>
        private readonly List<Edge> _SelectedEdges = new();
        private readonly MenuItem _AddEdgeBarItem;
        private readonly MenuItem _RemoveEdgeBarItem;
        private readonly MenuItem _ShowTextBarItem;
        private readonly MenuItem _SwapLineBarItem;
        private readonly MenuItem _Adjust2LineBarItem;
        private readonly MenuItem _AnchorLine2ImageBarItem;
        private readonly MenuItem _IsSelritraLineBarItem;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="LinePopupMenu"/> Klasse.
        /// </summary>
        public LinePopupMenu(ICadDataProvider cadDataProvider)
        {
            _CadDataProvider = cadDataProvider ?? throw new ArgumentNullException(nameof(cadDataProvider));

            Name = ResourceHelper.Get<LinePopupMenu>("LinePopupMenu.Menu.Text");

            _AddEdgeBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<LinePopupMenu>("_AddEdgeBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.tool_pen_point_add)
            };

            _AddEdgeBarItem.InputGestureText = ResourceHelper.Get<LinePopupMenu>("ShortCut_AddEdge");
            // The command can execute only while Shift is not held. Ctrl+E triggers it from the
            // keyboard.
            _AddEdgeBarItem.Command = new RelayCommand(ExecuteAddEdge, () => (Keyboard.Modifiers & ModifierKeys.Shift) == 0);
            _AddEdgeBarItem.InputBindings.Add(new KeyBinding(_AddEdgeBarItem.Command, new KeyGesture(System.Windows.Input.Key.E, ModifierKeys.Control)));

            _RemoveEdgeBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<LinePopupMenu>("_RemoveEdgeBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.tool_pen_point_remove)
            };

            _RemoveEdgeBarItem.InputGestureText = ResourceHelper.Get<LinePopupMenu>("ShortCut_RemoveEdge");
            // This command has no CanExecute check. Whether the item is usable is set through
            // IsEnabled in EditObjectsChanged.
            _RemoveEdgeBarItem.Command = new RelayCommand(ExecuteRemoveEdge);
            _RemoveEdgeBarItem.InputBindings.Add(new KeyBinding(_RemoveEdgeBarItem.Command, new KeyGesture(System.Windows.Input.Key.E, ModifierKeys.Control | ModifierKeys.Shift)));

            _ShowTextBarItem = new MenuItem
            {
                Header = ResourceHelper.Get<LinePopupMenu>("_ShowTextBarItem.Text"),
                Icon = ImageHelper.GetIcon(Icons16.comment)
            };

            _ShowTextBarItem.Click += ShowTextBarItem_Click;

            _SwapLineBarItem = new MenuItem { Header = ResourceHelper.Get<LinePopupMenu>("_SwapLineBarItem.Text") };
            _SwapLineBarItem.Click += SwapLineBarItem_Click;

            _Adjust2LineBarItem = new MenuItem { Header = ResourceHelper.Get<LinePopupMenu>("_Adjust2LineBarItem.Text") };
            _Adjust2LineBarItem.Click += Adjust2LineBarItem_Click;

            _AnchorLine2ImageBarItem = new MenuItem { Header = ResourceHelper.Get<LinePopupMenu>("_AnchorLine2ImageBarItem.Text") };
            _AnchorLine2ImageBarItem.Click += AnchorLine2ImageBarItem_Click;

            _IsSelritraLineBarItem = new MenuItem { Header = ResourceHelper.Get<LinePopupMenu>("_IsSelritraLineBarItem.Text") };
            _IsSelritraLineBarItem.Click += IsAutoSelritraLineBarItem_Click;

            // The separators split the items into groups: vertex editing, direction and anchoring,
            // Selritra, and text options.
            MenuItems.Add(_AddEdgeBarItem);
            MenuItems.Add(_RemoveEdgeBarItem);
            MenuItems.Add(new Separator());
            MenuItems.Add(_SwapLineBarItem);
            MenuItems.Add(_AnchorLine2ImageBarItem);
            MenuItems.Add(new Separator());
            MenuItems.Add(_IsSelritraLineBarItem);
            MenuItems.Add(new Separator());
            MenuItems.Add(_ShowTextBarItem);
            MenuItems.Add(_Adjust2LineBarItem);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The reference line. Toggles read their new value from it, and the edge selection starts
        /// from it.
        /// </summary>
        private LineElement Line => (LineElement)EditObject;

        private LineElement[] Lines
        {
            get
            {
                // Array.Copy throws if any edit object is not a LineElement, so every selected
                // object must be a line.
                var lines = new LineElement[EditObjects.Length];
                Array.Copy(EditObjects, lines, EditObjects.Length);
                return lines;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Handles EditObjectChanged events.
        /// </summary>
        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // Clearing first keeps edges from an earlier selection out of a later remove.
            _SelectedEdges.Clear();

            var selectedEdgeIndex = 0;
            Edge? selectedEdge = null;

            var i = 0;
            // Scans only middle edges and counts i over them alone, so the index matches the same
            // middle edge on the other lines.
            foreach (var edge in Line.Edges.Where(e => e.Type == EdgeType.Middle))
            {
                // A tie keeps the earlier edge. For example, middle edges at distances 5, 3 and 3
                // from the popup point give index 1.
                if (selectedEdge is not null && edge.Location.DistanceTo(PopupLocation) >= selectedEdge.Location.DistanceTo(PopupLocation))
                {
                    i++;
                    continue;
                }

                selectedEdge = edge;
                selectedEdgeIndex = i;

                i++;
            }

            if (selectedEdge is not null)
            {
                _SelectedEdges.Add(selectedEdge);

                // Each other line contributes its middle edge at the same position, not the one
                // nearest the click.
                foreach (var line in Lines.Where(l => !Equals(l, Line)))
                {
                    var lineEdges = line.Edges.Where(e => e.Type == EdgeType.Middle).ToArray();
                    // Lines with fewer middle edges than the chosen index contribute nothing.
                    if (selectedEdgeIndex >= lineEdges.Length)
                        continue;

                    _SelectedEdges.Add(lineEdges[selectedEdgeIndex]);
                }
            }

            // Disabled when the reference line has no middle edges, because then nothing was
            // selected.
            _RemoveEdgeBarItem.IsEnabled = _SelectedEdges.Count > 0;
            _ShowTextBarItem.IsChecked = Line.TextVisible;
            _Adjust2LineBarItem.IsChecked = Line.Text.Adjust2Line;
            
            var enableAnchorLine2Image = false;

            // Anchoring is offered if any line has an unconnected start or end edge that lies over
            // an ImageElement. This is the same test the click handler uses before it connects an
            // edge.
            foreach (var line in Lines)
            {
                if (!line.Edges.StartEdge.ElementConnectionValid)
                {
                    if (ElementFinder.FindElementBelow(line.ParentContainer, line, line.Element2Global(line.Edges.StartEdge.Location, false), 1.0) is ImageElement)
                    {
                        enableAnchorLine2Image = true;
                        break;
                    }
                }

                if (!line.Edges.EndEdge.ElementConnectionValid)
                {
                    if (ElementFinder.FindElementBelow(line.ParentContainer, line, line.Element2Global(line.Edges.EndEdge.Location, false), 1.0) is ImageElement)
                    {
                        enableAnchorLine2Image = true;
                        break;
                    }
                }
            }
            _AnchorLine2ImageBarItem.IsEnabled = enableAnchorLine2Image;

            _IsSelritraLineBarItem.IsEnabled = true;
            _IsSelritraLineBarItem.IsChecked = Line.EnableSelritraAutoUpdate;
        }

        private void ExecuteAddEdge()
        {
            NotifyPreAction(_AddEdgeBarItem.Header as string, UndoRedoHint.SingleElements);

            // The reference line gets the new edge at the popup point. The index it returns is
            // reused for all other lines.
            var insertPosition = AddEdge(Line);

            if (Lines.Length > 1)
            {
                // The other lines receive an edge at the same index, placed at the midpoint of the
                // matching segment.
                foreach (var line in Lines.Where(line => !Equals(line, Line)))
                    AddEdge(line, insertPosition);
            }

            NotifyPostAction(_AddEdgeBarItem.Header as string, true);
        }

        private int AddEdge(LineElement line, int? insertPosition = null)
        {
            // The search starts at 1 so that the start edge at index 0 always stays first.
            var idx = insertPosition ?? 1;

            // A line with zero or one edge has no segment, so nothing is inserted and the starting
            // index is passed back.
            if (line.Edges.Count <= 1)
                return idx;

            // Clamps an index that is too large. For example, with 3 edges and position 4, the
            // index becomes 2, so the edge goes between edges 1 and 2.
            if (insertPosition is not null && line.Edges.Count - 1 < insertPosition)
                insertPosition = idx = line.Edges.Count - 1;

            // For other lines the midpoint lies on the segment that ends at the index, at distance
            // zero. GetIndex then finds nothing strictly closer and keeps that index.
            var edge = new Edge { Location = insertPosition is null ? PopupLocation : GetLocation(line, insertPosition.Value) };
            // GetIndex returns a value between index and Count-1, so the new edge is never placed
            // before the first edge or after the last one.
            idx = GetIndex(line, idx, edge);
            line.Edges.Insert(idx, edge);
            return idx;
        }

        /// <summary>
        ///     Berechnet den Index an welchen das <paramref name="edge"/> am besten in die <paramref name="line"/> einsortiert wird.<br/>
        ///     Die Bestimmung erfolgt geht von <paramref name="index"/> aus.<br/>
        ///     Edges, die an position 0 und n-1 stehen, werden nicht beeinflusst.
        /// </summary>
        /// <param name="line">Die Line.</param>
        /// <param name="index">Der Index ab dem mit der Bestimmung eines geeigneten Index begonnen wird.</param>
        /// <param name="edge">Die Edge für die ein geeigneter Index bestimmt werden soll.</param>
        /// <returns>Der bestimmte Index.</returns>
        private static int GetIndex(LineElement line, int index, Edge edge)
        {
            // Starts from the distance of the segment that ends at the passed index, so a later
            // segment wins only if it is strictly closer. If none is closer, the passed index is
            // returned unchanged.
            var mindist = MathHelper.DistancePoint2BoundedLine(line.Edges[index - 1].Location.AsMm, line.Edges[index].Location.AsMm, edge.Location.AsMm);
            for (var i = index; i < line.Edges.Count - 1; i++)
            {
                var dist = MathHelper.DistancePoint2BoundedLine(line.Edges[i].Location.AsMm, line.Edges[i + 1].Location.AsMm, edge.Location.AsMm);
                if (dist >= mindist) continue;

                mindist = dist;
                index = i + 1;
            }

            return index;
        }

        private DataTypes.UnitPoint GetLocation(LineElement line, int insertPosition)
        {
            // Expects 1 ≤ insertPosition ≤ Count-1, which AddEdge ensures by clamping. For
            // example, edges at (0,0) and (10,4) give (5,2).
            var north = line.Edges[insertPosition - 1];
            var south = line.Edges[insertPosition];
            return new DataTypes.UnitPoint(north.Location.X + (south.Location.X - north.Location.X) / 2, north.Location.Y + (south.Location.Y - north.Location.Y) / 2);
        }

        private void ExecuteRemoveEdge()
        {
            NotifyPreAction(_RemoveEdgeBarItem.Header as string, UndoRedoHint.SingleElements);

            // Each edge is removed from its own collection, so edges from several lines are
            // removed in one pass.
            foreach (var edge in _SelectedEdges)
            {
                edge.EdgeCollection!.Remove(edge);
            }

            NotifyPostAction(_RemoveEdgeBarItem.Header as string, true);
        }

        private void ShowTextBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_ShowTextBarItem.Header as string, UndoRedoHint.SingleElements);

            // The new value comes from the reference line and is applied to all lines, so a mixed
            // selection becomes uniform.
            var value = !Line.TextVisible;
            foreach (var line in Lines)
            {
                line.TextVisible = value;
            }

            NotifyPostAction(_ShowTextBarItem.Header as string, true);

            // Marks the routed Click as handled so it stops at this item.
            e.Handled = true;
        }

        void SwapLineBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_SwapLineBarItem.Header as string, UndoRedoHint.SingleElements);

            foreach (var line in Lines)
            {
                // Swapping the start and end caps reverses the drawn direction of each line.
                var cap = line.StartCap;
                line.StartCap = line.EndCap;
                line.EndCap = cap;
            }

            NotifyPostAction(_SwapLineBarItem.Header as string, true);

            e.Handled = true;
        }

        void Adjust2LineBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_Adjust2LineBarItem.Header as string, UndoRedoHint.SingleElements);

            var value = !Line.Text.Adjust2Line;
            foreach (var line in Lines)
            {
                line.Text.Adjust2Line = value;
            }

            NotifyPostAction(_Adjust2LineBarItem.Header as string, true);

            e.Handled = true;
        }

        void AnchorLine2ImageBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_AnchorLine2ImageBarItem.Header as string, UndoRedoHint.SingleElements);

            foreach (var line in Lines)
            {
                if (!line.Edges.StartEdge.ElementConnectionValid)
                {
                    // Only unconnected ends are anchored. An end that is already connected keeps
                    // its connection.
                    if (ElementFinder.FindElementBelow(line.ParentContainer, line, line.Element2Global(line.Edges.StartEdge.Location, false), 1.0) is ImageElement image)
                    {
                        // The connection point is created at the global position of the edge and
                        // gets an ID generated from the image's existing points. It is added to
                        // the image before the edge connects to it.
                        var cp = new ImageConnectionPoint(image, line.Element2Global(line.Edges.StartEdge.Location, false), ConnectionPointCollection.GenerateID(image.ConnectionPoints));
                        image.ConnectionPoints.Add(new[] { cp });
                        line.Edges.StartEdge.Connect(image, cp);
                    }
                }

                if (!line.Edges.EndEdge.ElementConnectionValid)
                {
                    if (ElementFinder.FindElementBelow(line.ParentContainer, line, line.Element2Global(line.Edges.EndEdge.Location, false), 1.0) is ImageElement image)
                    {
                        var cp = new ImageConnectionPoint(image, line.Element2Global(line.Edges.EndEdge.Location, false), ConnectionPointCollection.GenerateID(image.ConnectionPoints));
                        image.ConnectionPoints.Add(new[] { cp });
                        line.Edges.EndEdge.Connect(image, cp);
                    }
                }
            }

            NotifyPostAction(_AnchorLine2ImageBarItem.Header as string, true);

            e.Handled = true;
        }

        void IsAutoSelritraLineBarItem_Click(object sender, RoutedEventArgs e)
        {
            NotifyPreAction(_IsSelritraLineBarItem.Header as string, UndoRedoHint.SingleElements);

            var value = !Line.EnableSelritraAutoUpdate;
            foreach (var line in Lines)
            {
                line.EnableSelritraAutoUpdate = value;
            }

            // Lines are refreshed only when auto update is switched on, for every element on the
            // reference line's page that provides Selritra info. Switching it off triggers no
            // refresh.
            if (value)
            {
                foreach (var selritraElement in ElementFinder.FindAll(Line.Page).Where(el => el is ISelritraInfoProvider))
                {
                    SelritraHelper.UpdateSelritraLines(selritraElement as ISelritraInfoProvider, _CadDataProvider);
                }
            }

            NotifyPostAction(_IsSelritraLineBarItem.Header as string, true);

            e.Handled = true;
        }

        #endregion
    }
}
