using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.DataService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <inheritdoc cref="IAttributeValueProviderViewModel" />
    /// <typeparam name="T">The type of <see cref="ObservableViewModelBase{T,TViewModel}.Model" />.</typeparam>
    public abstract class AttributeValueProviderViewModelBase<T> : ObservableViewModelBase<T, AttributeValueProviderViewModelBase<T>>, IAttributeValueProviderViewModel, ISyncState where T : class
    {
        #region Fields and Properties

        /// <summary>
        /// Contains <see cref="AttributeValueViewModel" />s of this <see cref="AttributeValueProviderViewModelBase{T}"/>.
        /// </summary>
        /// <remarks>A <see cref="Dictionary{TKey,TValue}"/> is used.</remarks>
        private readonly Dictionary<ushort, AttributeValueViewModel> _Attributes = new Dictionary<ushort, AttributeValueViewModel>();

        /// <summary>
        /// Contains the current <see cref="DataChange"/> state of this <see cref="AttributeValueProviderViewModelBase{T}"/>.
        /// </summary>
        private DataChange? _SyncState;

        /// <summary>
        /// Holds a reference to the <see cref="AbstractInspectionPlanModel"/> in which this model is used.
        /// </summary>
        protected readonly AbstractInspectionPlanModel InspectionPlanModel;

        #region overrides

        /// <inheritdoc />
        public abstract string Name { get; }

        /// <inheritdoc />
        public abstract Entity Type { get; }

        /// <inheritdoc />
        public abstract bool IsReadOnly { get; }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// A event that signals, that the <see cref="SyncState"/> of this <see cref="AttributeValueProviderViewModelBase{T}"/> has changed.
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        /// A event that signals, that the data of this <see cref="AttributeValueProviderViewModelBase{T}"/> has been initialized.
        /// </summary>
        public event EventHandler<EventArgs> Initialized;

        /// <summary>
        /// A event that signals, that the value of an <see cref="AttributeValueViewModel"/> has changed.
        /// </summary>
        public event EventHandler<AttributeValueChangedEventArgs> ValueChanged;

        #endregion

        /// <summary>
        /// Iniitializes a instance of the <see cref="AttributeValueProviderViewModelBase{T}"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="inspectionPlanModel">The inspection plan model.</param>
        /// <param name="syncState">The sync state.</param>
        protected AttributeValueProviderViewModelBase(T model, AbstractInspectionPlanModel inspectionPlanModel, DataChange syncState = DataChange.Unmodified)
            : base(model)
        {
            // The base constructor has already run with the model, so this check only stops
            // construction and does not keep the base from seeing null.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (inspectionPlanModel == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanModel));
            }

            // Every later lookup of Configuration and Catalogs goes through this reference, so it
            // must be set before any attribute is read.
            InspectionPlanModel = inspectionPlanModel;

            // A null sync state would mean "not yet computed" and be filled lazily from the
            // attributes; the constructor always stores a concrete value.
            _SyncState = syncState;
        }

        #region General stuff

        /// <summary>
        /// Gets the <see cref="Configuration"/>.
        /// </summary>
        /// <value>The <see cref="Configuration"/>.</value>
        protected Configuration Configuration
        {
            get
            {
                return InspectionPlanModel.Configuration;
            }
        }

        /// <summary>
        /// Gets the <see cref="Catalog"/>s.
        /// </summary>
        /// <value>The <see cref="Catalog"/>s.</value>
        protected CatalogCollection Catalogs
        {
            get
            {
                return InspectionPlanModel.Catalogs;
            }
        }

        /// <summary>
        /// Gets the <see cref="AttributeValueViewModel" /> with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The <see cref="AttributeValueViewModel"/>.</returns>
        /// <remarks>This method is thread-safe.</remarks>
        public virtual AttributeValueViewModel this[ushort key]
        {
            get
            {
                // The lock covers both the lookup and the lazy creation, so two threads asking for
                // the same key get one shared view model.
                lock (_Attributes)
                {
                    var value = _Attributes.GetValue(key);

                    if (value != null)
                    {
                        return value;
                    }

                    // Values are created on first access only; a key with no definition or an
                    // unsupported type yields null and is not cached, so it is retried on every
                    // access.
                    value = CreateAttributeValue(key);

                    if (value != null)
                    {
                        _Attributes[key] = value;
                    }

                    return value;
                }
            }
        }

        /// <summary>
        /// Makes the changes to the model permanent and sets the <see cref="SyncState" /> to <see cref="DataChange.Unmodified" />.
        /// </summary>
        public void Commit()
        {
            lock (_Attributes)
            {
                // Entries may be null, so each is guarded before it is committed.
                _Attributes.Values.ForEach(v => v?.Commit());
                // The state is reset only after every value has taken its current value as the new
                // initial value, so no later check reports a stale modification.
                SyncState = DataChange.Unmodified;
                RaiseNext();
            }
        }

        /// <summary>
        /// Dismisses all changes to the model and sets the <see cref="SyncState" /> to <see cref="DataChange.Unmodified" />.
        /// </summary>
        public void Revert()
        {
            lock (_Attributes)
            {
                // Each value is restored to its initial value. Raised changes may call back into
                // CheckForModifications before the state is forced back to Unmodified.
                _Attributes.Values.ForEach(v => v?.Revert());
                SyncState = DataChange.Unmodified;
                RaiseNext();
            }
        }

        #endregion

        #region Sync state handling
        
        /// <summary>
        /// Gets or sets the current <see cref="DataChange"/> state of this <see cref="AttributeValueProviderViewModelBase{T}"/>.
        /// </summary>
        /// <value>The state of the sync.</value>
        /// <remarks>
        /// When you set this property, be sure to set all underlying <see cref="AttributeValueViewModel"/>s and their <see cref="AttributeValueViewModel.SyncState"/> accordingly.
        /// </remarks>
        public DataChange SyncState
        {
            get
            {
                // The state is computed once from the cached attributes when it has no value and
                // is then stored, so later reads do not scan again.
                return _SyncState ?? (_SyncState = CheckSyncState()).Value;
            }

            private set
            {
                // StateChanged is raised only when the stored state actually differs, which avoids
                // repeated notifications for the same state.
                if (Set(ref _SyncState, value))
                {
                    RaiseStateChanged();
                }
            }
        }

        /// <summary>
        /// Called after a <see cref="AttributeValueViewModel.Value" /> has been changed.
        /// </summary>
        /// <param name="attribute">The attribute wich value has changed.</param>
        protected virtual void OnAttributeValueChanged(AttributeValueViewModel attribute)
        {
            // The provider state is recalculated before listeners are told, so handlers of
            // ValueChanged already see the updated SyncState.
            CheckForModifications();
            ValueChanged?.Invoke(this, new AttributeValueChangedEventArgs(attribute));
        }

        /// <summary>
        /// Checks if this instance contains unsaved data.
        /// </summary>
        protected virtual void CheckForModifications()
        {
            // Only Unmodified and Modified are recomputed. Other states set from outside, such as
            // a state given to the constructor, are kept and not overwritten by the attribute
            // scan.
            if (_SyncState == DataChange.Unmodified || _SyncState == DataChange.Modified)
            {
                SyncState = CheckSyncState();
            }
        }

        /// <summary>
        /// Checks the sync state.
        /// </summary>
        /// <returns>The sync state computed from the attribute values.</returns>
        protected virtual DataChange CheckSyncState()
        {
            lock (_Attributes)
            {
                // The result reflects only values that have been created so far; attributes never
                // accessed count as unmodified.
                return _Attributes.Values.Any(a => a?.SyncState == DataChange.Modified) ? DataChange.Modified : DataChange.Unmodified;
            }
        }

        /// <summary>
        /// Determines whether the specified key is already modified by another <see cref="AttributeValueProviderViewModelBase{T}" />.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <returns><c>true</c> if the specified key is already modified; otherwise, <c>false</c>.</returns>
        protected virtual bool IsAlreadyModified(ushort key)
        {
            // The base never reports a key as modified elsewhere; derived classes may override
            // this.
            return false;
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        protected void Refresh()
        {
            lock (_Attributes)
            {
                // The cache is dropped, so every attribute is rebuilt from the model on its next
                // access.
                _Attributes.Clear();
            }

            // Other states are kept for the same reason as in CheckForModifications.
            if (_SyncState == DataChange.Unmodified || _SyncState == DataChange.Modified)
            {
                SyncState = DataChange.Unmodified;
            }

            RaiseNext();
            RaiseInitialized();
            // "Item[]" is the property name WPF bindings use for the indexer, so all indexed
            // bindings are read again.
            RaisePropertyChanged("Item[]");
        }

        #endregion

        #region CreateAttributeValue

        /// <summary>
        /// Creates the attribute value.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <returns>The new <see cref="AttributeValueViewModel" />.</returns>
        protected virtual AttributeValueViewModel CreateAttributeValue(ushort key)
        {
            // When connected, keys the configuration does not define get no view model. When
            // disconnected, creation is still tried and may throw in Create if no type can be
            // found.
            if (InspectionPlanModel.IsConnected && Configuration.GetDefinition(key) == null)
            {
                return null;
            }

            var attribute = GetAttributeValue(key);
            var newValue = AttributeValueViewModel.Create(Configuration, Catalogs, key, attribute);

            if (newValue == null)
            {
                return null;
            }

            // Read-only is set before subscribing, so the view model can never be edited while it
            // is wired to this provider.
            newValue.IsReadOnly = IsReadOnly;
            newValue.Subscribe(OnAttributeValueChanged);

            // The initial sync state may depend on IsAlreadyModified, and can mark the whole
            // provider as modified.
            InitializeAttributeValue(newValue);

            return newValue;
        }

        /// <summary>
        /// Gets the attribute value.
        /// </summary>
        /// <param name="key">The attribute key.</param>
        /// <returns>The attribute value.</returns>
        protected abstract Attribute GetAttributeValue(ushort key);

        /// <summary>
        /// Initializes the specified <see cref="AttributeValueViewModel"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        protected void InitializeAttributeValue(AttributeValueViewModel value)
        {
            if (value == null)
            {
                return;
            }

            value.SyncState = IsAlreadyModified(value.Key) ? DataChange.Modified : DataChange.Unmodified;

            // Only a newly modified value can raise the provider state here; an unmodified value
            // never lowers it.
            if (value.SyncState == DataChange.Modified && (_SyncState == DataChange.Unmodified || _SyncState == DataChange.Modified))
            {
                SyncState = DataChange.Modified;
            }
        }

        #endregion

        private void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseInitialized()
        {
            RaiseNext();
            // RaiseNext has already run in Refresh, so observers are notified twice on a refresh.
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        #region Searchable implementation

        /// <summary>
        /// Gets a value indicating whether <paramref name="value" /> can be found in this instance.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="checkName">if set to <c>true</c>, <see cref="Name" /> is also checked.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Contains(string value, CultureInfo culture, bool checkName = true)
        {
            // An empty search text matches every entity, so an empty filter shows everything.
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // With OrdinalIgnoreCase the culture has no effect on the comparison; it only supplies
            // the CompareInfo.
            if (checkName && culture.CompareInfo.IndexOf(Name, value, CompareOptions.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            foreach (var key in InspectionPlanModel.Configuration.GetDefinitions(Type))
            {
                // Indexing creates and caches view models for every defined attribute, so a search
                // fills the cache.
                var attrValue = this[key.Key];
                if (attrValue?.Value != null)
                {
                    var stringValue = attrValue.Value.ToString();
                    if (culture.CompareInfo.IndexOf(stringValue, value, CompareOptions.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this instance ,ontains the specified <paramref name="regex" />.
        /// </summary>
        /// <param name="regex">The regex.</param>
        /// <param name="checkName">if set to <c>true</c>, <see cref="Name" /> is also checked.</param>
        /// <returns>
        ///   <c>true</c> if the specified regex contains; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Matches(Regex regex, bool checkName)
        {
            // A null pattern matches every entity, in the same way as an empty text in Contains.
            if (regex == null)
            {
                return true;
            }

            // Texts are lower-cased before matching, so a pattern only matches lower-case text
            // unless it is case-insensitive itself.
            if (checkName && regex.IsMatch(Name.ToLowerInvariant()))
            {
                return true;
            }

            foreach (var key in InspectionPlanModel.Configuration.GetDefinitions(Type))
            {
                var attrValue = this[key.Key];
                if (attrValue?.Value != null)
                {
                    var stringValue = attrValue.Value.ToString().ToLowerInvariant();
                    if (regex.IsMatch(stringValue))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region object overrides

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
