using System;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Asset provider factory for reports without raw data assets: it registers and creates no providers.
	/// </summary>
	public sealed class NullAssetProviderFactory : IRawDataAssetProviderFactory
	{
		public void RegisterAssetProvider(SimpleSingletonInstanceContainer container)
		{
		}

		public IRawDataAssetProvider[] CreateAssetProviders(IContainer container)
		{
			return Array.Empty<IRawDataAssetProvider>();
		}
	}
}
