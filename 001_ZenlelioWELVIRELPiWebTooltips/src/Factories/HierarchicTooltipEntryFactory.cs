using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Factories
{
	/// <inheritdoc />
	/// <remarks>It is implemented as a singleton pattern to increase the performance by reusing its setup.</remarks>
	public sealed class HierarchicTooltipEntryFactory : ITooltipEntryFactory
	{
		/// <summary>
		/// Singleton <see cref="HierarchicTooltipEntryFactory"/> instance.
		/// </summary>
		public static HierarchicTooltipEntryFactory Factory => LazyFactory.Value;

		/// <summary>
		/// Lazy gives thread-safe creation of the single instance on first access.
		/// </summary>
		private static readonly Lazy<HierarchicTooltipEntryFactory> LazyFactory = new Lazy<HierarchicTooltipEntryFactory>(() => new HierarchicTooltipEntryFactory());

		private readonly IDictionary<Type, ITooltipEntryFactory> _Factories = new Dictionary<Type, ITooltipEntryFactory>();

		/// <summary>
		/// Registration goes through the Factory property. It runs once, when the type is first
		/// used, before any caller can reach Factory.
		/// </summary>
		static HierarchicTooltipEntryFactory()
		{
			Factory.RegisterFactory(typeof(TooltipLine), new TooltipLineEntryFactory());
			Factory.RegisterFactory(typeof(TooltipGroup), new TooltipGroupEntryFactory());
			Factory.RegisterFactory(typeof(TooltipTable), new TooltipTableEntryFactory());
			Factory.RegisterFactory(typeof(TooltipControl), new TooltipControlEntryFactory());
		}

		private HierarchicTooltipEntryFactory()
		{
		}

		/// <summary>
		/// Adds a <see cref="Func{T, TResult}"/> for the specified <paramref name="type"/> to the <see cref="_Factories"/> dictionary, overriding previously applied instances.
		/// </summary>
		/// <param name="type">Represents the <see cref="ITooltipEntry"/>'s <see cref="Type"/>.</param>
		/// <param name="factory">The <see cref="ITooltipEntryFactory"/> instance which will present an <see cref="ITooltipEntryViewModel"/> instance for the given <see cref="ITooltipEntry"/> instance of <paramref name="type"/></param>
		public void RegisterFactory(Type type, ITooltipEntryFactory factory)
		{
			// A later registration for the same type replaces the earlier one. The dictionary has
			// no locking, so registering while creating view models on other threads is not
			// synchronized.
			_Factories[type] = factory;
		}

		/// <inheritdoc />
		/// <returns>The created view model, or <c>null</c> when no factory is registered for the type of <paramref name="tooltipEntry"/>.</returns>
		public ITooltipEntryViewModel CreateViewModel(ITooltipEntry tooltipEntry, ITooltipValueFactory valueFactory, IMessenger messenger = null)
		{
			// The lookup uses the exact runtime type. Subclasses of registered types match no
			// factory and yield null.
			if (_Factories.TryGetValue(tooltipEntry.GetType(), out var factory))
			{
				return factory.CreateViewModel(tooltipEntry, valueFactory, messenger);
			}

			return null;
		}
	}
}
