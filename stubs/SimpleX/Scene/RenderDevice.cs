// Stand-in for the outside class Zenlelio.DortaRa.SimpleX.RenderDevice: the graphics device resources are created
// on. Plain stand-in: there is no device, resources stay in memory.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public class RenderDevice : IDisposable
	{
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
