/*
 * Holds the options of an advanced copy dialog for an inspection plan model: three flags the user
 * sets (parts only, additional data, rights) and a read-only security flag taken from the model.
 * The dialog is closed by sending a CloseViewMessage through the messenger, carrying true on
 * accept and false on cancel.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
   public class AdvancedCopyViewModel : ViewModelBase<InspectionPlanModel>
   {
      #region constructor

      public AdvancedCopyViewModel(InspectionPlanModel model) : base(model)
      {
      }

      #endregion

      #region properties

      [PublicAPI]
      public ICommand CancelCommand => new RelayCommand(() => Messenger.Send(new CloseViewMessage(false)), false);

      [PublicAPI]
      public ICommand AcceptCommand => new RelayCommand(() => Messenger.Send(new CloseViewMessage(true)), false);

      [PublicAPI]
      public IMessenger Messenger => MessengerInstance;

      [PublicAPI]
      public bool SecurityEnabled => Model.SecurityEnabled;

      private bool _CopyPartsOnly;

      [PublicAPI]
      public bool CopyPartsOnly
      {
         get => _CopyPartsOnly;
         set => Set(ref _CopyPartsOnly, value);
      }

      private bool _IncludeAdditionalData;

      [PublicAPI]
      public bool IncludeAdditionalData
      {
         get => _IncludeAdditionalData;
         set => Set(ref _IncludeAdditionalData, value);
      }

      private bool _IncludeRights;

      [PublicAPI]
      public bool IncludeRights
      {
         get => _IncludeRights;
         set => Set(ref _IncludeRights, value);
      }

      #endregion
   }
}
