/*
 * Legend entry: keeps the category name as its model and exposes the given color as a new
 * SolidColorBrush for binding.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    public class LegendInfoViewModel : ViewModelBase<string>
    {
        public LegendInfoViewModel(string name, Color color)
            : base(name)
        {
            this.Color = new SolidColorBrush(color);
        }

        public Brush Color { get; }

        public string Name => this.Model;
    }
}
