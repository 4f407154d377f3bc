// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.Notifier: receives the reports of a
// running task and tells its listeners. The overall progress runs from 0 to 100; nested scopes each take a share of the
// scope around them. A notifier can be attached to another one to pass on that one's reports.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public class Notifier : INotifier
	{
		#region members

		private readonly object _Lock = new object();
		private readonly Stack<Scope> _Scopes = new Stack<Scope>();
		private readonly List<string> _Messages = new List<string>();
		private ProgressMode _ProgressMode = ProgressMode.Indeterminate;
		private string _SentMessage;

		#endregion

		#region constructors

		public Notifier()
		{
			_Scopes.Push(new Scope(null, 0, 100, 0, 100));
		}

		#endregion

		#region events

		public event EventHandler<ErrorEventArgs> OnError;

		public event EventHandler ProgressChanged;

		public event EventHandler MessageChanged;

		public event EventHandler ProgressModeChanged;

		#endregion

		#region properties

		public ProgressMode ProgressMode
		{
			get => _ProgressMode;
			set
			{
				if (_ProgressMode == value)
					return;

				_ProgressMode = value;
				ProgressModeChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The overall progress, 0 to 100.
		/// </summary>
		public double Progress
		{
			get
			{
				lock (_Lock)
				{
					var root = _Scopes.ToArray()[_Scopes.Count - 1];
					return root.Position;
				}
			}
		}

		/// <summary>
		/// The message shown now: the last sent one, else the innermost pushed one.
		/// </summary>
		public string Message
		{
			get
			{
				lock (_Lock)
					return _SentMessage ?? (_Messages.Count > 0 ? _Messages[_Messages.Count - 1] : null);
			}
		}

		#endregion

		#region methods

		public IDisposable PushScope(int range)
		{
			return PushScope(range, 0, 100);
		}

		public IDisposable PushScope(int range, int minimum, int maximum)
		{
			Scope scope;
			lock (_Lock)
			{
				var parent = _Scopes.Peek();
				scope = new Scope(parent, parent.Value, range, minimum, maximum);
				_Scopes.Push(scope);
			}

			return new Disposer(() => PopScope(scope));
		}

		private void PopScope(Scope scope)
		{
			lock (_Lock)
			{
				if (!_Scopes.Contains(scope) || _Scopes.Count == 1)
					return;

				// Scopes opened inside this one and not closed are closed with it.
				while (_Scopes.Peek() != scope)
					_Scopes.Pop();

				_Scopes.Pop();
				scope.Parent.Value = System.Math.Min(scope.Parent.Maximum, scope.Start + scope.Range);
			}

			ProgressChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SetProgress()
		{
			lock (_Lock)
			{
				var scope = _Scopes.Peek();
				scope.Value = System.Math.Min(scope.Maximum, scope.Value + 1);
			}

			ProgressChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SetProgress(int value)
		{
			lock (_Lock)
			{
				var scope = _Scopes.Peek();
				scope.Value = System.Math.Max(scope.Minimum, System.Math.Min(scope.Maximum, value));
			}

			ProgressChanged?.Invoke(this, EventArgs.Empty);
		}

		public IDisposable PushMessage(string message)
		{
			lock (_Lock)
			{
				_Messages.Add(message);
				_SentMessage = null;
			}

			MessageChanged?.Invoke(this, EventArgs.Empty);
			return new Disposer(() =>
			{
				lock (_Lock)
				{
					var index = _Messages.LastIndexOf(message);
					if (index >= 0)
						_Messages.RemoveAt(index);
					_SentMessage = null;
				}

				MessageChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		public void SendMessage(string message)
		{
			lock (_Lock)
				_SentMessage = message;

			MessageChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Error(Exception exception, string message = null)
		{
			OnError?.Invoke(this, new ErrorEventArgs(exception, message));
		}

		/// <summary>
		/// Passes the progress, messages and errors that <paramref name="source"/> reports on to this notifier.
		/// </summary>
		public void AttachTo(INotifier source)
		{
			if (source == null || source == this)
				return;

			source.OnError += OnSourceError;
			if (source is Notifier notifier)
			{
				notifier.ProgressChanged += OnSourceProgressChanged;
				notifier.MessageChanged += OnSourceMessageChanged;
				notifier.ProgressModeChanged += OnSourceProgressModeChanged;
			}
		}

		public void DetachFrom(INotifier source)
		{
			if (source == null)
				return;

			source.OnError -= OnSourceError;
			if (source is Notifier notifier)
			{
				notifier.ProgressChanged -= OnSourceProgressChanged;
				notifier.MessageChanged -= OnSourceMessageChanged;
				notifier.ProgressModeChanged -= OnSourceProgressModeChanged;
			}
		}

		private void OnSourceProgressChanged(object sender, EventArgs e)
		{
			lock (_Lock)
				_Scopes.Peek().SetFraction(((Notifier)sender).Progress / 100.0);

			ProgressChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnSourceMessageChanged(object sender, EventArgs e)
		{
			SendMessage(((Notifier)sender).Message);
		}

		private void OnSourceProgressModeChanged(object sender, EventArgs e)
		{
			ProgressMode = ((Notifier)sender).ProgressMode;
		}

		private void OnSourceError(object sender, ErrorEventArgs e)
		{
			OnError?.Invoke(this, e);
		}

		#endregion

		#region class Scope

		private sealed class Scope
		{
			private double _Value;

			public Scope(Scope parent, double start, double range, double minimum, double maximum)
			{
				Parent = parent;
				Start = start;
				Range = range;
				Minimum = minimum;
				Maximum = System.Math.Max(minimum, maximum);
				_Value = minimum;
			}

			public Scope Parent { get; }

			/// <summary>
			/// The position in the parent scope where this scope starts.
			/// </summary>
			public double Start { get; }

			/// <summary>
			/// The units of the parent scope that this scope covers.
			/// </summary>
			public double Range { get; }

			public double Minimum { get; }

			public double Maximum { get; }

			public double Value
			{
				get => _Value;
				set
				{
					_Value = value;
					Parent?.OnChildMoved(this);
				}
			}

			/// <summary>
			/// The position in this scope, 0 to 100, of the root scope: the value for the root itself.
			/// </summary>
			public double Position => _Value;

			public void SetFraction(double fraction)
			{
				Value = Minimum + (Maximum - Minimum) * System.Math.Max(0.0, System.Math.Min(1.0, fraction));
			}

			private void OnChildMoved(Scope child)
			{
				var fraction = child.Maximum > child.Minimum ? (child.Value - child.Minimum) / (child.Maximum - child.Minimum) : 1.0;
				Value = System.Math.Min(Maximum, child.Start + child.Range * fraction);
			}
		}

		#endregion

		#region class Disposer

		private sealed class Disposer : IDisposable
		{
			private Action _Action;

			public Disposer(Action action)
			{
				_Action = action;
			}

			public void Dispose()
			{
				_Action?.Invoke();
				_Action = null;
			}
		}

		#endregion
	}
}
