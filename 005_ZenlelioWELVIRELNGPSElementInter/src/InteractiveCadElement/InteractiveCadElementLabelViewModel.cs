/*
 * Holds one CAD label's 3D anchor position, text and colour. All three are fixed at construction
 * and exposed read-only to the label panel and its templates.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	public class InteractiveCadElementLabelViewModel : ViewModelBase, IInteractiveCadElementLabelViewModel
	{
		public InteractiveCadElementLabelViewModel(Point3D position, string text, Color color)
		{
			Position = position;
			Text = text;
			Color = color;
		}

		public string Text { get; }

		public Color Color { get; }

		public Point3D Position { get; }
	}
}
