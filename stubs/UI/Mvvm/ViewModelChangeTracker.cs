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
		private readonly Dictionary<INotifyPropertyChanged, HashSet<string>> _TrackedProperties = new Dictionary<INotifyPropertyChanged, HashSet<string>>();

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

		/// <summary>Attaches a view model whose changes count only for the named properties.</summary>
		public void Attach(INotifyPropertyChanged viewModel, IEnumerable<string> propertyNames)
		{
			if (viewModel == null)
				return;

			_TrackedProperties[viewModel] = new HashSet<string>(propertyNames ?? new string[0]);
			Attach(viewModel);
		}

		public void Detach(INotifyPropertyChanged viewModel)
		{
			if (viewModel != null && _ViewModels.Remove(viewModel))
				viewModel.PropertyChanged -= ViewModel_PropertyChanged;
			if (viewModel != null)
				_TrackedProperties.Remove(viewModel);
		}

		/// <summary>Marks everything as unchanged.</summary>
		public void Reset()
		{
			IsChanged = false;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is INotifyPropertyChanged viewModel && _TrackedProperties.TryGetValue(viewModel, out var names) && !names.Contains(e.PropertyName))
				return;

			IsChanged = true;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
