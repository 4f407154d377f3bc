/*
 * Immutable option entry that holds a raw value, a name, a preview string and a combined display
 * text.
 */
namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
    public class OptionValueViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public OptionValueViewModel(string value, string name, string preview)
        {
            Value = value;
            // Text joins the value and the name, so value "3" and name "Red" give "3 - Red".
            Text = Value + " - " + name;
            Name = name;
            Preview = preview;
        }

        public string Name { get; }

        public string Text { get; }

        public string Value { get; }

        public string Preview { get; }
    }
}
