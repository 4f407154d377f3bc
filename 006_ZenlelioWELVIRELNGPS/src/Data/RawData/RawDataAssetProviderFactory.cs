using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData
{
	/// <summary>
	/// Provides the raw data asset providers found by the <see cref="RawDataAssetProviderScanner"/>: each is registered as
	/// the one instance of the typed provider interfaces it implements, so elements get it through their constructors,
	/// and the same instances are handed to the data provider, which keeps them up to date.
	/// </summary>
	public sealed class RawDataAssetProviderFactory : IRawDataAssetProviderFactory
	{
		private static readonly System.Reflection.MethodInfo RegisterSingletonMethod = typeof(SimpleSingletonInstanceContainer).GetMethod(nameof(SimpleSingletonInstanceContainer.RegisterSingleton));
		private static readonly System.Reflection.MethodInfo GetInstanceMethod = typeof(IContainer).GetMethod(nameof(IContainer.GetInstance));

		public void RegisterAssetProvider(SimpleSingletonInstanceContainer container)
		{
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			foreach (var (service, provider) in GetRegistrations())
				RegisterSingletonMethod.MakeGenericMethod(service, provider).Invoke(container, null);
		}

		/// <summary>
		/// Builds the providers registered before; a provider serving several asset types is returned once.
		/// </summary>
		public IRawDataAssetProvider[] CreateAssetProviders(IContainer container)
		{
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			return GetRegistrations()
				.Select(registration => (IRawDataAssetProvider)GetInstanceMethod.MakeGenericMethod(registration.Service).Invoke(container, null))
				.Distinct()
				.ToArray();
		}

		/// <summary>
		/// The typed provider interfaces with the provider that serves each; the first provider found for an asset type wins.
		/// </summary>
		private static IEnumerable<(Type Service, Type Provider)> GetRegistrations()
		{
			return new RawDataAssetProviderScanner().Scan()
				.SelectMany(provider => RawDataAssetProviderScanner.GetProvidedAssetInterfaces(provider).Select(service => (Service: service, Provider: provider)))
				.GroupBy(registration => registration.Service)
				.Select(group => group.First());
		}
	}
}
