/*
 * Filters rows of attribute-value items by a free-text or wildcard search plus any number of
 * per-attribute value filters, and keeps the entity's attribute definitions as a list for picking
 * which attributes to filter. Activate subscribes to the model's Changed event and calls Refresh,
 * which rebuilds Attributes from the configuration, installs the attribute search on its default
 * view and prunes value filters whose attribute vanished. Load hands the current rows to the value
 * filters so they know the present values; Match then tests one row against the text search and
 * every value filter. Setting the text, adding or removing a filter through the commands, or a
 * change inside a value filter raises FilterChanged and recomputes IsFiltered.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reactive.Linq;
   using System.Windows.Input;

   using GalaSoft.MvvmLight.CommandWpf;

   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
   using Zenlelio.WELVIREL.PiWeb.Common.Collections;
   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.Common.Util;
   using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
   using Zenlelio.WELVIREL.PiWeb.UI.Controls;
   using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

   public class AttributeItemProviderFilterViewModel : ViewModelBase<AbstractInspectionPlanModel>, IDisposable, ISearch
   {
      #region Fields

      /// <summary>
      /// Entity whose attribute definitions Refresh reads from the model configuration; fixed for
      /// the view model's lifetime.
      /// </summary>
      private readonly Entity _Entity;
      /// <summary>
      /// Active value filters; CreateValueFilter adds at most one per attribute, and Match requires
      /// a row to pass every one.
      /// </summary>
      private readonly System.Collections.ObjectModel.ObservableCollection<AttributeValueFilterViewModel> _Filters = new();

      private string _Filter;

      private string _AttributeFilter;

      private System.Collections.ObjectModel.ObservableCollection<AttributeFilterItem> _Attributes;

      private bool _IsFiltered;

      private IDisposable _Subscription;

      /// <summary>
      /// Compiled wildcard pattern for Filter; null when Filter is blank or the pattern fails to
      /// compile, in which case Match skips the wildcard test.
      /// </summary>
      private System.Text.RegularExpressions.Regex _Regex;

      #endregion

      #region Constructors

      public AttributeItemProviderFilterViewModel(AbstractInspectionPlanModel model, Entity entity) : base(model)
      {
         this._Entity = entity;
      }

      #endregion

      #region Events

      public event EventHandler<EventArgs> FilterChanged;

      #endregion

      #region Properties

      /// <summary>
      /// Each read builds a new RelayCommand, so every binding that reads the property gets its own
      /// instance.
      /// </summary>
      public ICommand CreateAttributeFilterCommand
      {
         get { return new RelayCommand<AttributeFilterItem>(this.ExecuteCreateAttributeFilter); }
      }

      public ICommand RemoveAttributeFilterCommand
      {
         get { return new RelayCommand<AttributeValueFilterViewModel>(this.ExecuteRemoveAttributeFilter); }
      }

      /// <summary>
      /// Turns the search text into an anchored, lower-cased pattern; dots are escaped first so the
      /// dots inserted for '*' stay wildcards. Example: "ab*.c" becomes "ab*\.c", then "ab.*\.c",
      /// then "^ab.*\.c$". If the Regex constructor rejects the result with ArgumentException, the
      /// regex stays null.
      /// </summary>
      private void CreateRegex()
      {
         if (string.IsNullOrWhiteSpace(this.Filter))
         {
            this._Regex = null;
            return;
         }

         var regexString = this.Filter.ToLower().Replace(".", "\\.");
         regexString = regexString.Replace("*", ".*");
         regexString = "^" + regexString + "$";

         try
         {
            this._Regex = new System.Text.RegularExpressions.Regex(regexString);
         }
         catch (ArgumentException)
         {
            this._Regex = null;
         }
      }

      public string Filter
      {
         get { return this._Filter; }
         // The regex is rebuilt only when Set reports a change, but FilterChanged fires on every
         // assignment, including one with an unchanged value.
         set
         {
            if (this.Set(ref this._Filter, value))
            {
               this.CreateRegex();
            }

            this.RaiseFilterChanged();
         }
      }

      public string AttributeFilter
      {
         get { return this._AttributeFilter; }
         // Only re-runs the filter on the attribute list's default view; the predicate installed
         // by CreateView reads this property live.
         set
         {
            if (this.Set(ref this._AttributeFilter, value))
            {
               this.RefreshView();
            }
         }
      }

      public System.Collections.ObjectModel.ObservableCollection<AttributeValueFilterViewModel> Filters
      {
         get { return this._Filters; }
      }

      public System.Collections.ObjectModel.ObservableCollection<AttributeFilterItem> Attributes
      {
         get { return this._Attributes; }
         // Assigned only by Refresh; a new collection gets its own default view, so CreateView
         // must install the search predicate again.
         private set
         {
            if (this.Set(ref this._Attributes, value))
            {
               this.CreateView();
            }
         }
      }

      public bool IsFiltered
      {
         get { return this._IsFiltered; }
         private set { this.Set(ref this._IsFiltered, value); }
      }

      public Zenlelio.WELVIREL.PiWeb.UI.Messaging.IMessenger Messenger
      {
         get { return MessengerInstance; }
      }

      /// <summary>
      /// Snapshot of the rows given to Load; null until Load is called, which CreateValueFilter
      /// handles by starting with no values.
      /// </summary>
      public IList<IAttributeValueProviderViewModel> Items { get; private set; }

      #endregion

      #region Methods

      /// <summary>
      /// Copies the rows into a list so the sequence is enumerated once, then re-initializes every
      /// existing value filter with that attribute's values across the new rows, using the same
      /// arguments as CreateValueFilter.
      /// </summary>
      public void Load(IEnumerable<IAttributeValueProviderViewModel> items)
      {
         this.Items = items.ToList();
         foreach (var filter in this._Filters)
         {
            var values = this.Items.Select(v => v[filter.Attribute.Key]?.Value);
            filter.Initialize(values, new object[] { }, true);
         }
      }

      private void RaiseFilterChanged()
      {
         // True when the text is not blank or any value filter reports AllVisible as false or
         // null.
         this.IsFiltered = !string.IsNullOrWhiteSpace(this.Filter)
                           || this.Filters.Any(f => f.AllVisible != true);

         this.FilterChanged?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Does nothing while the model is disconnected. Otherwise it rebuilds Attributes sorted by
      /// description; the new entries start unchecked, which is why UpdateFilters runs afterwards.
      /// </summary>
      private void Refresh()
      {
         if (!this.Model.IsConnected)
         {
            return;
         }

         this.Attributes = new System.Collections.ObjectModel.ObservableCollection<AttributeFilterItem>(
            this.Model.Configuration.GetDefinitions(this._Entity)
                .Select(a => new AttributeFilterItem(a))
                .OrderBy(a => a.Description));

         // reset IsChecked values if necessary
         this.UpdateFilters();
      }

      private void ExecuteCreateAttributeFilter(AttributeFilterItem attribute)
      {
         // CreateValueFilter returns the existing filter if one exists for this attribute, so a
         // repeated command adds nothing, though FilterChanged still fires.
         this.CreateValueFilter(attribute.Model);
         this.RaiseFilterChanged();
      }

      private void ExecuteRemoveAttributeFilter(AttributeValueFilterViewModel attribute)
      {
         this.Filters.Remove(attribute);

         // Unchecks the matching picker entry; an attribute missing from Attributes throws
         // ArgumentException.
         var checkbox = this.Attributes.FirstOrDefault(a => a.Model.Equals(attribute.Attribute));
         if (checkbox == null)
         {
            throw new ArgumentException("Attempt to create a filter for an attribute that is not part of the table");
         }

         checkbox.IsChecked = false;

         this.RaiseFilterChanged();
      }

      /// <summary>
      /// Returns false for anything that is not an IAttributeValueProviderViewModel. Text without
      /// '*' is a substring test through the row's Contains with the invariant culture; text with
      /// '*' uses the compiled regex and is skipped when compiling failed. Then every value filter
      /// must accept the row's value for its attribute, and the first rejection returns false.
      /// </summary>
      public bool Match(object item)
      {
         var v = item as IAttributeValueProviderViewModel;
         if (v == null)
         {
            return false;
         }

         var containsStarChar = this.Filter?.Contains('*') == true;

         if (!string.IsNullOrWhiteSpace(this.Filter) && !containsStarChar)
         {
            if (!v.Contains(this.Filter, System.Globalization.CultureInfo.InvariantCulture, true))
            {
               return false;
            }
         }

         if (containsStarChar && this._Regex != null)
         {
            if (!v.Matches(this._Regex, true))
            {
               return false;
            }
         }

         foreach (var filter in this._Filters)
         {
            // As in Load and CreateValueFilter, an item lacking the attribute yields a null value.
            var value = v[filter.Attribute.Key]?.Value;
            if (!filter.Match(value))
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Reuses an existing filter for an equal attribute, so each attribute has at most one. A new
      /// filter is seeded with the values from Items (none before Load), labels null values with
      /// the localized no-value text and is hooked to OnValueFilterChanged. Attributes must already
      /// be filled by Refresh. Does not raise FilterChanged itself; ExecuteCreateAttributeFilter
      /// does.
      /// </summary>
      public IValueFilterViewModel CreateValueFilter(AbstractAttributeDefinition attribute)
      {
         var existingFilter = this.Filters.FirstOrDefault(f => f.Attribute.Equals(attribute));
         if (existingFilter != null)
         {
            return existingFilter;
         }

         var values = this.Items?.Select(v => v[attribute.Key]?.Value) ?? Enumerable.Empty<object>();
         var filter = new AttributeValueFilterViewModel(attribute, o => o?.ToString() ?? ResourceHelper.Get<AttributeItemProviderViewModelBase>("NoValue"));
         filter.Initialize(values, new object[] { }, true);
         filter.Changed += this.OnValueFilterChanged;
         this._Filters.Add(filter);

         var checkbox = this.Attributes.FirstOrDefault(a => a.Model.Equals(attribute));
         if (checkbox == null)
         {
            throw new ArgumentException("Attempt to create a filter for an attribute that is not part of the table");
         }

         checkbox.IsChecked = true;

         return filter;
      }

      private void OnValueFilterChanged(object sender, EventArgs e)
      {
         this.RaiseFilterChanged();
      }

      /// <summary>
      /// Re-syncs filters with a rebuilt Attributes list: a filter whose attribute is still listed
      /// re-checks its entry, and one whose attribute is gone is unhooked and dropped. Removal
      /// happens in a second loop because Filters cannot change while it is being enumerated.
      /// </summary>
      public void UpdateFilters()
      {
         var filtersToRemove = new List<AttributeValueFilterViewModel>();

         foreach (var filter in this.Filters)
         {
            var checkbox = this.Attributes.FirstOrDefault(a => a.Model.Equals(filter.Attribute));

            if (checkbox == null)
            {
               // remove filter and event
               filter.Changed -= this.OnValueFilterChanged;
               filtersToRemove.Add(filter);
            }
            else
            {
               checkbox.IsChecked = true;
            }
         }

         foreach (var filter in filtersToRemove)
         {
            this.Filters.Remove(filter);
         }

         // When the text is set or a filter was dropped, the text search is cleared through the
         // Filter setter, which also drops the regex.
         if (!string.IsNullOrEmpty(this.Filter) || filtersToRemove.Any())
         {
            this.Filter = string.Empty;
            this.RaiseFilterChanged();
         }
      }

      /// <summary>
      /// filter the combo box content
      /// </summary>
      private void CreateView()
      {
         // get default view of the collection
         var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.Attributes);
         if ((collectionView == null) || !collectionView.CanFilter)
         {
            return;
         }

         // Entries that are not AttributeFilterItem stay visible. An empty AttributeFilter shows
         // all; otherwise the description must contain it ignoring case, so "dia" keeps "Inner
         // Diameter".
         collectionView.Filter = obj =>
         {
            var item = obj as AttributeFilterItem;

            if (item == null)
            {
               return true;
            }

            return string.IsNullOrEmpty(this.AttributeFilter)
                   || System.Globalization.CultureInfo.CurrentUICulture.CompareInfo.IndexOf(item.Description, this.AttributeFilter, System.Globalization.CompareOptions.OrdinalIgnoreCase) >= 0;
         };
         collectionView.Refresh();
      }

      /// <summary>
      /// just filter the content
      /// </summary>
      private void RefreshView()
      {
         var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.Attributes);
         if ((collectionView == null) || !collectionView.CanFilter)
         {
            return;
         }

         collectionView.Refresh();
      }
      
      #endregion

      #region IActivation

      /// <summary>
      /// Calls Deactivate first so repeated activation never stacks subscriptions. The model's
      /// Changed event, bound by name, is handled on the dispatcher of the thread calling Activate,
      /// and Refresh also runs at once for the current state.
      /// </summary>
      public void Activate()
      {
         this.Deactivate();
         this._Subscription = Observable.FromEventPattern<EventArgs>(this.Model, "Changed")
                                  .ObserveOnDispatcher()
                                  .Subscribe(_ => this.Refresh());
         this.Refresh();
      }

      /// <summary>
      /// Stops model-change refreshes; value filter handlers stay hooked until Dispose.
      /// </summary>
      public void Deactivate()
      {
         this._Subscription?.Dispose();
      }

      #endregion

      #region IDisposable

      /// <summary>
      /// Also unhooks OnValueFilterChanged from the filters still in Filters.
      /// </summary>
      public void Dispose()
      {
         this._Subscription?.Dispose();
         this._Filters.ForEach(f => f.Changed -= this.OnValueFilterChanged);
      }

      #endregion

      #region ISearch Members

      /// <summary>
      /// Sends a focus request carrying "Filter" through the messenger; its receivers decide which
      /// element reacts.
      /// </summary>
      public void Search()
      {
         this.Messenger.Send(new Zenlelio.WELVIREL.PiWeb.UI.Messaging.RequestFocusMessage("Filter"));
      }

      #endregion
   }
}
