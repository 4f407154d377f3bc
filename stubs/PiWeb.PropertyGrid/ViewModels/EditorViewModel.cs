// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EditorViewModel: one entry of the
// grid: the texts of an editor descriptor and the view model (presenter) that edits its property.
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class EditorViewModel : ViewModelBase<EditorDescriptor>
	{
		private PropertyViewModelCommonBase _Presenter;
		private bool _PresenterCreated;

		public EditorViewModel(EditorDescriptor editorDescriptor)
			: base(editorDescriptor)
		{
		}

		/// <summary>An entry for the given presenter, with the given texts.</summary>
		public EditorViewModel(PropertyViewModelCommonBase presenter, string name, string description)
			: base(new EditorDescriptor(presenter?.Connector, name, description))
		{
			_Presenter = presenter;
			_PresenterCreated = true;
		}

		public string Name => Model.Name;

		public string Description => Model.Description;

		public PropertyCategory Category => Model.Category;

		/// <summary>The view model that edits the property, made on first use; null for a group without one.</summary>
		public PropertyViewModelCommonBase Presenter
		{
			get
			{
				if (!_PresenterCreated)
				{
					_PresenterCreated = true;
					_Presenter = Model.CreatePresenter();
				}

				return _Presenter;
			}
		}

		/// <summary>The entries below this one; empty when there are none.</summary>
		public IReadOnlyList<EditorViewModel> Children { get; internal set; } = new EditorViewModel[0];
	}
}
