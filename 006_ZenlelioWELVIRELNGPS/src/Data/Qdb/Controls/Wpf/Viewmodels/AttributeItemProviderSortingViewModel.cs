/*
 * Keeps an ordered list of sort descriptions, each pairing a row comparer with a direction, and
 * while active forwards every change of that list as SortDescriptionsChanged. Activate subscribes
 * to the list's CollectionChanged and raises the event on the dispatcher of the calling thread;
 * Deactivate or Dispose stops the forwarding.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Reactive.Concurrency;
   using System.Reactive.Linq;

   using GalaSoft.MvvmLight;

   using Zenlelio.WELVIREL.PiWeb.Common.Collections;

   public class AttributeItemProviderSortingViewModel : ViewModelBase, IDisposable
   {
      #region Fields

      private IDisposable _Subscription;

      #endregion

      #region Constructors

      public AttributeItemProviderSortingViewModel()
      {
         this.SortDescriptions = new BulkObservableCollection<AttributeItemSortDescription>();
      }

      #endregion

      #region Events

      public event EventHandler<EventArgs> SortDescriptionsChanged;

      #endregion

      #region Properties

      /// <summary>
      /// Created once in the constructor and never replaced, so the subscription made by Activate
      /// stays attached to the list in use.
      /// </summary>
      public BulkObservableCollection<AttributeItemSortDescription> SortDescriptions { get; }

      #endregion

      #region IDisposable

      public void Dispose()
      {
         this._Subscription?.Dispose();
      }

      #endregion

      #region IActivation

      public void Activate()
      {
         // Clears any previous subscription, so repeated activation raises the event only once per
         // change.
         this.Deactivate();

         this._Subscription = Observable.FromEventPattern<EventArgs>(this.SortDescriptions, "CollectionChanged")
                                        .ObserveOnDispatcher()
                                        .Subscribe(e =>
                                        {
                                           this.SortDescriptionsChanged?.Invoke(this, EventArgs.Empty);
                                        });
      }

      public void Deactivate()
      {
         this._Subscription?.Dispose();
      }

      #endregion
   }

   /// <summary>
   /// Immutable pairing; the constructor stores the comparer and direction as given, without
   /// checks.
   /// </summary>
   public class AttributeItemSortDescription
   {
      #region Constructors

      public AttributeItemSortDescription(IComparer<IAttributeValueProviderViewModel> comparer, ListSortDirection direction)
      {
         this.Comparer = comparer;
         this.Direction = direction;
      }

      #endregion

      #region Properties

      public IComparer<IAttributeValueProviderViewModel> Comparer { get; }

      public ListSortDirection Direction { get; }

      #endregion
   }
}
