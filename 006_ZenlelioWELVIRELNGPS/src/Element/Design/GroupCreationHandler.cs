/*
 * Describes one kind of group that can be offered for creation: a name, description and icon for
 * display, a creator delegate that builds the Group from an element resolver and the elements, and
 * an optional predicate deciding which element arrays it accepts.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    public class GroupCreationHandler
    {
        public delegate Group ElementGroupCreator(IElementResolver elementResolver, Element[] elements);

        public GroupCreationHandler(string name, string description, ImageSource icon, ElementGroupCreator executeHandler, Func<Element[], bool> canExecuteHandler = null)
        {
            this.Name = name;
            this.Description = description;
            this.Icon = icon;
            this.ExecuteHandler = executeHandler;
            this.CanExecuteHandler = canExecuteHandler;
        }

        public string Name { get; }
        public string Description { get; }
        public ImageSource Icon { get; }
        public Func<Element[], bool> CanExecuteHandler { get; }
        public ElementGroupCreator ExecuteHandler { get; }

        /// <summary>
        /// A null predicate accepts every array, so a handler built without one treats any
        /// selection as executable.
        /// </summary>
        public bool CanExecute(Element[] elems) => CanExecuteHandler == null || CanExecuteHandler(elems);

        /// <summary>
        /// Execute calls the creator directly and does not consult CanExecute.
        /// </summary>
        public Group Execute(IElementResolver elementResolver, Element[] elems) => ExecuteHandler(elementResolver, elems);
    }
}
