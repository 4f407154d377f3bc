// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelChangeTracker: notes whether any of the
// attached view models has changed a property since the last reset.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.UI.Mvvm
{
	public class ViewModelChangeTracker
	{
		#region members

		private readonly HashSet<INotifyPropertyChanged> _ViewModels = new HashSet<INotifyPropertyChanged>();

		#endregion

		#region events

		/// <summary>Raised when an attached view model changes, and when the changed state is reset.</summary>
		public event EventHandler Changed;

		#endregion

		#region properties

		public bool IsChanged { get; private set; }

		#endregion

		#region methods

		public void Attach(INotifyPropertyChanged viewModel)
		{
			if (viewModel != null && _ViewModels.Add(viewModel))
				viewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		public void Detach(INotifyPropertyChanged viewModel)
		{
			if (viewModel != null && _ViewModels.Remove(viewModel))
				viewModel.PropertyChanged -= ViewModel_PropertyChanged;
		}

		/// <summary>Marks everything as unchanged.</summary>
		public void Reset()
		{
			IsChanged = false;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			IsChanged = true;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
