/*
 * Base view model for a dialog that chooses a numeric key not already in use. The constructor
 * starts at a suggested key and steps upward until CheckKey accepts it. Each later change to Key
 * reruns CheckKey, which sets the shared error text and IsKeyOk. IsKeyOk enables the accept
 * command, and accepting or cancelling sends close messages that carry the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public abstract class KeyEditingViewModel : ViewModelBase, IDataErrorInfo
    {
        #region fields

        private IEnumerable<ushort> _ExistingKeys;

        private int _Key;

        private bool _IsKeyOk;

        private string _Error;

        #endregion fields

        #region constructors

        /// <summary>
        /// Example: suggested 5 with existing keys {5, 6} rejects 5 and 6, then settles on 7.
        /// Because _Key starts at 0, a suggested key of 0 causes no change, so CheckKey never runs,
        /// IsKeyOk stays false, and the loop moves on to 1.
        /// </summary>
        protected KeyEditingViewModel(IEnumerable<ushort> existingKeys, ushort suggestedKey)
        {
            _ExistingKeys = existingKeys;
            Key = suggestedKey;
            while (!IsKeyOk)
            {
                Key++;
            }
        }

        #endregion constructors

        #region properties

        #region commands

        /// <summary>
        /// A new RelayCommand is built on each read.
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand(Accept, CanAccept);

        public ICommand CancelCommand => new RelayCommand(Cancel);

        #endregion commands

        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Held as int, so values outside 0 to 65535 reach CheckKey and are reported as invalid.
        /// </summary>
        public int Key
        {
            get => _Key;
            set
            {
                if (Set(ref _Key, value))
                {
                    OnKeyChanged();
                }
            }
        }

        public bool IsKeyOk
        {
            get => _IsKeyOk;
            set => Set(ref _IsKeyOk, value);
        }

        public string Error => _Error;

        #endregion properties

        #region methods

        protected virtual void OnKeyChanged()
        {
            CheckKey();
        }

        protected virtual bool CanAccept()
        {
            return IsKeyOk;
        }

        protected virtual void Accept()
        {
            Messenger.Send(new CloseViewMessage(true));
            Messenger.Send(new CloseOverlayMessage(true));
        }

        protected virtual void Cancel()
        {
            Messenger.Send(new CloseViewMessage(false));
            Messenger.Send(new CloseOverlayMessage(false));
        }

        protected void CheckKey()
        {
            try
            {
                // Convert.ToUInt16 throws OverflowException for values such as -1 or 70000.
                var key = Convert.ToUInt16(_Key);
                if (_ExistingKeys.Contains(key))
                {
                    _Error = Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<KeyEditingViewModel>("KeyExists");
                }
                else
                {
                    _Error = null;
                }
            }
            catch (OverflowException)
            {
                _Error = Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<KeyEditingViewModel>("KeyInvalid");
            }
            catch (FormatException)
            {
                _Error = Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Get<KeyEditingViewModel>("KeyInvalid");
            }
            // Set after the error text, so the flag always matches the message.
            IsKeyOk = _Error == null;
        }

        #endregion methods

        #region interface IDataErrorInfo

        #region properties

        /// <summary>
        /// Returns the same message whatever column name is asked for.
        /// </summary>
        public string this[string columnName] => _Error;

        #endregion properties

        #endregion interface IDataErrorInfo
    }
}
