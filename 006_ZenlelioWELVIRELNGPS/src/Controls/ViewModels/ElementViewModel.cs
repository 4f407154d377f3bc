/*
 * Builds a tree of element view models. Each node adds itself to its parent's Children during
 * construction, so a parent must exist before its children. Interactive elements become leaves
 * with a tab index and an ignore flag. Every other element becomes a container that shows its
 * display name. A leaf's tab index lowers every ancestor's tab index. Changing IsIgnored pushes
 * the value down to all descendants, then recomputes each ancestor from its direct children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class ElementViewModel : ViewModelBase<Element.Element>
    {
        #region Fields

        private bool _IsSelected;

        private bool? _IsIgnored;

        /// <summary>
        /// -1 means no tab index. A container keeps -1 until a descendant with a tab index lowers
        /// it.
        /// </summary>
        private int _TabIndex = -1;

        #endregion

        public IList<ElementViewModel> Children { get; } = new List<ElementViewModel>();

        #region Constructors

        public ElementViewModel(int creationIndex, Element.Element model, ElementViewModel parent = null)
            : base(model)
        {

            Image = IconAttribute.GetIconFor(Model.GetType()).IconWpf16;

            Level = 0;
            Parent = parent;
            // Level is the depth, so a root's grandchild gets 2. The node joins the parent's list
            // before IsIgnored is assigned below, so the parent's recomputation already includes
            // it.
            if (Parent != null)
            {
                Level = Parent.Level + 1;
                Parent.Children.Add(this);
            }

            var interactiveElement = Model as InteractiveElement;
            if (interactiveElement != null)
            {
                // Assigning through the property starts the propagation, so the ancestors are
                // recalculated as soon as this leaf joins the tree.
                IsIgnored = !interactiveElement.IsTabStop;
                TabIndex = interactiveElement.TabIndex;
                Content = interactiveElement.Description;
            }
            else
            {
                IsContainer = true;
                Content = Model.DisplayName;
            }

            CreationIndex = creationIndex;
        }

        #endregion

        #region Properties

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                Set(ref _IsSelected, value);
            }
        }

        public ElementViewModel Parent { get; }

        public int TabIndex
        {
            get
            {
                return _TabIndex;
            }
            private set
            {
                _TabIndex = value;
                // Assigning Parent.TabIndex runs this same setter on the parent, so the minimum
                // climbs up one level at a time. Example: a parent at -1 takes 5 from its first
                // child, then 3 from a second child, and keeps 3 when a third child brings 7.
                if (Parent == null)
                {
                    return;
                }

                if (_TabIndex == -1)
                {
                    return;
                }

                if (Parent.TabIndex == -1 || _TabIndex < Parent.TabIndex)
                { //can't locate accurately between textual containers
                    Parent.TabIndex = _TabIndex;
                }
            }
        }

        public int CreationIndex { get; }

        public string Content { get; }

        public ImageSource Image { get; }

        public int Level { get; }

        public bool IsContainer { get; }

        /// <summary>
        /// Gets or sets a value indicating whether leave the element out. Null value is used to display mixed state.
        /// </summary>
        public bool? IsIgnored
        {
            get
            {
                return _IsIgnored;
            }
            set
            {
                // Propagation runs only when Set reports a change.
                if (Set(ref _IsIgnored, value))
                {
                    //set all subitems
                    foreach (var item in GetAllChildren())
                    {
                        // Setting descendants silently stops each of them from starting a
                        // propagation of its own.
                        item.SetIgnoredSilent(_IsIgnored);
                    }

                    //set all parents
                    foreach (var item in GetAllParents())
                    {
                        // Ancestors come nearest first, so each one is recomputed from children
                        // that already hold their new values.
                        bool? newParentValue;
                        PiWeb.PropertyGrid.CompareHelper.HasOneDistinctValue(item.Children.Select(child => child.IsIgnored), out newParentValue);
                        item.SetIgnoredSilent(newParentValue);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises the notification but skips Set, and with it the propagation in IsIgnored.
        /// </summary>
        private void SetIgnoredSilent(bool? value)
        {
            _IsIgnored = value;
            RaisePropertyChanged(nameof(IsIgnored));
        }

        /// <summary>
        /// Returns all children elements.
        /// </summary>
        /// <returns>All children elements.</returns>
        private IEnumerable<ElementViewModel> GetAllChildren()
        {
            if (!IsContainer)
            {
                yield break;
            }

            // A depth-first walk with an explicit stack, yielded lazily. Items come out in stack
            // order, not list order.
            var childrenToValidate = new Stack<ElementViewModel>(Children);
            while (childrenToValidate.Any())
            {
                var current = childrenToValidate.Pop();
                if (current.IsContainer)
                {
                    current.Children.ForEach(childrenToValidate.Push);
                }

                yield return current;
            }
        }

        /// <summary>
        /// Returns all parent elements.
        /// </summary>
        /// <returns>All parent elements.</returns>
        private IEnumerable<ElementViewModel> GetAllParents()
        {
            ElementViewModel current = this;
            // Walks from the direct parent up to the root.
            while ((current = current.Parent) != null)
            {
                yield return current;
            }
        }
    }
}
