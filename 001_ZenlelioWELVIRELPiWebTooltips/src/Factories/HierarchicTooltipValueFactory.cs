using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>It is implemented as a singleton pattern to increase the performance by reusing its setup.</remarks>
	public sealed class HierarchicTooltipValueFactory : ITooltipValueFactory
	{
		/// <summary>
		/// Singleton <see cref="HierarchicTooltipValueFactory"/> instance.
		/// </summary>
		public static HierarchicTooltipValueFactory Factory => LazyFactory.Value;

		private static readonly Lazy<HierarchicTooltipValueFactory> LazyFactory = new Lazy<HierarchicTooltipValueFactory>(() => new HierarchicTooltipValueFactory());

		private readonly IDictionary<Type, ITooltipValueFactory> _Factories = new Dictionary<Type, ITooltipValueFactory>();

		static HierarchicTooltipValueFactory()
		{
			// Only hyperlink and selectable values get dedicated view models. All other value
			// types fall back to TooltipValueFactory.
			Factory.RegisterFactory(typeof(HyperlinkTooltipValue), new HyperlinkTooltipValueFactory());
			Factory.RegisterFactory(typeof(SelectableTooltipValue), new SelectableTooltipValueFactory());
		}

		private HierarchicTooltipValueFactory()
		{
		}

		/// <summary>
		/// Adds a <see cref="Func{T, TResult}"/> for the specified <paramref name="type"/> to the <see cref="_Factories"/> dictionary, overriding previously applied instances.
		/// </summary>
		/// <param name="type">Represents the <see cref="ITooltipEntry"/>'s <see cref="Type"/>.</param>
		/// <param name="factory">The <see cref="ITooltipValueFactory"/> instance which will present an <see cref="ITooltipValueViewModel"/> instance for the given <see cref="ITooltipEntry"/> instance of <paramref name="type"/></param>
		public void RegisterFactory(Type type, ITooltipValueFactory factory)
		{
			_Factories[type] = factory;
		}

		/// <inheritdoc />
		public ITooltipValueViewModel CreateViewModel(ITooltipValue tooltipValue, IMessenger messenger = null)
		{
			// The lookup uses the exact runtime type, so a subclass falls back to the generic view
			// model.
			if (_Factories.TryGetValue(tooltipValue.GetType(), out var factory))
			{
				return factory.CreateViewModel(tooltipValue, messenger);
			}
			// A new fallback factory is created on each unmatched call. It never returns null.
			return new TooltipValueFactory().CreateViewModel(tooltipValue, messenger);
		}
	}
}
