/*
 * Wraps a WPF DispatcherOperation so callers can wait for work queued on a dispatcher, cancel it
 * while it is still pending, or block for its typed result.
 */
using System;
using System.Windows.Threading;

namespace Zenlelio.WELVIREL.NGPS
{
    public class Synchronization<TResult>
    {
        internal Synchronization(DispatcherOperation operation)
        {
            _Operation = operation;
        }

        public TResult Result
        {
            get
            {
                // Blocks without a timeout, because -1 milliseconds means infinite, before casting
                // the operation's result to TResult.
                Wait();
                return (TResult)_Operation.Result;
            }
        }

        public bool Abort()
        {
            return _Operation.Abort();
        }

        public DispatcherOperationStatus Wait()
        {
            return Wait(TimeSpan.FromMilliseconds(-1));
        }

        public DispatcherOperationStatus Wait(TimeSpan timeout)
        {
            return _Operation.Wait(timeout);
        }

        private readonly DispatcherOperation _Operation;
    }
}
