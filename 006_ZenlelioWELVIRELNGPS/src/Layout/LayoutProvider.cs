/*
 * Creates layout handlers from layout definitions. For each concrete definition type, it builds
 * and caches a LayoutCreator closed over that definition's LayoutType. The creator resolves the
 * layout through the IInstanceResolver and initializes it with the container and definition. Both
 * CreateLayout overloads share the cache under one lock, so lookup, creator creation and layout
 * creation are serialized.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
    /// <summary>An ILayoutProvider implementation which provides layouts depending on a specific layout definition.</summary>
    public class LayoutProvider : ILayoutProvider, ITypedLayoutProvider
    {
        private readonly IInstanceResolver _InstanceResolver;
        /// <summary>
        /// Keyed by the definition's runtime type, not by layout type. A null LayoutType adds no
        /// entry, so such definitions are looked up again and fail on every call.
        /// </summary>
        private readonly Dictionary<Type, ILayoutCreator> _RendererCreatorCache = new Dictionary<Type, ILayoutCreator>();

        /// <summary>Creates a new LayoutProvider.</summary>
        /// <param name="instanceResolver">The instance resolver used to create webRenderer instances.</param>
        public LayoutProvider(IInstanceResolver instanceResolver)
        {
            _InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
        }

        /// <summary>This method can be override to support other layout kinds.</summary>
        /// <typeparam name="TLayout">The type of the layout.</typeparam>
        /// <param name="container">The container providing the layout.</param>
        /// <param name="layoutDefinition">The layout definition referencing layoutDefinition metadata like the value.</param>
        /// <returns>A layout for the provided layoutDefinition.</returns>
        public TLayout CreateLayout<TLayout>(ILayoutContainer container, LayoutDefinition<TLayout> layoutDefinition) where TLayout : LayoutHandler
        {
            lock (_RendererCreatorCache)
            {
                if (!_RendererCreatorCache.TryGetValue(layoutDefinition.GetType(), out var creator))
                {
                    var definitionType = layoutDefinition.GetType();
                    var layoutType = layoutDefinition.LayoutType;
                    if (layoutType != null)
                    {
                        // Reflection is needed because the layout type is known only at runtime.
                        // MakeGenericType throws if that type does not satisfy LayoutCreator's
                        // LayoutHandler constraint.
                        creator = (ILayoutCreator)Activator.CreateInstance(typeof(LayoutCreator<>).MakeGenericType(layoutType), _InstanceResolver);
                        _RendererCreatorCache[definitionType] = creator;
                    }
                }

                if (creator != null)
                {
                    // The cast uses as, so a layout of another type comes back as null instead of
                    // throwing.
                    return creator.Create(container, layoutDefinition) as TLayout;
                }

                // Reached when LayoutType is null and no creator was cached.
                throw new Exception($"Could not create element style for style definition of type \"{layoutDefinition.GetType().FullName}\"");
            }
        }

        /// <inheritdoc />
        public LayoutHandler CreateLayout(ILayoutContainer container, ILayoutDefinition layoutDefinition)
        {
            lock (_RendererCreatorCache)
            {
                if (!_RendererCreatorCache.TryGetValue(layoutDefinition.GetType(), out var creator))
                {
                    var definitionType = layoutDefinition.GetType();
                    var layoutType = layoutDefinition.LayoutType;
                    if (layoutType != null)
                    {
                        creator = (ILayoutCreator)Activator.CreateInstance(typeof(LayoutCreator<>).MakeGenericType(layoutType), _InstanceResolver);
                        _RendererCreatorCache[definitionType] = creator;
                    }
                }
                else if (layoutDefinition.LayoutType != creator.LayoutType)
                {
                    // A cached creator is bound to one layout type. If the same definition type
                    // later reports another type, for example switching from A to B, creation is
                    // refused.
                    throw new Exception($"The expected layout for definition \"{layoutDefinition.GetType().FullName}\" has changed from \"{creator.LayoutType.FullName}\" to \"{layoutDefinition.LayoutType.FullName}\". Change of result type for layout definition is not supported.");
                }

                if (creator != null)
                {
                    return creator.Create(container, layoutDefinition);
                }

                throw new Exception($"Could not create element style for style definition of type \"{layoutDefinition.GetType().FullName}\"");
            }
        }

        /// <summary>
        /// Closed over one layout type so the resolver can be called with it as a generic type
        /// argument.
        /// </summary>
        private class LayoutCreator<TLayout> : ILayoutCreator
        where TLayout : LayoutHandler
        {
            public Type LayoutType { get; } = typeof(TLayout);

            private readonly IInstanceResolver _InstanceResolver;

            public LayoutCreator(IInstanceResolver instanceResolver)
            {
                _InstanceResolver = instanceResolver;
            }

            private TLayout CreateRendererFromStyle(ILayoutContainer container, ILayoutDefinition layoutDefinition)
            {
                var renderer = _InstanceResolver.Resolve<TLayout>();
                // Initialize stores the container before OnInitialize records the definition, so
                // subclass initialization already sees its container.
                renderer.Initialize(container, layoutDefinition);
                return renderer;
            }

            public LayoutHandler Create(ILayoutContainer container, ILayoutDefinition layoutDefinition)
            {
                return CreateRendererFromStyle(container, layoutDefinition);
            }
        }

        /// <summary>
        /// Non-generic view of LayoutCreator&lt;T&gt;, so the cache can hold creators for different
        /// layout types in one dictionary.
        /// </summary>
        private interface ILayoutCreator
        {
            Type LayoutType { get; }
            LayoutHandler Create(ILayoutContainer container, ILayoutDefinition layoutDefinition);
        }
    }
}
