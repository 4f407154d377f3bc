// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ObservableViewModelBase<TViewModel> and
// ObservableViewModelBase<TModel, TViewModel>: view models that observers can subscribe to; RaiseNext tells them
// that the view model has changed.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public abstract class ObservableViewModelBase<TViewModel> : ViewModelBase, IObservable<TViewModel>
		where TViewModel : ObservableViewModelBase<TViewModel>
	{
		private readonly Observers<TViewModel> _Observers = new Observers<TViewModel>();

		protected ObservableViewModelBase(IMessenger messenger = null) : base(messenger)
		{
		}

		public IDisposable Subscribe(IObserver<TViewModel> observer)
		{
			return _Observers.Add(observer);
		}

		/// <summary>Passes this view model to every observer.</summary>
		protected void RaiseNext()
		{
			_Observers.Next((TViewModel)this);
		}

		public override void Cleanup()
		{
			_Observers.Complete();
			base.Cleanup();
		}
	}

	public abstract class ObservableViewModelBase<TModel, TViewModel> : ViewModelBase<TModel>, IObservable<TViewModel>
		where TViewModel : ObservableViewModelBase<TModel, TViewModel>
	{
		private readonly Observers<TViewModel> _Observers = new Observers<TViewModel>();

		protected ObservableViewModelBase(TModel model = default(TModel), IMessenger messenger = null) : base(model, messenger)
		{
		}

		public IDisposable Subscribe(IObserver<TViewModel> observer)
		{
			return _Observers.Add(observer);
		}

		/// <summary>Passes this view model to every observer.</summary>
		protected void RaiseNext()
		{
			_Observers.Next((TViewModel)this);
		}

		public override void Cleanup()
		{
			_Observers.Complete();
			base.Cleanup();
		}
	}

	/// <summary>The observers of one observable view model.</summary>
	internal sealed class Observers<T>
	{
		private readonly List<IObserver<T>> _List = new List<IObserver<T>>();

		public IDisposable Add(IObserver<T> observer)
		{
			lock (_List)
				_List.Add(observer);

			return new Subscription(() => { lock (_List) _List.Remove(observer); });
		}

		public void Next(T value)
		{
			foreach (var observer in Snapshot())
				observer.OnNext(value);
		}

		public void Complete()
		{
			foreach (var observer in Snapshot())
				observer.OnCompleted();

			lock (_List)
				_List.Clear();
		}

		private IObserver<T>[] Snapshot()
		{
			lock (_List)
				return _List.ToArray();
		}

		private sealed class Subscription : IDisposable
		{
			private Action _Dispose;

			public Subscription(Action dispose)
			{
				_Dispose = dispose;
			}

			public void Dispose()
			{
				_Dispose?.Invoke();
				_Dispose = null;
			}
		}
	}
}
