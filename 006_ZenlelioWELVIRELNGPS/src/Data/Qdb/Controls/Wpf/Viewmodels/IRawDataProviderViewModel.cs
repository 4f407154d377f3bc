/*
 * Exposes a command for editing raw data and whether any raw data exists.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System.Windows.Input;

    public interface IRawDataProviderViewModel
    {
        ICommand EditRawDataCommand { get; }

        bool HasRawData { get; }
    }
}
