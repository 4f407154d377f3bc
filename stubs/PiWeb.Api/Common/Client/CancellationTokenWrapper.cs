// Stand-in for the data-service client library: a cancellation token handed through long running fetches.
using System.Threading;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public sealed class CancellationTokenWrapper
	{
		public CancellationTokenWrapper( CancellationToken token )
		{
			Token = token;
		}

		public CancellationToken Token { get; }

		public bool IsCancellationRequested => Token.IsCancellationRequested;

		public void ThrowIfCancellationRequested() => Token.ThrowIfCancellationRequested();
	}
}
