/*
 * Carries an optional progress notifier and cancellation token, and collects tasks through
 * ScheduleTask. Run awaits every task collected so far as a single group, so tasks must be
 * scheduled before Run is awaited.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public class AsyncMessageBase : IMessage
	{
		#region Ctor(s)

		public AsyncMessageBase()
		{
		}

		public AsyncMessageBase(Notifier notifier, CancellationToken cancelToken)
		{
			Notifier = notifier;
			CancellationToken = cancelToken;
		}

		#endregion

		#region Properties

		public Notifier Notifier { get; }
		public CancellationToken CancellationToken { get; }

		#endregion

		#region Methods

		private readonly List<Task> _TaskList = new List<Task>();

		public void ScheduleTask(Task task)
		{
			_TaskList.Add(task);
		}

		public async Task Run()
		{
			await Task.WhenAll(_TaskList);
		}

		#endregion
	}
}
