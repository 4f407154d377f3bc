/*
 * Registers asset providers in a singleton container and creates them as an array from a
 * container.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData
{
	public interface IRawDataAssetProviderFactory
	{
		void RegisterAssetProvider(SimpleSingletonInstanceContainer container);
		IRawDataAssetProvider[] CreateAssetProviders(IContainer container);
	}
}
