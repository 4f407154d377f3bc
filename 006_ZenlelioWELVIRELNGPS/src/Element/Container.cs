/*
 * Hosts child elements inside one element. It keeps them in Children, draws them (clipped to its
 * own outline when ClipChildren is set), passes data updates on to each of them, and writes and
 * reads them as nested Element nodes. Arrangement is handed to a ContainerLayoutManager, which
 * builds a layout from LayoutDefinition through the injected ILayoutProvider. Render runs that
 * layout before drawing, and a change in the layout is reported to the page as a change of this
 * child. The description is stored as raw expression text and evaluated each time Description is
 * read. Deserialization expects BeginDeserialization to run first, which empties the children, the
 * layout and the description before nodes are read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;


namespace Zenlelio.WELVIREL.NGPS.Element
{
    [Icon(typeof(Container))]
    [I18NTooltip("Tooltip", typeof(Container))]
	[I18NCategory(nameof(Container), typeof(KnownElementCategories))]
    [I18NDescription(nameof(Description), typeof(Container))]
    [AllowedChildren(false, typeof(ISpecialContainerChildElement))]
    [ToolboxVisible(true)]
    [PopupMenu(typeof(ContainerPopupMenu), false, TopMostPopup = true, Position = 100)]
    [DataBindingCondition(MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics)]
    [HandleDataTag(HandleDataTagMode.PreferCreateElements)]
    public class Container : Element, ILayoutContainer, IElementCollection
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and never replaced; it holds the current layout and
        /// calls HandleLayoutChanged whenever that layout raises LayoutChanged.
        /// </summary>
        private readonly ContainerLayoutManager _LayoutManager;
        /// <summary>
        /// Raw expression text behind Description. It is null after construction and after
        /// BeginDeserialization; the public setter can never set it back to null.
        /// </summary>
        private string _ElementDescription;

        #endregion

        #region Initialization

        /// <summary>
        /// Default size is 60 × 60 mm. Because this chains through the two-argument constructor,
        /// ClipChildren ends up true.
        /// </summary>
        public Container(ILayoutProvider layoutProvider) : this(layoutProvider, new UnitSize(60, 60, PageUnit.Mm))
        {
        }

        /// <summary>
        /// Only this path sets ClipChildren; a subclass that calls the three-argument constructor
        /// directly keeps the bool default false unless it sets the flag itself.
        /// </summary>
        protected Container(ILayoutProvider layoutProvider, UnitSize initialSize) : this(layoutProvider, initialSize, AllowedTransformation.Location | AllowedTransformation.Size)
        {
            ClipChildren = true;
        }
        protected Container(ILayoutProvider layoutProvider, UnitSize initialSize, AllowedTransformation allowedTransformations) : base(initialSize, allowedTransformations)
        {
            // The manager receives this container as the ILayoutContainer its layouts are created
            // for.
            _LayoutManager = new ContainerLayoutManager(layoutProvider, this, HandleLayoutChanged);
            Explorable = true;
			Children = new ElementCollection(this);
        }

        #endregion

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public bool Explorable { get; protected set; }

        [System.ComponentModel.Browsable(false)]
        public override bool NeedBorder => Explorable || base.NeedBorder;

		[System.ComponentModel.Browsable(false)]
        protected bool ClipChildren { get; set; }

        [I18NName("Prop.Layout", typeof(Container))]
        [I18NDescription(nameof(Layout), typeof(Container))]
        [I18NCategory(nameof(WellKnownCategories.Appearance), typeof(WellKnownCategories))]
        [EditorProperty]
        public virtual LayoutDefinition LayoutDefinition
        {
            // Reads null when the layout was set through SetLayout(Layout.Layout), because the
            // manager clears the stored definition in that overload.
            get { return _LayoutManager.CurrentLayoutDefinition; }
            set
            {
                // Assigning the definition already in use returns early, so no layout is rebuilt
                // and no change is raised.
                if (_LayoutManager.CurrentLayoutDefinition == value)
                    return;

                // The manager asks the layout provider to create a layout for this container from
                // the definition; a null definition leaves no layout at all.
                _LayoutManager.SetLayout(value);
                OnChanged(nameof(LayoutDefinition));
            }
        }

        [I18NName("Prop.ElementDescription", typeof(Container))]
        [I18NDescription(nameof(ElementDescription), typeof(Container))]
        [I18NCategory(nameof(WellKnownCategories.General), typeof(WellKnownCategories))]
        [EditorProperty(PresenterType = typeof(Property.ViewModels.FormulaPropertyViewModel))]
        [Property.Metadata.FormulaPropertyMetadata(HasMultilineSupport = false, AutoGrow = false)]
        public string ElementDescription
        {
            get => this._ElementDescription;
            set
            {
                // Null is ignored, so the description cannot be cleared to null through this
                // setter. An empty string is accepted and is simply not serialized.
                if (value == null || value == this._ElementDescription)
                    return;
                this._ElementDescription = value;
                this.OnChanged(nameof(ElementDescription));
                // Description is derived from this text, so its change is raised as well.
                this.OnChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Evaluated on every read. For example, if the expression engine throws or yields null,
        /// the raw text itself is returned.
        /// </summary>
        public override string Description => Evaluate(this.ElementDescription);

        protected override IEnumerable<Element> ChildItems => Children;

        /// <summary>
        /// False both when there is no layout and when the current layout is the
        /// DefaultLayoutHandler.
        /// </summary>
        public bool HasLayout => _LayoutManager.HasLayout;

        public ILayout Layout => _LayoutManager;

        protected ILayout CurrentLayout => _LayoutManager.CurrentLayout;

        [System.ComponentModel.Browsable(false)]
        public virtual ElementCollection Children { get; }
        #endregion

        #region Protected Methods

        /// <summary>
        /// The area starts at the origin with the container's size in millimetres; for a 60 × 60 mm
        /// container it is (0, 0, 60, 60) before any subclass narrows it in OnCalculateLayoutRect.
        /// </summary>
        public Rect CalculateLayoutRect()
        {
            Rect containerArea = new Rect(Transform.Size.AsMm);
            return OnCalculateLayoutRect(containerArea);
        }

        /// <summary>
        /// Sets a ready-made layout. Its definition becomes null, so LayoutDefinition reads null
        /// afterwards and Serialize writes no Layout node.
        /// </summary>
        protected void SetLayout(Layout.Layout layout)
        {
            _LayoutManager.SetLayout(layout);
        }

        private void HandleLayoutChanged()
        {
            // Without a page nothing is reported; the empty property name marks the change as not
            // tied to one property.
            Page?.OnChildChanged(this, new PropertyChangedEventArgs(""));
        }

        #endregion

        #region Rendering

        public override void Render(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // Layout runs first so that children are drawn at their arranged positions.
            _LayoutManager.PerformLayout();
            base.Render(dc, renderOptions);
        }

        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // With no children, no clip is pushed at all.
            if (Children.Count == 0)
                return;

            if (ClipChildren)
            {
                // Every pushed clip must be popped again so that later drawing on the same context
                // is not clipped to this element.
                dc.PushClip(ElementPath);
                foreach (var child in Children)
                    child.Render(dc, renderOptions);
                dc.Pop();
            }
            else {
                foreach (var child in Children)
                    child.Render(dc, renderOptions);
            }
        }

        #endregion

        #region Calculating

        protected override void DoUpdateData()
        {
            // Iterates over a snapshot, so a child's UpdateData may add or remove children without
            // breaking the enumeration.
            foreach (var child in Children.ToArray())
                child.UpdateData();
        }

        #endregion

        #region Layout

        protected override void PerformParentLayout()
        {
            base.PerformParentLayout();
            // Marks the layout dirty so that the next Render arranges the children again.
            _LayoutManager.InvalidateLayout();
        }

        #endregion

        #region Property Grid Adaptation

        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // Puts the layout property at editor position 10 among the descriptors left by the
            // base class.
            propertyDescriptors[nameof(LayoutDefinition)].EditorProperties.Position = 10;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Convert the object to a XML stream.
        /// </summary>
        /// <param name="node">The specified stream writer.</param>
		public override void Serialize(IWritableNode node)
		{
			// Written order: base data, then the Children node, then Description only when it is
			// non-empty, then Layout only for a definition other than exactly
			// DefaultLayoutDefinition.
			base.Serialize(node);

            node.PushNode("Children");
            SerializeChildren(node, Children);
            node.PopNode();

            if (!string.IsNullOrEmpty(this.ElementDescription))
                node.WriteStringElement("Description", this.ElementDescription);

            if (LayoutDefinition != null && LayoutDefinition.GetType() != typeof(DefaultLayoutDefinition))
            {
                node.PushNode("Layout");
                // The type info lets Deserialize create the matching LayoutDefinition subclass
                // again.
                node.WriteTypeInfo(LayoutDefinition);
                LayoutDefinition.Serialize(node);
                node.PopNode();
            }
        }

        /// <summary>
        /// Recreate the object form the node datas.
        /// </summary>
        /// <param name="node">The specified reader.</param>
        public override bool Deserialize(IReadableNode node)
        {
            // Nodes the base class consumes are not looked at here.
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                case "Children":
                    // Appends to Children, which BeginDeserialization has already emptied.
                    Children.AddRange(DeserializeChildren(node));
                    return true;
                case "Description":
                    // Goes through the property, so a null read is ignored and change
                    // notifications are raised.
                    ElementDescription = node.ReadStringElement();
                    return true;
                case "Layout":
                    var layoutType = node.ReadTypeInfo("Type");
                    // A missing type or the default definition leaves the layout null, as
                    // BeginDeserialization set it. The created type needs a parameterless
                    // constructor for Activator.
                    if (layoutType != null && layoutType != typeof(DefaultLayoutDefinition))
                    {
                        LayoutDefinition layoutDefinition = (LayoutDefinition) Activator.CreateInstance(layoutType);
                        node.Deserialize(layoutDefinition);
                        // Assigned through the manager rather than the property, so no change
                        // notification is raised during loading.
                        _LayoutManager.SetLayout(layoutDefinition);
                    }
                    return true;
                default:
                    return false;
            }
        }

        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            // The cast selects the definition overload; both layout and definition become null.
            _LayoutManager.SetLayout((LayoutDefinition)null);
            Children.Clear();
            // Cleared through the field, because the property setter ignores null.
            _ElementDescription = null;

        }

        /// <summary>
        /// Each child becomes its own Element node carrying its type info, which
        /// DeserializeChildren relies on to recreate it.
        /// </summary>
        protected virtual void SerializeChildren(IWritableNode node, IEnumerable<Element> children)
        {
            foreach (Element element in children)
            {
                node.PushNode("Element");
                node.WriteTypeInfo(element);
                element.Serialize(node);
                node.PopNode();
            }
        }

        protected virtual IEnumerable<Element> DeserializeChildren(IReadableNode node)
        {
            // 50 is only the starting capacity; the list grows as needed.
            var elements = new List<Element>(50);
            foreach (IReadableNode childNode in node.ReadNodes("Element"))
            {
                // Entries whose type info yields no object are skipped without error.
                Element element = (Element)childNode.CreateObjectFromTypeInfo();
                if (element != null)
                {
                    childNode.Deserialize(element);
                    elements.Add(element);
                }
            }
            return elements;
        }

        #endregion

        #region Layout calculation
        /// <summary>
        /// Called when the layout rect is being calculated.
        /// </summary>
        /// <param name="containerArea">The area of this container without any margins.</param>
        protected virtual Rect OnCalculateLayoutRect(Rect containerArea)
        {
            // The default uses the whole container area without margins.
            return containerArea;
        }

        #endregion

        #region Compile and Evaluate
        private string Evaluate(string expression)
        {
            try
            {
                // The expression is parsed and evaluated against this element's system variables.
                // A null result falls back to the raw text.
                return SystemExpressionEngine.ThreadInstance.ParseAndEval(
                    this.SystemVariables,
                    new PiWebSystemVarUserData(this),
                    expression, "<user input>", null, out SystemVar _)?.ToString() ?? expression;
            }
            catch (Exception)
            {
                // Any failure while parsing or evaluating also yields the raw text, so Description
                // never throws here.
                return expression;
            }
        }

        protected override void AddDependentVariables(ICollection<string> dependentVariables)
        {
            base.AddDependentVariables(dependentVariables);
            // The whole expression text is added as one entry, and only when it is non-empty.
            if (!string.IsNullOrEmpty(ElementDescription))
                dependentVariables.Add(ElementDescription);
        }

        protected override void UpdateDependentVariables(Version version)
        {
            base.UpdateDependentVariables(version);
            // Rewrites the stored expression for the given version directly in the field, without
            // raising any change.
            _ElementDescription = SystemVarConverter.UpdateExpression(_ElementDescription, version);
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            // Explorable containers append the text of their Children collection.
            return Explorable ? base.ToString() + ": " + Children : base.ToString();
        }

        /// <summary>
        /// Empty hook that subclasses can override to act before layout.
        /// </summary>
        public virtual void PrePerformLayout()
        {
        }

        /// <summary>
        /// Empty hook that subclasses can override to act after layout.
        /// </summary>
        public virtual void PostPerformLayout()
        {
        }
    }
}
