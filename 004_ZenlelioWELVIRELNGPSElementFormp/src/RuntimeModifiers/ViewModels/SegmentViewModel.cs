/*
 * Wraps one segment together with the name of the characteristic it belongs to. It exposes a
 * Visible flag that the view toggles, and the number of points in the segment.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class SegmentViewModel : ViewModelBase<Segment>
	{
		private bool _Visible;

		public SegmentViewModel(Segment model, bool visible, string characteristic, IMessenger messenger = null)
			: base(model, messenger)
		{
			_Visible = visible;
			Characteristic = characteristic;
		}

		public string Characteristic { get; }

		public string Name => Model.Name;

		/// <summary>
		/// For example, segment "S1" in characteristic "C1" gives "S1 - C1". Two segments with the
		/// same name in different characteristics therefore stay distinct.
		/// </summary>
		public string SegmentAndCharacteristicName => Model.Name + " - " + Characteristic;

		public bool Visible
		{
			get => _Visible;
			set
			{
				// No change notification is raised when the value is unchanged.
				if(_Visible == value)
				{
					return;
				}

				_Visible = value;
				RaisePropertyChanged(nameof(Visible));
			}
		}

		public int ValueCount => Model.Points.Count;
	}
}
