// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.LineWidthViewModel: one entry of the edge
// line width menu of a CAD view.
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public enum LineWidthViewModelType
	{
		Standard,
		Custom
	}

	public class LineWidthViewModel : ViewModelBase
	{
		private float _LineWidth;
		private bool _IsActive;

		public LineWidthViewModel( string name, float lineWidth, LineWidthViewModelType lineWidthViewModelType )
		{
			Name = name;
			_LineWidth = lineWidth;
			LineWidthViewModelType = lineWidthViewModelType;
		}

		public string Name { get; }

		public LineWidthViewModelType LineWidthViewModelType { get; }

		public float LineWidth
		{
			get => _LineWidth;
			set => Set( ref _LineWidth, value );
		}

		public bool IsActive
		{
			get => _IsActive;
			set => Set( ref _IsActive, value );
		}
	}
}
