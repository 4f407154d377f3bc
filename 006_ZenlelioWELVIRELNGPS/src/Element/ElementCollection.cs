using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Container class for <see cref="Element"/>.
    /// </summary>
    public class ElementCollection : IList<Element>
    {
        #region events
        /// <summary>
        /// Event name for element added.
        /// </summary>
        public const string EventNameElementAdded = "ElementAdded";

        /// <summary>
        /// Event name for element moved.
        /// </summary>
        public const string EventNameElementMoved = "ElementMoved";

        /// <summary>
        /// Event name for element removed.
        /// </summary>
        public const string EventNameElementRemoved = "ElementRemoved";

        /// <summary>
        /// Event name for a reset.
        /// </summary>
        public const string EventNameReset = "Reset";

        /// <summary>
        /// Gets called when a property of one of the elements has changed.
        /// </summary>
        public event EventHandler Changed;
        #endregion events

        #region data
        /// <summary>
        /// Replaced in the constructor whenever elements are passed in.
        /// </summary>
        readonly IList<Element> _List = new SlimList<Element>();
        bool _EventsEnabled = true;
        /// <summary>
        /// Set while events are suspended and at least one change happened, so that ResumeEvents
        /// raises a single Reset.
        /// </summary>
        bool _HasEvents;
        #endregion data

        #region construction
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementCollection"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="elements">The elements.</param>
        public ElementCollection( Element parent, params Element[] elements )
        {
            Parent = parent;

            if ( elements == null || elements.Length == 0 )
                return;

            // The passed elements are copied into a new list, which stays modifiable through
            // Add, Insert, Remove, Move, Clear and the set-index path.
            List<Element> copy = new List<Element>( elements );
            _List = copy;

            // Every parent is set before any event fires, so handlers already see consistent
            // parent links for all the elements.
            foreach ( var elem in copy )
                elem.SetParent( Parent );

            foreach ( var elem in copy )
                this.OnChanged( EventNameElementAdded, elem );
        }
        #endregion construction

        #region public interface

        /// <summary>
        /// Gets the parent <see cref="Element"/>.
        /// </summary>
        public Element Parent { get; }

        /// <summary>
        /// Adds a range of elements.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public void AddRange( IEnumerable<Element> elements )
        {
            if ( elements != null )
                elements.ForEach( Add );
        }

        /// <summary>
        /// Removes a range of elements.
        /// </summary>
        /// <param name="elements">The elements.</param>
        public void RemoveRange( IEnumerable<Element> elements )
        {
            if ( elements == null )
                return;

            foreach ( var elem in elements )
                Remove( elem );
        }

        /// <summary>
        /// Moves an element to a new index.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="newIndex">The new index.</param>
        public void Move( Element element, int newIndex )
        {
            if ( element == null )
                return;

            // The index is clamped into range, for example -5 becomes 0 and 99 becomes Count-1. If
            // the element is not in the list, Remove does nothing and Insert adds it without
            // setting its parent.
            newIndex = Math.Min( this.Count - 1, Math.Max( newIndex, 0 ) );

            if ( newIndex == this.IndexOf( element ) )
                return;

            // Removing first shifts later items down, so newIndex refers to a position in the
            // shortened list, which is still valid after the clamp above.
            _List.Remove( element );
            _List.Insert( newIndex, element );
            this.OnChanged( EventNameElementMoved, element );
        }

        private int GetIndexOf( Element element )
        {
            return _List.IndexOf( element );
        }

        /// <summary>
        /// Copies the contents of the collection to an array.
        /// </summary>
        /// <returns>Array containing the contents of the collection.</returns>
        public Element[] ToArray()
        {
            return _List.ToArray();
        }

        /// <summary>
        /// Suspends all events.
        /// </summary>
        public void SuspendEvents()
        {
            // Clears any pending flag, so only changes made from now on cause a Reset when events
            // resume.
            _EventsEnabled = _HasEvents = false;
        }

        /// <summary>
        /// Resumes the event.
        /// </summary>
        public void ResumeEvents()
        {
            _EventsEnabled = true;
            if ( _HasEvents )
                OnChanged( EventNameReset, this.Parent );
            _HasEvents = false;
        }
        #endregion public interface

        #region local helper

        /// <summary>
        /// Gets called when the <see cref="Changed"/> event should be raised.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="element">The element whose property changed [may be null].</param>
        protected void OnChanged( string propertyName, Element element )
        {
            // While suspended, layout invalidation and page notifications are skipped too, not
            // only the Changed event.
            if ( _EventsEnabled )
            {
                //Invalidate parent container's layout
                if (Parent != null)
                {
                    //Invalidate layout
                    (Parent as Container)?.Layout.InvalidateLayout();

                    //Notify report about changes in the collection
                    var report = Parent.Page;
                    if (report != null)
                    {
                        Parent.Page.OnChildChanged(element, new PropertyChangedEventArgs(propertyName));
                        if (element is ISelritraInfoProvider)
                        {
                            Parent.Page.OnSelritraInfoChanged(element, EventArgs.Empty);
                        }
                    }
                }

                // raise event
                Changed?.Invoke( this, EventArgs.Empty );
            }
            else
            {
                _HasEvents = true;
            }
        }
        #endregion local helper

        #region overrides

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if ( _List.Count == 0 )
                return "{Empty}";

            if ( _List.Count == 1 )
                return string.Format( "1 element: {0}", _List[0] );

            return string.Format( "{0} elements", _List.Count );
        }
        #endregion overrides

        #region IList<Element> impl

        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value at the specified index.</returns>
        public Element this[int index]
        {
            get { return _List[index]; }
            set
            {
                // Clamped like Move. For an empty list the index becomes 0 and the indexer below
                // throws.
                index = Math.Max( 0, Math.Min( index, this._List.Count - 1 ) );

                if ( value == null )
                    return;

                // Setting an element that is already present moves it rather than duplicating it,
                // and the element that was at the index is not replaced.
                if ( Contains( value ) )
                {
                    this.Move( value, index );
                    return;
                }

                // The element being displaced is detached before the new one is attached, but no
                // Removed event is raised for it; only Added for the new element.
                _List[index].SetParent( null );
                _List[index] = value;
                value.SetParent( Parent );
                this.OnChanged( EventNameElementAdded, value );
            }
        }

        /// <summary>
        /// Gets the item count.
        /// </summary>
        /// <value>The item count.</value>
        public int Count => _List.Count;

        /// <summary>
        /// Adds an element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void Add( Element element )
        {
            // Duplicates are ignored. A null element passes this check and then fails at
            // SetParent.
            if ( this.Contains( element ) )
                return;

            _List.Add( element );
            element.SetParent( Parent );
            this.OnChanged( EventNameElementAdded, element );
        }

        /// <summary>
        /// Inserts an element at the given position.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="element">The element.</param>
        public void Insert( int index, Element element )
        {
            if ( element == null )
                throw new ArgumentNullException( "element" );

            if ( this.Contains( element ) )
                return;

            // Unlike Move, the clamp allows Count, which appends at the end.
            _List.Insert( Math.Max( 0, Math.Min( index, _List.Count ) ), element );
            element.SetParent( Parent );
            this.OnChanged( EventNameElementAdded, element );
        }

        /// <summary>
        /// Checks if the collection contains the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>true if the collection contains the element</returns>
        public bool Contains( Element element )
        {
            return this.GetIndexOf( element ) >= 0;
        }

        /// <summary>
        /// Removes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>true if the element could be removed</returns>
        public bool Remove( Element element )
        {
            if ( element == null )
                throw new ArgumentNullException( "element" );

            var index = this.GetIndexOf( element );
            if ( index < 0 )
                return false;

            _List.RemoveAt( index );
            element.SetParent( null );
            this.OnChanged( EventNameElementRemoved, element );
            return true;
        }

        /// <summary>
        /// Removes the element at the given position.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt( int index )
        {
            if ( index < 0 || index >= _List.Count )
                throw new ArgumentOutOfRangeException( "index" );

            // Going through Remove ensures the parent is detached and the event fires.
            this.Remove( _List[index] );
        }

        /// <summary>
        /// Clears all elements.
        /// </summary>
        public void Clear()
        {
            if ( this.Count == 0 )
                return;

            // The list is copied first, so the elements can still be reported after the inner list
            // is emptied. Parents are cleared before the list, and events are raised last, one per
            // element.
            var removedList = _List.ToList();

            foreach (var elem in removedList)
                elem.SetParent( null );

            _List.Clear();

            foreach ( var elem in removedList )
                this.OnChanged( EventNameElementRemoved, elem );
        }

        /// <summary>
        /// Indexes of the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The index or -1</returns>
        public int IndexOf( Element element )
        {
            return this.GetIndexOf( element );
        }

        /// <summary>
        /// Enumerates the contained elements.
        /// </summary>
        /// <returns>Enumerator of the inner list.</returns>
        public IEnumerator<Element> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        /// <summary>
        /// Copies the elements to the given array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo( Element[] array, int arrayIndex )
        {
            _List.CopyTo( array, arrayIndex );
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly => false;

        #endregion IList<Element> impl
    }
}
