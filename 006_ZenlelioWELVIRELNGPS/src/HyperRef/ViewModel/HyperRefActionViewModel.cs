/*
 * Base editor view model for a HyperRef action, holding the model, report and owner element, plus
 * a name and category read from the action type's attributes. Initialize fills these once and then
 * calls OnInitialize, the hook that subclasses override. The generic subclass adds a typed Model
 * and rejects a model of the wrong type.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   public class HyperRefActionViewModel : ViewModelBase
   {
      private string _Name;
      private string _Category;
      private Report _Report;
      private Element.Element _OwnerElement;
      private bool _IsInitialized;

      public string Name
      {
         get => _Name;
         set => Set(ref _Name, value);
      }

      public string Category
      {
         get => _Category;
         set => Set(ref _Category, value);
      }

      public Report Report
      {
         get => _Report;
         set => Set(ref _Report, value);
      }

      public Element.Element OwnerElement
      {
         get => _OwnerElement;
         set => Set(ref _OwnerElement, value);
      }

      public HyperRefAction Model { get; protected set; }

      public IMessenger Messenger => MessengerInstance;

      public void Initialize(HyperRefAction hyperRefAction, Report report, Element.Element ownerElement)
      {
         // Only the first call takes effect; later calls return at once, even when they pass a
         // different action.
         if (_IsInitialized)
            return;
         _IsInitialized = true;

         Model = hyperRefAction;
         Report = report;
         OwnerElement = ownerElement;
         // Uses the type's DescriptionAttribute text, falling back to the class name when the
         // attribute or its text is absent.
         Name = AttributeCache<DescriptionAttribute>.Get(hyperRefAction.GetType())?.Description ?? hyperRefAction.GetType().Name;
         Category = AttributeCache<CategoryAttribute>.Get(hyperRefAction.GetType())?.Category ?? "";
         // A missing attribute and an empty category both fall back to the localized
         // GeneralCategory resource.
         if (string.IsNullOrEmpty(Category))
            Category = ResourceHelper.Get<HyperRefAction>("GeneralCategory");

         // Runs last, so overrides already see Model, Report, OwnerElement, Name and Category set.
         OnInitialize();
      }

      protected virtual void OnInitialize()
      {
      }
   }

   public abstract class HyperRefActionViewModel<T> : HyperRefActionViewModel where T : HyperRefAction
   {
      /// <summary>
      /// Acess the model of type <see cref="T"/> directly. This avoids casting the underlying model when added to the hyperref editor.
      /// </summary>
      public new T Model
      {
         get => (T)base.Model;
         set => base.Model = value;
      }

      protected override void OnInitialize()
      {
         // Throws unless the model is a non-null T; subclasses call this first so that their typed
         // Model casts hold.
         if (!(base.Model is T))
            throw new Exception($"Viewmodel of type \"{GetType()}\" does not support HyperRefAction of type \"{typeof(T)}\"");
      }
   }
}
