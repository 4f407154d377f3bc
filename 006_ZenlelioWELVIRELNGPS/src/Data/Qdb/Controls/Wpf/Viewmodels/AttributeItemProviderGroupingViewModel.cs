/*
 * Builds the group descriptions a user can group attribute rows by: the custom descriptions first,
 * then one per attribute definition of the entity, taken from the model configuration. Date-time
 * attributes offer dynamic, year, month and calendar-week modes, and catalog attributes group
 * through a converter that wraps entries so equal keys share a group. Activate loads the list when
 * the model is connected and reloads it on the dispatcher whenever the model raises Changed. Each
 * load also re-subscribes to GroupingModeChanged of every chosen and available group, so a mode
 * switch calls RaiseGroupsChanged.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Linq;
   using System.Reactive.Linq;
   using System.Windows.Data;

   using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
   using Zenlelio.WELVIREL.PiWeb.Common.Collections;
   using Zenlelio.WELVIREL.PiWeb.Common.Localization;
   using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

   using CatalogEntry = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.CatalogEntry;

   public class AttributeItemProviderGroupingViewModel : GroupingViewModel, IDisposable
   {
      #region Fields

      private readonly AbstractInspectionPlanModel _Model;

      private Entity _Entity;

      /// <summary>
      /// Caller-supplied descriptions; LoadAttributes places them ahead of the attribute-based
      /// ones, so changes take effect at the next load.
      /// </summary>
      private readonly ICollection<NamedPropertyGroupDescription> _CustomGroupDescriptions = new List<NamedPropertyGroupDescription>();

      private IDisposable _Subscription;

      /// <summary>
      /// Merged GroupingModeChanged subscription; replaced on each LoadAttributes and disposed by
      /// Deactivate and Dispose.
      /// </summary>
      private IDisposable _ModeChangedSubscription;

      #endregion

      #region Constructors

      /// <summary>
      /// Passes an empty list of chosen groups to the base constructor.
      /// </summary>
      public AttributeItemProviderGroupingViewModel(AbstractInspectionPlanModel model, Entity entity) : base(new List<NamedPropertyGroupDescription>())
      {
         this._Model = model;
         this._Entity = entity;
      }

      #endregion

      #region Properties

      public ICollection<NamedPropertyGroupDescription> CustomGroupDescriptions
      {
         get { return this._CustomGroupDescriptions; }
      }

      public Entity Entity
      {
         get { return this._Entity; }
         // This class reads the new entity only at the next LoadAttributes, which runs on
         // activation or a model change.
         set { this.Set(ref this._Entity, value, false); }
      }

      /// <summary>
      /// Disposes the old mode subscription first so handlers on replaced groups are dropped. While
      /// disconnected, the available list is emptied and nothing is subscribed. When connected, the
      /// groups are enumerated at subscription time, so groups added to Groups later are observed
      /// only after the next load.
      /// </summary>
      private void LoadAttributes()
      {
         this._ModeChangedSubscription?.Dispose();
         if (!this._Model.IsConnected)
         {
            this.AvailableGroups = new ObservableCollection<NamedPropertyGroupDescription>();
            return;
         }

         var attributes = new ObservableCollection<AbstractAttributeDefinition>(this._Model.Configuration.GetDefinitions(this._Entity));
         this.AvailableGroups = new ObservableCollection<NamedPropertyGroupDescription>(
            this._CustomGroupDescriptions.Concat(attributes.Select(CreatePropertyGroupDescription)));
         this._ModeChangedSubscription = this.Groups
                                             .Concat(this.AvailableGroups)
                                             .Select(g => Observable.FromEventPattern(g, "GroupingModeChanged"))
                                             .Merge()
                                             .Subscribe(e => this.RaiseGroupsChanged());
      }

      /// <summary>
      /// Converter instances shared by every description this class creates for date-time
      /// attributes.
      /// </summary>
      private static readonly Zenlelio.WELVIREL.PiWeb.UI.Converters.RelativeDateTimeConverter DynamicDateConverter = new();

      private static readonly Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter WeekDateConverter = new(Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter.Mode.Week);

      private static readonly Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter MonthDateConverter = new(Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter.Mode.Month);

      private static readonly Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter YearDateConverter = new(Zenlelio.WELVIREL.PiWeb.UI.Converters.DateGroupingConverter.Mode.Year);

      /// <summary>
      /// Chooses by definition type: date-time AttributeDefinitions get four modes with the dynamic
      /// one as default, catalog definitions get the entry converter, and any other definition gets
      /// a description with no converter, named by its description and keyed by its key.
      /// </summary>
      public static NamedPropertyGroupDescription CreatePropertyGroupDescription(AbstractAttributeDefinition a)
      {
         if (a is AttributeDefinition { Type: AttributeType.DateTime })
         {
            return new NamedPropertyGroupDescription(a.Description, a.Key, new[]
            {
               new GroupingMode(ResourceHelper.Get<AttributeItemProviderGroupingViewModel>("DynamicDescription"), DynamicDateConverter, true), // default grouping
               new GroupingMode(ResourceHelper.Get<AttributeItemProviderGroupingViewModel>("YearDescription"), YearDateConverter, false), // date grouping by year
               new GroupingMode(ResourceHelper.Get<AttributeItemProviderGroupingViewModel>("MonthDescription"), MonthDateConverter, false), // date grouping by month
               new GroupingMode(ResourceHelper.Get<AttributeItemProviderGroupingViewModel>("CalendarWeekDescription"), WeekDateConverter, false) // date grouping by calendar week
            });
         }

         if (a is CatalogAttributeDefinition)
         {
            return new NamedPropertyGroupDescription(a.Description, a.Key, CatalogEntryConverter.Instance);
         }

         return new NamedPropertyGroupDescription(a.Description, a.Key);
      }

      #endregion

      #region Nested Type: CatalogEntryConverter

      /// <summary>
      /// One-way converter used as the grouping key for catalog attributes; values that are not
      /// CatalogEntry become null, and ConvertBack is not supported.
      /// </summary>
      private class CatalogEntryConverter : IValueConverter
      {
         #region IValueConverter Members

         /// <summary>
         /// Single shared instance handed to every catalog group description.
         /// </summary>
         public static CatalogEntryConverter Instance { get; } = new();

         public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
            var entry = value as CatalogEntry;
            if (entry == null)
            {
               return null;
            }

            return new EquatableCatalogEntry(entry);
         }

         public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
            throw new NotImplementedException();
         }

         #endregion

         #region Nested Type: EquatableCatalogEntry

         /// <summary>
         /// Wraps a catalog entry so equality, hashing and ordering go by its integer Key only; two
         /// distinct entry objects with key 7 compare equal and therefore land in one group.
         /// </summary>
         private class EquatableCatalogEntry : IComparable<EquatableCatalogEntry>, IEquatable<EquatableCatalogEntry>, IComparable
         {
            #region Fields

            private readonly CatalogEntry _Entry;

            #endregion

            #region Constructors

            public EquatableCatalogEntry(CatalogEntry entry)
            {
               this._Entry = entry ?? throw new ArgumentNullException("entry");
            }

            #endregion

            #region Methods

            public override string ToString()
            {
               return this._Entry?.ToString() ?? String.Empty;
            }

            #endregion

            #region IComparable Members

            /// <summary>
            /// A null or non-wrapper argument returns 1, placing this entry after it.
            /// </summary>
            public int CompareTo(object obj)
            {
               var other = obj as EquatableCatalogEntry;
               if (other != null)
               {
                  return this.CompareTo(other);
               }

               return 1;
            }

            #endregion

            #region IComparable<EquatableCatalogEntry> Members

            public int CompareTo(EquatableCatalogEntry other)
            {
               if (ReferenceEquals(this, other))
               {
                  return 0;
               }

               if (other == null)
               {
                  return 1;
               }

               // Keys decide the order: key 2 sorts before key 5.
               return this._Entry.Key.CompareTo(other._Entry.Key);
            }

            #endregion

            #region IEquatable<EquatableCatalogEntry> Members

            /// <summary>
            /// The hash is the key itself, consistent with Equals comparing only keys.
            /// </summary>
            public override int GetHashCode() => this._Entry.Key;

            public override bool Equals(object obj)
            {
               if (obj == null)
               {
                  return false;
               }

               if (ReferenceEquals(this, obj))
               {
                  return true;
               }

               // Requires the exact runtime type, so an instance of a subclass never equals a
               // wrapper.
               if (obj.GetType() != this.GetType())
               {
                  return false;
               }

               return this.Equals((EquatableCatalogEntry)obj);
            }

            public bool Equals(EquatableCatalogEntry other)
            {
               if (other == null)
               {
                  return false;
               }

               if (ReferenceEquals(this, other))
               {
                  return true;
               }

               return this._Entry.Key == other._Entry.Key;
            }
            #endregion
         }

         #endregion
      }

      #endregion

      #region IActivation

      /// <summary>
      /// Calling Deactivate first prevents stacked subscriptions. Model changes reload on the
      /// dispatcher of the calling thread; the immediate load runs only when connected, so
      /// activating while disconnected leaves AvailableGroups untouched.
      /// </summary>
      public void Activate()
      {
         this.Deactivate();
         this._Subscription = Observable.FromEventPattern<EventArgs>(this._Model, "Changed")
                                   .ObserveOnDispatcher()
                                   .Subscribe(_ => this.LoadAttributes());

         if (this._Model.IsConnected)
         {
            this.LoadAttributes();
         }
      }

      /// <summary>
      /// Drops both the reload subscription and the grouping-mode subscription.
      /// </summary>
      public void Deactivate()
      {
         this._ModeChangedSubscription?.Dispose();
         this._Subscription?.Dispose();
      }

      #endregion

      #region IDisposable

      public void Dispose()
      {
         this._Subscription?.Dispose();
         this._ModeChangedSubscription?.Dispose();
      }

      #endregion
   }
}
