/*
 * Builds the renderer (an ElementStyle) for a style definition. For each definition type it caches
 * a RendererCreator bound to the renderer type that the definition names in ElementStyleType. Each
 * call then resolves a renderer from the IInstanceResolver and initializes it with the definition.
 * All cache access happens under a lock on the cache dictionary.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	public class ElementStyleProvider : IElementStyleProvider
	{
		private readonly IInstanceResolver _InstanceResolver;
		/// <summary>
		/// Keyed by the definition's runtime type. Entries are added on first use and are never
		/// removed.
		/// </summary>
		private readonly Dictionary<Type, IRendererCreator> _RendererCreatorCache = new Dictionary<Type, IRendererCreator>();

		public ElementStyleProvider(IInstanceResolver instanceResolver)
		{
			// The resolver is required, because it is handed to every creator built later.
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
		}

		#region IElementStyleProvider Members

		/// <inheritdoc />
		public ElementStyle CreateStyle(ElementStyleDefinition styleDefinition)
		{
			lock (_RendererCreatorCache)
			{
				// The lookup uses the concrete runtime type, so each derived definition type gets
				// its own entry.
				if (!_RendererCreatorCache.TryGetValue(styleDefinition.GetType(), out IRendererCreator rendererCreator))
				{
					Type definitionType = styleDefinition.GetType();
					Type expectedStyleType = styleDefinition.ElementStyleType;
					if (expectedStyleType != null)
					{
						// Reflection builds a RendererCreator for the expected renderer type and
						// passes the resolver to its constructor.
						rendererCreator = (IRendererCreator) Activator.CreateInstance(typeof(RendererCreator<>).MakeGenericType(expectedStyleType), _InstanceResolver);
						_RendererCreatorCache[definitionType] = rendererCreator;
					}
				}
				else if (styleDefinition.ElementStyleType != rendererCreator.ElementStyleType)
				{
					// A definition whose ElementStyleType differs from the cached creator's type
					// is rejected instead of being served the old renderer.
					throw new Exception("The expected style for definition \"" + styleDefinition.GetType().FullName + "\" has changed from \"" + rendererCreator.ElementStyleType.FullName + "\" to \"" + styleDefinition.ElementStyleType.FullName + "\". Change of result type for style definition is not supported.");
				}

				if (rendererCreator != null)
				{
					return rendererCreator.Create(styleDefinition);
				}
			}

			// Reached when ElementStyleType is null, because no creator is made in that case.
			throw new Exception("Could not create element style for style definition of type \"" + styleDefinition.GetType().FullName + "\"");
		}

		/// <summary>
		/// Typed variant of the method above. It skips the changed-type check, and the as cast
		/// yields null if the created renderer is not a T.
		/// </summary>
		public T CreateStyle<T>(ElementStyleDefinition<T> styleDefinition) where T : ElementStyle
		{
			lock (_RendererCreatorCache)
			{
				if (!_RendererCreatorCache.TryGetValue(styleDefinition.GetType(), out IRendererCreator rendererCreator))
				{
					Type definitionType = styleDefinition.GetType();
					Type expectedStyleType = styleDefinition.ElementStyleType;
					if (expectedStyleType != null)
					{
						rendererCreator = (IRendererCreator) Activator.CreateInstance(typeof(RendererCreator<>).MakeGenericType(expectedStyleType), _InstanceResolver);
						_RendererCreatorCache[definitionType] = rendererCreator;
					}
				}

				if (rendererCreator != null)
				{
					return rendererCreator.Create(styleDefinition) as T;
				}
			}

			throw new Exception("Could not create element style for style definition of type \"" + styleDefinition.GetType().FullName + "\"");
		}

		#endregion

		#region Nested type: IRendererCreator

		private interface IRendererCreator
		{
			Type ElementStyleType { get; }

			ElementStyle Create(ElementStyleDefinition styleDefinition);
		}

		#endregion

		#region Nested type: RendererCreator

		private class RendererCreator<TR> : IRendererCreator where TR : ElementStyle
		{
			private readonly IInstanceResolver _InstanceResolver;

			public Type ElementStyleType { get; } = typeof(TR);

			public RendererCreator(IInstanceResolver instanceResolver)
			{
				_InstanceResolver = instanceResolver;
			}

			private TR CreateRendererFromStyle(ElementStyleDefinition styleDefinition)
			{
				// Each call asks the resolver for a TR, so whether renderers are shared depends on
				// how the resolver is set up. Initialize binds the definition before the renderer
				// is returned.
				TR result = _InstanceResolver.Resolve<TR>();
				result.Initialize(styleDefinition);
				return result;
			}

			/// <inheritdoc />
			public ElementStyle Create(ElementStyleDefinition styleDefinition)
			{
				return CreateRendererFromStyle(styleDefinition);
			}
		}

		#endregion
	}
}
