using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Globals
{


  /// <summary>
  /// Helper class that shall simplify the tasks of finding certain elements with certain properties.
  /// </summary>
  public static class ElementFinder
  {
    #region Locating objects on page

    /// <summary>
    /// Gets all elements (not page!) of a given page
    /// </summary>
    /// <param name="page">The page to search on</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups</param>
    /// <returns>All elements of the page in a standard c# list</returns>
    public static IList<Element.Element> FindAll(this Page page, bool searchInGroups = false)
    {
      List<Element.Element> list = new List<Element.Element>();

      // A disposed page, or one disposed while being read, gives an empty or partial list instead
      // of an exception.
      if (page != null && !page.IsDisposed)
      {
        try
        {
          IList<Element.Element> elements = page.Header.FindAll(searchInGroups);
          IList<Element.Element> content = page.Content.FindAll(searchInGroups);
          IList<Element.Element> footer = page.Footer.FindAll(searchInGroups);

          // ReSharper disable PossibleNullReferenceException
          list.Capacity = elements.Count + content.Count + footer.Count;
          list.AddRange(elements);
          list.AddRange(content);
          list.AddRange(footer);
          // ReSharper restore PossibleNullReferenceException
        }
        catch (ObjectDisposedException)
        {
        }
      }

      return list;
    }

    /// <summary>
    /// Returns the given element and all child elements in the given element as a flat list.
    /// </summary>
    /// <param name="parent">The element to search children of.</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups</param>
    /// <param name="searchInContainers">Indicates whether the search should go also through containers</param>
    /// <param name="explorableOnly">Indicates whether only explorable items shall be considered</param>
    /// <returns>The given element and all child elements in the given element.</returns>
    public static IList<Element.Element> FindAll(this Element.Element parent, bool searchInGroups = false, bool searchInContainers = true, bool explorableOnly = false)
    {
      return parent.FindAll<Element.Element>(searchInGroups, searchInContainers, explorableOnly);
    }

    /// <summary>
    /// Returns all elements of type T of a given page.
    /// </summary>
    /// <typeparam name="T">The type of the element to look for.</typeparam>
    /// <param name="page">The page to search on.</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups/pooling controls.</param>
    /// <returns>All elements with type T of given page.</returns>
    public static IList<T> FindAll<T>(this Page page, bool searchInGroups = false) where T : Element.Element
    {
      List<T> sortedList = new List<T>();

      if (page != null && !page.IsDisposed)
      {
        try
        {
          // Each page part is passed with searchInContainers true and explorableOnly false. Every
          // nested container is entered, whether it is explorable or not.
          IList<T> elements = page.Header.FindAll<T>(searchInGroups, true, false);
          IList<T> content = page.Content.FindAll<T>(searchInGroups, true, false);
          IList<T> footer = page.Footer.FindAll<T>(searchInGroups, true, false);

          sortedList.Capacity = elements.Count + content.Count + footer.Count;
          // Content goes first here, while the non-generic page overload returns header, content,
          // footer. Callers may rely on either order.
          sortedList.AddRange(content);
          sortedList.AddRange(elements);
          sortedList.AddRange(footer);
        }
        catch (ObjectDisposedException)
        {
        }
      }

      return sortedList;
    }

    /// <summary>
    /// Returns the given element and all child elements in the given element
    /// if they have the required type T.
    /// </summary>
    /// <typeparam name="T">The type of child elements to search on.</typeparam>
    /// <param name="parent">The element to search children of.</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups/pooling controls.</param>
    /// <param name="searchInContainers">Indicates whether the search should go also through containers.</param>
    /// <param name="explorableOnly">Indicates whether only explorable items shall be considered.</param>
    /// <returns>The given element and all child elements in the given element.</returns>
    public static IList<T> FindAll<T>(this Element.Element parent, bool searchInGroups = false, bool searchInContainers = true, bool explorableOnly = false) where T : Element.Element
    {
      return parent.InternalFindAll<T>(searchInGroups, searchInContainers, explorableOnly, true, true);
    }

    /// <summary>
    /// Returns all elements of type T in the given element.
    /// </summary>
    /// <typeparam name="T">The type of child elements to search for.</typeparam>
    /// <param name="parent">The element to search in.</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups/pooling controls.</param>
    /// <param name="searchInContainers">Indicates whether the search should go also through containers.</param>
    /// <param name="explorableOnly">Indicates whether only explorable items shall be considered.</param>
    /// <returns>A collection with all children of type T in the given element.</returns>
    public static IList<T> FindAllChildren<T>(this Element.Element parent, bool searchInGroups = false, bool searchInContainers = true, bool explorableOnly = false) where T : Element.Element
    {
      return parent.InternalFindAll<T>(searchInGroups, searchInContainers, explorableOnly, false, false);
    }

    /// <summary>
    /// Returns all elements of type T in the given element.
    /// </summary>
    /// <typeparam name="T">The type of child elements to search for.</typeparam>
    /// <param name="parent">The element to search in.</param>
    /// <param name="searchInGroups">Indicates whether the search should go also through groups/pooling controls.</param>
    /// <param name="searchInContainers">Indicates whether the search should go also through containers.</param>
    /// <param name="explorableOnly">Indicates whether only explorable items shall be considered.</param>
    /// <param name="addParent">Indicates whether result will contain parent.</param>
    /// <param name="checkParent">Indicates whether parent shall be checked for start of search.</param>
    /// <returns>A collection with all children of type T in the given element.</returns>
    private static IList<T> InternalFindAll<T>(this Element.Element parent, bool searchInGroups, bool searchInContainers, bool explorableOnly, bool addParent, bool checkParent) where T : Element.Element
    {
      if (parent == null)
      {
        return new List<T>(0);
      }

      // The walk is breadth first, so results come level by level in child collection order. For
      // example, parent, then its children, then its grandchildren.
      var policy = new SearchPolicy(searchInGroups, searchInContainers, explorableOnly, checkParent);
      List<T> foundElements = new List<T>(16);
      Queue<Element.Element> queuedElements = new Queue<Element.Element>(16);


      queuedElements.Enqueue(parent);

      while (queuedElements.Count > 0)
      {
        Element.Element currentItem = queuedElements.Dequeue();
        var foundRequestedType = currentItem as T;
        if (foundRequestedType != null)
        {
          // The start element is left out only when addParent is false. This is how
          // FindAllChildren differs from FindAll.
          if (addParent || currentItem != parent)
          {
            foundElements.Add(foundRequestedType);
          }
        }

        var subElements = policy.FindChildrenOf(currentItem, parent);
        if (subElements == null)
        {
          continue;
        }
        // Nothing guards against cycles or repeats. An element reached twice would be listed
        // twice.
        subElements.ForEach(child => queuedElements.Enqueue(child));
      }

      return foundElements;
    }

    /// <summary>
    /// Policy object to polish EF search for element children.
    /// </summary>
    private class SearchPolicy
    {
      /// <summary>
      /// initializes Search Item.
      /// </summary>
      public SearchPolicy(bool searchInGroups, bool searchInContainers, bool explorableOnly, bool checkParent)
      {
        this.SearchInGroups = searchInGroups;
        this.SearchInContainers = searchInContainers;
        this.SearchInExplorableOnly = explorableOnly;
        this.CheckParentExplorability = checkParent;
      }

      /// <summary>
      /// Indicates whether the search should be performed in <see cref="Group"/> objects.
      /// </summary>
      public bool SearchInGroups { get; }

      /// <summary>
      /// Indicates whether the search should be performed in <see cref="Container"/> objects.
      /// </summary>
      public bool SearchInContainers { get; }

      /// <summary>
      /// Indicates whether the search should be performed only in explorable <see cref="Container"/> objects.
      /// </summary>
      public bool SearchInExplorableOnly { get; }

      /// <summary>
      /// Indicates whether the environment shall be checked for explorability, despite that it was allready
      /// explored one time. This is false when there are more serach passes planned..
      /// </summary>
      public bool CheckParentExplorability { get; }

      /// <summary>
      /// Returns all explorable <see cref="Element.Element"/>-object that should search based of this SearchPolicy.
      /// </summary>
      /// <param name="element">The <see cref="Element.Element"/> parent element</param>
      /// <param name="parent">The original parent the search item was initialized with.</param>
      public IEnumerable<Element.Element> FindChildrenOf<T>(T element, Element.Element parent) where T : Element.Element
      {
        // On the first pass the start element is expanded even when groups, containers or
        // unexplorable elements would otherwise be skipped, unless CheckParentExplorability is
        // set. That lets FindAllChildren search a group or a closed container it was given
        // directly.
        bool belowParent = CheckParentExplorability || element != parent;
        switch (element)
        {
          // A container that is filtered out returns null, so its subtree is never queued. Its own
          // entry was already added by the caller, so it still shows up in the result when it
          // matches T.
          case Container container when belowParent && (!SearchInContainers || (SearchInExplorableOnly && !container.Explorable)):
            break;
          case Container container:
            return container.Children;
          // Groups are skipped when SearchInGroups is false. A group is expanded only when it is
          // the unchecked start element.
          case Group group when belowParent && (!SearchInGroups || (SearchInExplorableOnly && !group.Explorable)):
            break;
          case Group group:
            return group.Children;
        }
        return null;
      }
    }

    #endregion //Finding Object on Page

    #region Hit Test

    /// <summary>
    /// Searches the element at the specified position.
    /// </summary>
    /// <param name="page">Page to search on.</param>
    /// <param name="pt">Position to search for.</param>
    /// <param name="zoom">The current editor zoom.</param>
    /// <param name="searchInGroups">Indicating whether search should go into groups or not.</param>
    /// <param name="includePinned">Include all pinned elements from the search</param>
    /// <returns>The element in page which is at the specified position.</returns>
    public static Element.Element Find(this Page page, UnitPoint pt, double zoom, bool searchInGroups = false, bool includePinned = true)
    {
      if (page == null || page.IsDisposed)
      {
        return null;
      }

      Element.Element elemAtPos = null;

      try
      {
        // Zuerst im Content suchen
        elemAtPos = page.Content.Find(pt, zoom, searchInGroups, includePinned);

        if (elemAtPos == null)
        {
          // Dann im Header suchen
          elemAtPos = page.Header.Find(pt, zoom, searchInGroups, includePinned);

          if (elemAtPos == null)
          {
            // Dann im Footer suchen
            elemAtPos = page.Footer.Find(pt, zoom, searchInGroups, includePinned);
          }
        }
      }
      catch (ObjectDisposedException)
      {
      }

      return elemAtPos;
    }

    /// <summary>
    /// Searches the element at the specified position.
    /// </summary>
    /// <param name="parent">Parent to search in.</param>
    /// <param name="pt">Position to search for.</param>
    /// <param name="zoom">The current editor zoom.</param>
    /// <param name="searchInGroups">Indicating whether search should go into groups or not.</param>
    /// <param name="includePinned">Include all pinned elements from the search</param>
    /// <returns>The element in parent which is at the specified position.</returns>
    public static Element.Element Find(this Element.Element parent, UnitPoint pt, double zoom, bool searchInGroups = false, bool includePinned = true)
    {
      if (parent == null)
      {
        return null;
      }

      Element.Element elemAtPos = null;

      // A pinned parent with includePinned false yields null at once, even if an unpinned child
      // lies under the point.
      if (includePinned || !parent.Pinned)
      {
        // Test ob parent PagePart ist oder getroffen wurde 
        if ((parent is PagePart) ||
            Contains(parent, pt, zoom))
        {
          elemAtPos = parent;

          Stack<Element.Element> cont = new Stack<Element.Element>(10);
          cont.Push(parent);

          while (cont.Count > 0)
          {
            Element.Element parent2Dive = cont.Pop();

            // Container Element
            if (parent2Dive is Container container)
            {
              ElementCollection items = container.Children;
              int itemCount = items.Count;
              // Children are scanned from last to first, so the topmost drawn element wins. Only
              // the first hit is descended into, giving the deepest topmost element.
              for (int i = itemCount - 1; i >= 0; i--)
              {
                var item = items[i];

                if (includePinned || !item.Pinned)
                {
                  // Abfrage, ob sich Point-Objekt in diesem Element befindet.
                  if (Contains(item, pt, zoom))
                  {
                    elemAtPos = item;
                    cont.Push(item);

                    break;
                  }
                }
              }
            }
            // Gruppen, sofern searchInGroups
            else if (searchInGroups && parent2Dive is Group group)
            {
              ElementCollection items = group.Children;
              int itemCount = items.Count;
              for (int i = itemCount - 1; i >= 0; i--)
              {
                var item = items[i];

                if (includePinned || !item.Pinned)
                {
                  // Abfrage, ob sich Point-Objekt in diesem Element befindet.
                  if (Contains(item, pt, zoom))
                  {
                    elemAtPos = item;
                    cont.Push(item);

                    break;
                  }
                }
              }
            }
          }
        }
      }

      // When the point lies outside the page part, a hit is kept only if the element lies wholly
      // off the paper. Overhanging parts of on-page elements are ignored, and the page part itself
      // is never returned then.
      if (elemAtPos != null && parent is PagePart && !Contains(parent, pt, zoom))
      {
        if (Equals(elemAtPos, parent))
        {
          elemAtPos = null;
        }
        else if (new Rect(parent.Page.PaperSize.AsMm).IntersectsWith(elemAtPos.GetBounds(BoundsReference.Global)))
        {
          elemAtPos = null;
        }
      }

      return elemAtPos;
    }

    /// <summary>
    /// Checks whether an element contains a given point.
    /// </summary>
    /// <param name="element">Element to contain the point.</param>
    /// <param name="pt">Point in global coordinates.</param>
    /// <param name="zoom">Zoom of the editor.</param>
    /// <returns>True, if element contains pt, otherwise false.</returns>
    private static bool Contains(Element.Element element, UnitPoint pt, double zoom)
    {
      if (element == null)
      {
        return false;
      }

      // relative Position von Point global auf Parent vom Element umrechnen
      Point ptEi = element.Global2Element(pt, false).AsMm;

      var path = element.CalculateHitTestPath(zoom, default(UnitSize?));
      // The cheap bounds check runs first, and the exact fill test runs only after it passes. The
      // point is first moved into the element's own coordinates, so the path and the point share
      // one frame.
      return path.Bounds.Contains(ptEi) && path.FillContains(ptEi, 0d, ToleranceType.Absolute);
    }

    /// <summary>
    /// Checks whether an elements outline intersects a given rectangle.
    /// </summary>
    /// <param name="element">Element to contain the point.</param>
    /// <param name="rect">Rectangle in Mm</param>
    /// <returns>True, if element contains pt, otherwise false.</returns>
    private static bool Contains(Element.Element element, Rect rect)
    {
      if (element == null)
        return false;

      // Element-Path clonen
      System.Windows.Media.Geometry geo = element.ElementPath.Clone();

      // An existing path transform is applied first, then the global render transform. That order
      // maps path space to page millimetres.
      if (geo.Transform != null)
      {
        TransformGroup grp = new System.Windows.Media.TransformGroup();
        grp.Children.Add(geo.Transform);
        grp.Children.Add(element.GlobalRenderTransform);
        geo.Transform = grp;
      }
      else
        geo.Transform = element.GlobalRenderTransform;
      RectangleGeometry rectGeo = new RectangleGeometry(rect);
      IntersectionDetail det = rectGeo.FillContainsWithDetail(geo);

      // Insiede-Wert zurückgeben
      if (det != IntersectionDetail.Empty && det != IntersectionDetail.NotCalculated) {
        return true;
      }

      return false;
    }

    #endregion Hit Test

    #region Below hit test

    /// <summary>
    /// Searches the element below the specified in parent at the specified position.
    /// </summary>
    /// <param name="parent">Parent to search in.</param>
    /// <param name="startElement">Element that searching beginns to check each item after the given item.</param>
    /// <param name="pt">Position to search for.</param>
    /// <param name="zoom">The current editor zoom.</param>
    /// <param name="includePinned">Choose whether considering pinned elements.</param>
    /// <returns>The element which is at the specified position.</returns>
    public static Element.Element FindElementBelow(this Container parent, Element.Element startElement, UnitPoint pt, double zoom, bool includePinned = true)
    {
      // The point must first hit the container itself. This uses the same check as hit testing.
      if (!Contains(parent, pt, zoom))
      {
        return null;
      }

      Element.Element elemAtPos = null;

      bool found = false;

      ElementCollection items = parent.Children;
      int itemCount = items.Count;

      // The scan runs topmost first. Only items drawn below startElement are checked, because
      // found becomes true after startElement is passed. If startElement is not a child, the
      // result is null.
      for (int i = itemCount - 1; i >= 0; i--)
      {
        var item = items[i];
        if (found)
        {
          if (includePinned || !item.Pinned)
          {
            // Abfrage, ob sich Point-Objekt in diesem Element befindet.
            if (Contains(item, pt, zoom))
            {
              if (item is Container cont)
              {
                // A hit container is resolved to its deepest hit child, groups excluded. This can
                // be the container itself.
                elemAtPos = cont.Find(pt, zoom, false, includePinned);
              }
              else
              {
                elemAtPos = item;
              }
              break;
            }
          }
        }

        if (Equals(item, startElement))
          found = true;
      }

      return elemAtPos;
    }

    #endregion

    #region Rubber band helper

    /// <summary>
    /// Searches all elements within the area that is spaned by two points.
    /// </summary>
    /// <param name="p1">Point (in Mm) from which searchign should be started.</param>
    /// <param name="p2">Point (in Mm) to which searching should be accomplished.</param>
    /// <param name="parent">Parent element in which searching should take place.</param>
    /// <param name="searchInGroups">Indicator whether searching should include elements in groups.</param>
    /// <param name="searchInChildren">Indicator whether searching should be done recursively.</param>
    /// <param name="includePinned">Choose whether considering pinned elements.</param>
    public static List<Element.Element> FindAll(UnitPoint p1, UnitPoint p2, Element.Element parent, bool searchInGroups, bool searchInChildren, bool includePinned = true)
    {
      // The rectangle is normalised, so dragging in any direction works. For example, (10,20) and
      // (4,5) give x=4, y=5, w=6, h=15.
      Rect rect = new Rect(Math.Min(p1.AsMm.X, p2.AsMm.X), Math.Min(p1.AsMm.Y, p2.AsMm.Y), Math.Abs(p1.AsMm.X - p2.AsMm.X), Math.Abs(p1.AsMm.Y - p2.AsMm.Y));
      List<Element.Element> elemList = new List<Element.Element>();
      if (parent is Container container)
      {
        var filteredChilds = container.Children.Where(child => (includePinned || !child.Pinned) && Contains(child, rect));

        foreach (var child in filteredChilds)
        {
          elemList.Add(child);
          if (searchInChildren)
          {
            // Children are added in parent-first order. Recursion uses the same rectangle, so a
            // child is kept only if it overlaps it too.
            elemList.AddRange(FindAll(p1, p2, child, searchInGroups, searchInChildren, includePinned));
          }
        }
      }
      else if (searchInGroups && parent is Group group)
      {
        var filteredChilds = group.Children.Where(child => (includePinned || !child.Pinned) && Contains(child, rect));

        foreach (var child in filteredChilds)
        {
          elemList.Add(child);
          if (searchInChildren)
          {
            elemList.AddRange(FindAll(p1, p2, child, searchInGroups, searchInChildren, includePinned));
          }
        }
      }

      return elemList;
    }

    #endregion

    /// <summary>
    /// Checks whether an element is explorable, regarding its containng hierarchie
    /// </summary>
    /// <param name="element">The element to check for explorability.</param>
    /// <param name="includeGroups">Indicates whether explorability of all groups containing the element will be checked.</param>
    /// <returns><c>True</c> if all environments are explorable; <c>False</c> otherwise.</returns>
    public static bool IsExplorable(this Element.Element element, bool includeGroups = false)
    {
      bool explorable = true;
      Element.Element fromElement = element;
      // Stops at the first container that is not explorable. The element's own Explorable flag is
      // never checked, only its ancestors'.
      while (fromElement.ParentContainer != null)
      {
        explorable &= fromElement.ParentContainer.Explorable;
        fromElement = fromElement.ParentContainer;
        if (!explorable) break;
      }

      if (includeGroups && explorable)
      {
        fromElement = element;
        if (fromElement is Group fromGroup)
        {
          // Here the element itself counts when it is a group, unlike the container walk above.
          explorable &= fromGroup.Explorable;
        }
        // GetParentGroup(false) gives the nearest group above each step, so every enclosing group
        // is checked up to the top.
        while (fromElement.GetParentGroup(false) is Group g && explorable)
        {
          explorable &= g.Explorable;
          fromElement = g;
          if (!explorable) break;
        }

      }
      return explorable;
    }

    /// <summary>
    /// Searches all parents of elements in the given collection and returns it as an
    /// array of elements.
    /// </summary>
    /// <param name="elems">An element collection to search all parents of.</param>
    /// <returns>All parents of elements in the given collection.</returns>
    public static Container[] GetParents(IEnumerable<Element.Element> elems)
    {
      // dupletten containers
      var parents = new Dictionary<ElementID, Container>();
      foreach (Element.Element elem in elems)
      {
        // Keyed by Parent.ID, so siblings add their container only once. Each elem needs a
        // non-null Parent.
        parents[elem.Parent.ID] = elem.ParentContainer;
      }
      return parents.Values.ToArray();
    }

    /// <summary>
    /// Finds the parent group.
    /// </summary>
    /// <param name="elem">The elem.</param>
    /// <param name="findTopMost">if set to <c>true</c>, [find top most].</param>
    public static Group GetParentGroup(this Element.Element elem, bool findTopMost = false)
    {
      Element.Element tempElem = elem;

      Group topElem = null;

      // Walks up to the root. With findTopMost set, the last group met is the outermost one.
      while (tempElem != null)
      {
        tempElem = tempElem.Parent;

        if (tempElem is Group tempGrp)
        {
          topElem = tempGrp;

          if (!findTopMost)
            break;
        }
      }

      return topElem;
    }

    /// <summary>
    /// Returns all elements having a databinding with value type or type not set.
    /// </summary>
    public static IEnumerable<Element.Element> GetElementsWithGenericDataBinding(this Page page)
    {
      Page root = page.GetBasePage();
      // PageRoot is added separately because the page FindAll lists only header, content and
      // footer contents. The search runs on the base page.
      return root.FindAll<Element.Element>(searchInGroups: true).Append(root.PageRoot).Where(e => e.DataBinding.IsGeneric);
    }

    #region Link elements

    /// <summary>
    /// Searches in the page whole element hierarchie for the element with the given id.
    /// </summary>
    /// <param name="page">Page to search on, may be null.</param>
    /// <param name="id">ID of the element to search, may be <c>Guid.Empty</c>.</param>
    /// <returns>Found element or NULL otherwise.</returns>
    public static Element.Element Find(this Page page, ElementID id)
    {
      if (id == ElementID.Empty || page == null)
      {
        return null;
      }

      Element.Element elem;

      // On a miss the whole page is scanned and every element is cached. Later lookups of any ID
      // then cost one dictionary access.
      if (!page.LinkIDCache.TryGetValue(id, out elem))
      {
        foreach (var item in page.FindAll(true))
        {
          // With duplicate IDs the element found last is cached, and that is also the one
          // returned.
          page.LinkIDCache[item.ID] = item;// wenn mehre elemente die gleiche id haben, wird die zuletzt gefundene übernommen. Das ist nicht bei allen operationen gut aber bei vielen.(löschen)
          if (item.ID == id)
          {
            elem = item;
          }
        }
        if (elem == null)
        {
          // A miss is cached as null, so repeated unknown IDs do not rescan. A null entry is never
          // evicted here, so an element added later stays unfound until the cache is cleared
          // elsewhere.
          page.LinkIDCache[id] = null;
        }
      }
      else if (elem != null)
      {
        // cache valid?
        if (elem.Parent == null || elem.Page == null)
        {
          page.LinkIDCache.Remove(id);
          elem = null;
        }
      }

      return elem;
    }

    /// <summary>
    /// Searches in the element hierarchie for the element with the given id.
    /// </summary>
    /// <param name="parent">Parent to search in, may be null.</param>
    /// <param name="id">ID of the element to search, may be <c>Guid.Empty</c>.</param>
    /// <returns>Found element or NULL otherwise.</returns>
    public static Element.Element Find(this Element.Element parent, ElementID id)
    {
      // The search includes parent itself. Groups and all containers are searched, whether
      // explorable or not.
      return parent.FindAll(searchInGroups: true, searchInContainers: true, explorableOnly: false).FirstOrDefault(child => child.ID.Equals(id));
    }

    /// <summary>
    /// Checks if the given element is a child of the parent element.
    /// </summary>
    public static bool ContainsChild(this Element.Element parent, Element.Element elem)
    {
      // Checked by ID, so any descendant with the same ID as elem also counts.
      return parent != null && elem != null && parent != elem && parent.Find(elem.ID) != null;
    }

    #endregion

    /// <summary>
    /// Gets the parent element by type <typeparamref name="T"/> of element by ascending the element hierarchy.
    /// </summary>
    /// <typeparam name="T">The type of the searched parent element.</typeparam>
    /// <param name="elem">The element to search from.</param>
    /// <returns>The parent element of type <typeparamref name="T"/>.</returns>
    public static T GetParent<T>(this Element.Element elem) where T : Element.Element
    {
      if(elem?.Parent == null)
      {
        return default(T);
      }

      // Recursive, one level per frame. Returns the nearest ancestor of type T, never elem itself.
      return elem.Parent as T ?? elem.Parent.GetParent<T>();
    }

    /// <summary>
    /// Tries to find the label that is responsible for the given label consumer.
    /// <para>
    /// Searches the following labelnames in this order.
    /// <list type="number">
    ///   <item>
    ///     <description>Name of the consumer</description>
    ///   </item>
    ///   <item>
    ///     <description>By bubbling out of to siblings</description>
    ///   </item>
    ///   <item>
    ///     <description>By searching through children of the searched siblings</description>
    ///   </item>
    ///   <item>
    ///     <description>By bubbling out of further</description>
    ///   </item>
    ///   <item>
    ///     <description>By searching through the containing environments</description>
    ///   </item>
    /// </list>
    /// </para>
    /// </summary>
    /// <param name="consumer">The consumer to find the responsible label for.</param>
    /// <param name="name">Name of the label to search for.</param>
    /// <returns>The responsible label or <see langword="null"/> if not found.</returns>
    public static ILabelElement FindLabelByName(this Element.Element consumer, string name)
    {
      // The first stage that finds a match wins. Names match without regard to case.
      if (consumer?.Page == null || string.IsNullOrWhiteSpace(name))
      {
        return null;
      }

      ILabelElement result = null;

      if (consumer is ILabelElement labelOnSelf && string.Equals(labelOnSelf.Name, name, StringComparison.OrdinalIgnoreCase))
      {
        result = labelOnSelf;
      }

      // Sibling labels win over the consumer's own children. Sibling subtrees come next, then the
      // outer levels.
      result ??= FindSiblingLabels(consumer).FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

      result ??= FindChildLabels(consumer).FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

      result ??= FindSiblings(consumer).SelectMany(FindChildLabels).FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

      result ??= FindParentLabels(consumer).FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

      return result;
    }

    /// <summary>
    /// Tries to find the label that is responsible for the given label consumer.
    /// <para>
    /// Searches the following labelnames in this order.
    /// <list type="number">
    ///   <item>
    ///     <description>Name of the consumer</description>
    ///   </item>
    ///   <item>
    ///     <description>By bubbling out of to siblings</description>
    ///   </item>
    ///   <item>
    ///     <description>By searching through children of the searched siblings</description>
    ///   </item>
    ///   <item>
    ///     <description>By bubbling out of further</description>
    ///   </item>
    ///   <item>
    ///     <description>By searching through the containing environments</description>
    ///   </item>
    /// </list>
    /// </para>
    /// </summary>
    /// <param name="consumer">The consumer to find the responsible label for.</param>
    /// <param name="name">Name of the label to search for.</param>
    /// <returns>The responsible label or <see langword="null"/> if not found.</returns>
    public static ILabelElement[] FindLabelsByName(this Element.Element consumer, string name)
    {
      if (consumer?.Page == null || string.IsNullOrWhiteSpace(name))
      {
        return new ILabelElement[0];
      }

      IEnumerable<ILabelElement> result = new ILabelElement[0];

      if (consumer is ILabelElement labelOnSelf && string.Equals(labelOnSelf.Name, name, StringComparison.OrdinalIgnoreCase))
      {
        result = result.Append(labelOnSelf);
      }

      result = result.Concat(FindSiblingLabels(consumer).Where(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)));

      result = result.Concat(FindChildLabels(consumer).Where(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)));

      result = result.Concat(FindSiblings(consumer).SelectMany(FindChildLabels).Where(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)));

      result = result.Concat(FindParentLabels(consumer).Where(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)));

      // All stages are joined in the same order as FindLabelByName. Distinct removes labels
      // reached by more than one stage, and the first occurrence is kept.
      return result.Distinct().ToArray();
    }

    private static IEnumerable<ILabelElement> FindSiblingLabels(Element.Element consumer)
    {
      if (consumer?.Parent == null)
      {
        return new ILabelElement[0];
      }

      return FindSiblings(consumer).OfType<ILabelElement>();
    }

    private static IEnumerable<Element.Element> FindSiblings(Element.Element consumer)
    {
      if (consumer?.Parent == null)
      {
        return new Element.Element[0];
      }

      // Direct children only, with no descent into groups or containers. The consumer itself is
      // left out.
      var result = consumer.Parent.FindAllChildren<Element.Element>(false, false).Where(e => e != consumer);

      if (consumer.Parent is Group)
      {
        // Inside a group, the children of every enclosing level count as siblings too. The loop
        // goes up through the group chain, and the first non-group parent ends the walk after one
        // step.
        for (var parent = consumer.Parent.Parent; parent != null; parent = parent.Parent as Group)
        {
          var labelsOnParent = parent.FindAllChildren<Element.Element>(false, false);
          result = result.Concat(labelsOnParent);
        }
      }

      return result;
    }

    private static IEnumerable<ILabelElement> FindChildLabels(Element.Element consumer)
    {
      if (consumer == null)
      {
        return new ILabelElement[0];
      }

      // Descends into groups and containers. The consumer itself is not included.
      return consumer.FindAllChildren<Element.Element>(true).OfType<ILabelElement>();
    }

    private static IEnumerable<ILabelElement> FindParentLabels(Element.Element consumer)
    {
      if (consumer?.ParentContainer?.Parent == null)
      {
        return new ILabelElement[0];
      }

      var result = new List<ILabelElement>();
      // Starts above the consumer's container, so labels beside that container and further out are
      // found. Direct children are taken at each level up to the root.
      for (var parent = consumer.ParentContainer.Parent; parent != null; parent = parent.Parent)
      {
        result.AddRange(parent.FindAllChildren<Element.Element>(false, false).OfType<ILabelElement>());
      }

      return result;
    }
  }
}
