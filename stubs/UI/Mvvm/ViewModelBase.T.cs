// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelBase<T>: a view model that wraps one model object.
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public abstract class ViewModelBase<T> : ViewModelBase
	{
		#region constructors

		protected ViewModelBase(T model = default(T), IMessenger messenger = null) : base(messenger)
		{
			Model = model;
		}

		#endregion

		#region properties

		/// <summary>The wrapped model.</summary>
		public T Model { get; protected set; }

		#endregion
	}
}
