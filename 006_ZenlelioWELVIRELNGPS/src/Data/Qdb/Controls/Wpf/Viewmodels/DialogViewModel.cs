 using GalaSoft.MvvmLight.CommandWpf;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// A view model for an dialog
    /// </summary>
    /// <typeparam name="T">Type of the child view model</typeparam>
    public class DialogViewModel<T> : ViewModelBase where T : ViewModelBase
    {
        /// <summary>
        /// Accepts current changes and closes the dialog view model
        /// </summary>
        public ICommand AcceptCommand
        {
            // A new command is created on every read; accepting closes with a true result.
            get { return new RelayCommand(() => Close(true)); }
        }

        /// <summary>
        /// The current child viewmodel which should set on the dataContext of an view
        /// </summary>
        public T ChildViewModel { get; }

        /// <summary>
        /// An instance of an messenger for internal messages
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Creates a new dialog view model
        /// </summary>
        /// <param name="childViewModel">Child view model</param>
        public DialogViewModel(T childViewModel)
        {
            ChildViewModel = childViewModel;
        }

        /// <summary>
        /// Closes the dialog view model
        /// </summary>
        /// <param name="result">true to close dialog via ok button; otherwise; false</param>
        protected virtual void Close(bool result)
        {
            // The view is expected to listen on this messenger for the close message and close
            // with the given result.
            Messenger.Send(new CloseViewMessage(result));
        }
    }
}
