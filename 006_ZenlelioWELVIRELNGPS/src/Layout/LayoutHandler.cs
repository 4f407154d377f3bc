namespace Zenlelio.WELVIREL.NGPS.Layout
{
    /// <typeparam name="TDefinition">The type of the extended layout definition.</typeparam>
    /// <typeparam name="TLayout">The type of the extended layout,</typeparam>
    public abstract class LayoutHandler<TDefinition, TLayout> : LayoutHandler
    where TDefinition : LayoutDefinition<TLayout>
    where TLayout : LayoutHandler<TDefinition, TLayout>
    {
        /// <summary>Gets the associated layout definition.</summary>
        protected TDefinition LayoutDefinition => _LayoutDefinition ?? (_LayoutDefinition = (TDefinition)base.LayoutDefinition);
        /// <summary>
        /// Filled lazily on first read; the cast throws if the base definition is not a
        /// TDefinition, so a handler must only be initialized with its own definition type.
        /// </summary>
        private TDefinition _LayoutDefinition;

        /// <inheritdoc />
        protected sealed override void OnInitialize(ILayoutDefinition layoutDefinition)
        {
            // Sealed so every handler sees the strongly typed overload; a definition of another
            // type fails here with an invalid cast.
            OnInitialize((TDefinition)layoutDefinition);
        }

        /// <summary>Will be invoked after the style has been initialize with a style definition.</summary>
        /// <param name="layoutDefinition">The style definition.</param>
        protected virtual void OnInitialize(TDefinition layoutDefinition)
        {
            // Overrides must call this so the base handler still receives the definition.
            base.OnInitialize(layoutDefinition);
        }
    }

    /// <summary>
    /// Base class of the layouts that a <see cref="LayoutProvider"/> creates from a layout definition;
    /// it holds the container and the definition it was initialized with.
    /// </summary>
    public abstract class LayoutHandler : Layout
    {
        private ILayoutContainer _Container;

        /// <inheritdoc />
        protected override ILayoutContainer Container => _Container;

        /// <summary>Gets the layout definition this handler was initialized with.</summary>
        protected ILayoutDefinition LayoutDefinition { get; private set; }

        /// <summary>Connects the handler to its container and definition.</summary>
        public void Initialize(ILayoutContainer container, ILayoutDefinition layoutDefinition)
        {
            _Container = container;
            OnInitialize(layoutDefinition);
        }

        /// <summary>Will be invoked when the handler is initialized with a layout definition.</summary>
        protected virtual void OnInitialize(ILayoutDefinition layoutDefinition)
        {
            LayoutDefinition = layoutDefinition;
        }
    }
}
