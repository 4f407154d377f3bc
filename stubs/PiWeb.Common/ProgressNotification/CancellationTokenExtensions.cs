// Stand-in for the outside common library: a cancellation token seen as CancelEventArgs, for code that polls e.Cancel
// (for DataProviderTaskManager).
using System.ComponentModel;
using System.Threading;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public static class CancellationTokenExtensions
	{
		/// <summary>Arguments whose <see cref="CancelEventArgs.Cancel"/> turns true once the token is cancelled.</summary>
		public static CancelEventArgs ToCancelEventArgs( this CancellationToken token )
		{
			var args = new CancelEventArgs( token.IsCancellationRequested );
			if( token.CanBeCanceled )
				token.Register( () => args.Cancel = true );
			return args;
		}
	}
}
