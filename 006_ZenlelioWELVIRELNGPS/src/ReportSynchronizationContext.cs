using System;
using System.Threading;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	/// A SynchronizationContext suited for reports.
	/// </summary>
	/// <remarks>
	/// This implementation allows functionality similar to <see cref="Dispatcher.Invoke(Delegate, Object[])"/>, however primarily utilizes asynchronous background operations (<see cref="Dispatcher.BeginInvoke(Delegate, Object[])"/>).<br/>
	/// Especially in combination with async and await this offers a way to simplify active waiting.<br/>
	/// <br/>
	/// Use <see cref="Send{TReturn}(Func{TReturn})"/> or <see cref="Send(Action)"/> for replacements of <see cref="Dispatcher.Invoke(Delegate, Object[])"/>.<br/>
	/// Use <see cref="Post{TReturn}"/> to obtain a <see cref="Synchronization{TResult}">Synchronization&amp;lt;<!--&lt;-->TResult&amp;gt;</see> with the equivalent for <see cref="Dispatcher.BeginInvoke(Delegate, Object[])"/>.<br/>
	/// <see cref="SendOrPostCallback">Send&amp;lt;<!--&lt;-->object&amp;gt;(SendOrPostCallback, Object)</see> and <see cref="SendOrPostCallback">Post&amp;lt;<!--&lt;-->object&amp;gt;(SendOrPostCallback, Object)</see> are implemented and can be used when called from <see cref="TaskFactory{TResult}.StartNew(Func{object}, object)">TaskFactory&amp;lt;<!--&lt;-->object&amp;gt;.StartNew(Func&amp;lt;<!--&lt;-->object&amp;gt;, Object)</see>.
	/// </remarks>
	public class ReportSynchronizationContext : SynchronizationContext {

		/// <summary>
		/// Creates a new instance for the given dispatcher.
		/// </summary>
		public ReportSynchronizationContext(Dispatcher dispatcher) {
			Dispatcher = dispatcher;
		}

		/// <summary>
		/// The dispatcher associated with this synchronization context.
		/// </summary>
		public Dispatcher Dispatcher { get; }

		/// <summary>
		/// Checks whether the current thread is allowed to access this dispatcher.
		/// </summary>
		public void VerifyAccess() {
			Dispatcher.VerifyAccess();
		}

		/// <summary>
		/// Checks whether the current thread is allowed to access this dispatcher.
		/// </summary>
		/// <returns>true if the calling thread is allowed access.</returns>
		public bool CheckAccess() {
			return Dispatcher.CheckAccess();
		}

		/// <summary>
		/// Executes a dummy operation with the highest operation priority (Send).
		/// </summary>
		/// <remarks>Alternatively use <see cref="Send(Action)"/> in combination with an empty <see cref="Action"/>.</remarks>
		public void Synchronize() {
			// Blocks until every dispatcher operation of higher priority than Send queued before
			// it has run, since it is queued at Send priority.
			Send(o => { }, null);
		}

		/// <summary>
		/// Executes callback with normal operation priority.
		/// </summary>
		/// <remarks>See also <see cref="Dispatcher.BeginInvoke(Delegate, Object[])"/>.</remarks>
		/// <param name="callback">Method to call.</param>
		/// <returns>A <see cref="Synchronization{TResult}">Synchronization&amp;lt;<!--&lt;-->TResult&amp;gt;</see> for the operation that can be awaited with .NET v4.5.1 or joined or waited otherwise.</returns>
		public Synchronization<TResult> Post<TResult>(Func<TResult> callback) {
			// BeginInvoke queues at normal priority and returns at once; the operation is wrapped
			// so callers can await or wait on it.
			return new Synchronization<TResult>(Dispatcher.BeginInvoke(callback));
		}

		/// <summary>
		/// Executes callback with the highest operation priority (Send).
		/// </summary>
		/// <remarks>
		/// See also <see cref="Dispatcher.Invoke(Delegate, Object[])"/>.</remarks>
		/// <param name="callback">Method to call.</param>
		public TResult Send<TResult>(Func<TResult> callback) {
			return Dispatcher.SecureInvoke(callback);
		}

		/// <summary>
		/// Executes callback with the highest operation priority (Send).
		/// </summary>
		/// <remarks>
		/// See also <see cref="Dispatcher.Invoke(Delegate, Object[])"/>.</remarks>
		/// <param name="callback">Method to call.</param>
		public void Send(Action callback) {
			Dispatcher.SecureInvoke(callback, DispatcherPriority.Send);
		}

		/// <summary>
		/// Executes callback with the highest operation priority (Send).
		/// </summary>
		/// <remarks>
		/// See also <see cref="Dispatcher.Invoke(Delegate, Object[])"/>.</remarks>
		/// <param name="callback">Method to call.</param>
		/// <param name="state">An object passed to the callback.</param>
		public override void Send(SendOrPostCallback callback, Object state) {
			// Returning the state makes the callback fit the Func overload, so Send blocks until
			// the callback has run on the dispatcher thread.
			Send(() => {
				callback.Invoke(state);
				return state;
			});
		}

		/// <summary>
		/// Executes callback with the normal operation priority.
		/// </summary>
		/// <remarks>
		/// When called form <see cref="TaskFactory{TResult}.StartNew(Func{object}, object)">TaskFactory&amp;lt;<!--&lt;-->object&amp;gt;.StartNew(Func&amp;lt;<!--&lt;-->object&amp;gt;, Object)</see> then the result of the task will be the the state,
		/// other callers need to hook up with <see cref="Synchronization{TResult}"/> instead.
		/// See also <see cref="Dispatcher.BeginInvoke(Delegate, Object[])"/>.</remarks>
		/// <param name="callback">Method to call.</param>
		/// <param name="state">An object passed to the callback.</param>
		public override void Post(SendOrPostCallback callback, Object state) {
			// The state is returned as result so a TaskFactory<object>.StartNew task scheduled
			// through this context completes with its state.
			Post(() => {
				callback.Invoke(state);
				return state;
			});
		}

		/// <summary>
		/// Creates a copy of this synchronization context.
		/// </summary>
		/// <returns>Another instance associated with the same dispatcher.</returns>
		/// <remarks>Use to obtain an independent copy if you need to create another synchronization context for the same dispatcher.</remarks>
		public override SynchronizationContext CreateCopy() {
			// The copy shares the dispatcher but no other state, as this class keeps nothing else.
			return new ReportSynchronizationContext(Dispatcher);
		}

	}
}
