// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelBase: a view model that raises
// PropertyChanged and talks to its view through a messenger.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		#region constructors

		protected ViewModelBase(IMessenger messenger = null)
		{
			MessengerInstance = messenger ?? new Messenger();
		}

		#endregion

		#region events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region properties

		/// <summary>The messenger through which this view model sends messages to its view.</summary>
		protected IMessenger MessengerInstance { get; set; }

		/// <summary>The messenger through which this view model sends messages to its view.</summary>
		public IMessenger Messenger => MessengerInstance;

		/// <summary>True while a designer, not the running program, shows the view; never in this program.</summary>
		public static bool IsInDesignMode => false;

		#endregion

		#region methods

		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(propertyName);
		}

		/// <summary>Raises PropertyChanged; derived view models override it to react to their own changes.</summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			RaisePropertyChanged(GetPropertyName(propertyExpression));
		}

		protected bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, newValue))
				return false;

			field = newValue;
			RaisePropertyChanged(propertyName);
			return true;
		}

		/// <summary>Sets the field and raises PropertyChanged for the named property, when the value differs.</summary>
		protected bool Set<T>(string propertyName, ref T field, T newValue)
		{
			return Set(ref field, newValue, propertyName);
		}

		/// <summary>Sets the field and raises PropertyChanged for the property that the expression names (e.g.
		/// <c>() => Name</c>), when the value differs.</summary>
		protected bool Set<T>(Expression<Func<T>> propertyExpression, ref T field, T newValue)
		{
			if (EqualityComparer<T>.Default.Equals(field, newValue))
				return false;

			field = newValue;
			RaisePropertyChanged(GetPropertyName(propertyExpression));
			return true;
		}

		/// <summary>Writes the value to the property that the expression names (e.g. <c>() => Model.Name</c>) and raises
		/// PropertyChanged for the calling property, when the value differs.</summary>
		protected bool Set<T>(Expression<Func<T>> propertyExpression, T newValue, [CallerMemberName] string propertyName = null)
		{
			var member = propertyExpression.Body as MemberExpression ?? throw new ArgumentException("The expression does not name a property.", nameof(propertyExpression));
			if (EqualityComparer<T>.Default.Equals(propertyExpression.Compile()(), newValue))
				return false;

			var owner = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
			switch (member.Member)
			{
				case PropertyInfo property:
					property.SetValue(owner, newValue);
					break;
				case FieldInfo field:
					field.SetValue(owner, newValue);
					break;
			}

			RaisePropertyChanged(propertyName);
			return true;
		}

		/// <summary>Yields the event arguments each time the named property changes.</summary>
		protected IObservable<PropertyChangedEventArgs> ObservePropertyChanged(string propertyName)
		{
			return new PropertyChangedObservable(this, propertyName);
		}

		/// <summary>Called when a view starts showing this view model; the stand-in's plain views never call it.</summary>
		protected virtual void OnAttached()
		{
		}

		/// <summary>Called when the view stops showing this view model.</summary>
		protected virtual void OnDetached()
		{
		}

		/// <summary>Frees what the view model holds when its view goes away.</summary>
		public virtual void Cleanup()
		{
		}

		protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			var body = propertyExpression.Body as MemberExpression ?? (propertyExpression.Body as UnaryExpression)?.Operand as MemberExpression;
			if (body == null)
				throw new ArgumentException("The expression does not name a property.", nameof(propertyExpression));

			return body.Member.Name;
		}

		#endregion

		#region class PropertyChangedObservable

		private sealed class PropertyChangedObservable : IObservable<PropertyChangedEventArgs>
		{
			private readonly ViewModelBase _Owner;
			private readonly string _PropertyName;

			public PropertyChangedObservable(ViewModelBase owner, string propertyName)
			{
				_Owner = owner;
				_PropertyName = propertyName;
			}

			public IDisposable Subscribe(IObserver<PropertyChangedEventArgs> observer)
			{
				PropertyChangedEventHandler handler = (sender, e) =>
				{
					// An empty name tells that every property may have changed.
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _PropertyName)
						observer.OnNext(e);
				};
				_Owner.PropertyChanged += handler;
				return new Unsubscriber(() => _Owner.PropertyChanged -= handler);
			}
		}

		private sealed class Unsubscriber : IDisposable
		{
			private Action _Unsubscribe;

			public Unsubscriber(Action unsubscribe)
			{
				_Unsubscribe = unsubscribe;
			}

			public void Dispose()
			{
				_Unsubscribe?.Invoke();
				_Unsubscribe = null;
			}
		}

		#endregion
	}
}
