/*
 * Wraps an attribute definition from the data service in an editable view model that keeps its own
 * copy of each value and tracks whether the edits differ from the wrapped Model. The constructors
 * fill the fields through the property setters via Initialize, and each tracked setter then calls
 * CheckForModifications. That method recomputes SyncState, and StateChanged is raised when
 * SyncState changes. The string indexer reports the change state of a single property.
 * GetDefinition turns the current edits back into a new catalog or plain attribute definition.
 * EntityType has no counterpart on the model, so it is compared against the entity passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AbstractAttributeDefinitionViewModel : ViewModelBase<AbstractAttributeDefinition>, ISyncStateInfo
    {
        #region fields

        /// <summary>
        /// Applied when a definition becomes alphanumeric with no length yet, and used as the
        /// length of the blank definition built by the key-only constructor.
        /// </summary>
        private const ushort DefaultLength = 200;

        private DataChange _SyncState;
        private Entity _EntityType;
        /// <summary>
        /// Baseline for EntityType, because the wrapped definition has no entity of its own to
        /// compare against.
        /// </summary>
        private readonly Entity _InitialEntityType;
        private AttributeDefinitionType _DataType;
        private bool _QueryEfficient;
        private string _Description = "";
        private ushort _Length;
        private Guid _Catalog = Guid.Empty;
        private bool _Synchronize;

        private IReadOnlyList<string> _ReferencedCatalogs;

        #endregion

        #region c-tor

        /// <summary>
        /// Builds a blank alphanumeric definition with an empty description and length
        /// DefaultLength. It chains with DataChange.None so that the comparisons run while the
        /// fields are filled, then stores the requested state directly in the field, which raises
        /// no StateChanged. By default a new attribute starts as Added.
        /// </summary>
        public AbstractAttributeDefinitionViewModel(ushort key, Entity entity = Entity.Characteristic, DataChange syncState = DataChange.Added)
            : this(new AttributeDefinition(key, string.Empty, AttributeType.AlphaNumeric, DefaultLength, false), entity, DataChange.None)
        {
            Key = key;
            _SyncState = syncState;
        }

        public AbstractAttributeDefinitionViewModel([NotNull] AbstractAttributeDefinition definition, Entity entity, DataChange syncState = DataChange.None)
            : base(definition)
        {
            Key = definition.Key;
            _EntityType = entity;
            _InitialEntityType = entity;
            // The state is stored before Initialize. With Added or Deleted, every
            // CheckForModifications call made while the fields are filled returns early and keeps
            // that state.
            _SyncState = syncState;

            Initialize();
        }

        #endregion

        #region public properties

        public IReadOnlyList<string> ReferencedCatalogs
        {
            get
            {
                return _ReferencedCatalogs;
            }
            set
            {
                Set(ref _ReferencedCatalogs, value);
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }

            set
            {
                // Only a real change re-evaluates the sync state. Synchronize and
                // ReferencedCatalogs skip this step, so they never mark the attribute as modified.
                if (Set(ref _Description, value))
                {
                    CheckForModifications();
                }
            }
        }

        public bool Synchronize
        {
            get
            {
                return _Synchronize;
            }
            set
            {
                Set(ref _Synchronize, value);
            }
        }

        public Entity EntityType
        {
            get
            {
                return _EntityType;
            }

            set
            {
                if (Set(ref _EntityType, value))
                {
                    CheckForModifications();
                }
            }
        }

        public AttributeDefinitionType DataType
        {
            get
            {
                return _DataType;
            }

            set
            {
                if (Set(ref _DataType, value))
                {
                    // Switching to alphanumeric while the length is still 0 sets the length
                    // through the property, which runs its own modification check. For example, a
                    // definition switched from Integer with length 0 ends up with length 200.
                    if (_DataType == AttributeDefinitionType.AlphaNumeric && _Length == 0)
                    {
                        Length = DefaultLength;
                    }

                    CheckForModifications();
                }
            }
        }

        public bool QueryEfficient
        {
            get
            {
                return _QueryEfficient;
            }

            set
            {
                if (Set(ref _QueryEfficient, value))
                {
                    CheckForModifications();
                }
            }
        }

        public Guid Catalog
        {
            get
            {
                return _Catalog;
            }

            set
            {
                if (Set(ref _Catalog, value))
                {
                    CheckForModifications();
                }
            }
        }

        public ushort Length
        {
            get
            {
                return _Length;
            }

            set
            {
                if (Set(ref _Length, value))
                {
                    CheckForModifications();
                }
            }
        }

        public DataChange SyncState
        {
            get { return _SyncState; }
            set
            {
                // StateChanged fires only when the state really changes. Repeated checks that
                // reach the same result stay silent.
                if (Set(ref _SyncState, value))
                {
                    RaiseStateChanged();
                }
            }
        }

        /// <summary>
        /// Per-property change state for bindings. While the attribute as a whole is not Modified,
        /// every name returns that overall state, such as Added, Deleted or None. Names without a
        /// case, including QueryEfficient, return None.
        /// </summary>
        public DataChange this[string propertyName]
        {
            get
            {
                if (SyncState != DataChange.Modified)
                {
                    return SyncState;
                }

                var result = false;

                switch (propertyName)
                {
                    case "Description":
                        result = _Description != Model.Description;
                        break;

                    case "EntityType":
                        result = _EntityType != _InitialEntityType;
                        break;

                    case "DataType":
                        // A model that is not a plain attribute definition is compared as a
                        // catalog definition. Any data type other than Catalog then counts as
                        // modified.
                        if (Model is AttributeDefinition unitAttribute)
                        {
                            var dataType = ToAttributeDefinitionType(unitAttribute.Type);
                            result = _DataType != dataType;
                        }
                        else
                        {
                            result = _DataType != AttributeDefinitionType.Catalog;
                        }

                        break;

                    case "Length":
                        // Length only counts while the current type is alphanumeric. For example,
                        // a model length of 50 against an edited 80 gives Modified, but the same
                        // numbers under Integer give None.
                        if (Model is AttributeDefinition attribute && (DataType == AttributeDefinitionType.AlphaNumeric))
                        {
                            result = _Length != attribute.Length;
                        }

                        break;

                    case "Catalog":
                        if (Model is CatalogAttributeDefinition catalogAttribute && (DataType == AttributeDefinitionType.Catalog))
                        {
                            result = Catalog != catalogAttribute.Catalog;
                        }

                        break;
                }

                return result ? DataChange.Modified : DataChange.None;
            }
        }

        public ushort Key { get; }

        #endregion

        #region events

        public event EventHandler<EventArgs> StateChanged;

        #endregion

        #region private events

        private void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Catalog has no AttributeType counterpart, so it falls through to the exception.
        /// GetDefinition routes Catalog to its own branch before calling this.
        /// </summary>
        private static AttributeType ToAttributeType(AttributeDefinitionType type)
        {
            switch (type)
            {
                case AttributeDefinitionType.Integer:
                    return AttributeType.Integer;
                case AttributeDefinitionType.Float:
                    return AttributeType.Float;
                case AttributeDefinitionType.Date:
                    return AttributeType.Date;
                case AttributeDefinitionType.AlphaNumeric:
                    return AttributeType.AlphaNumeric;
            }

            throw new ArgumentException("Can't convert the AttributeDefinitionType 'Catalog' to an AttributeType value.");
        }

        private static AttributeDefinitionType ToAttributeDefinitionType(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.Date:
                    return AttributeDefinitionType.Date;
                case AttributeType.Float:
                    return AttributeDefinitionType.Float;
                case AttributeType.Integer:
                    return AttributeDefinitionType.Integer;
                // Every AttributeType not listed here, alphanumeric included, maps to
                // AlphaNumeric.
                default:
                    return AttributeDefinitionType.AlphaNumeric;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a fresh definition from the edited values. EntityType, Synchronize and
        /// ReferencedCatalogs are not part of the result. LengthSpecified is true only for
        /// alphanumeric types.
        /// </summary>
        public AbstractAttributeDefinition GetDefinition()
        {
            if (DataType == AttributeDefinitionType.Catalog)
            {
                return new CatalogAttributeDefinition
                {
                    Catalog = Catalog,
                    Description = Description,
                    Key = Key,
                    QueryEfficient = QueryEfficient
                };
            }

            return new AttributeDefinition
            {
                Key = Key,
                Description = Description,
                Length = Length,
                LengthSpecified = DataType == AttributeDefinitionType.AlphaNumeric,
                QueryEfficient = QueryEfficient,
                Type = ToAttributeType(DataType)
            };
        }

        /// <summary>
        /// Assigns through the setters, so each value is compared against Model and not against the
        /// argument. Loading a definition that differs from Model therefore marks the attribute as
        /// Modified unless the state is Added or Deleted. For a catalog definition, the Catalog
        /// value is set before the type switch, and Length keeps its previous value.
        /// </summary>
        public void Initialize([NotNull] AbstractAttributeDefinition attribute)
        {
            Description = attribute.Description;
            QueryEfficient = attribute.QueryEfficient;

            if (attribute is AttributeDefinition unitAttribute)
            {
                DataType = ToAttributeDefinitionType(unitAttribute.Type);
                Length = unitAttribute.Length;
            }

            if (attribute is CatalogAttributeDefinition catalogDefinition)
            {
                Catalog = catalogDefinition.Catalog;
                DataType = AttributeDefinitionType.Catalog;
            }
        }

        private void Initialize()
        {
            Initialize(Model);
        }

        private void CheckForModifications()
        {
            // Added and Deleted are sticky: edits to a new or removed attribute never turn it into
            // Modified or None.
            if (SyncState == DataChange.Deleted || SyncState == DataChange.Added)
            {
                return;
            }

            var isModified = false;

            isModified |= _EntityType != _InitialEntityType;
            isModified |= _Description != Model.Description;
            isModified |= _QueryEfficient != Model.QueryEfficient;

            if (Model is AttributeDefinition unitAttribute)
            {
                var dataType = ToAttributeDefinitionType(unitAttribute.Type);
                isModified |= _DataType != dataType;
                // A length difference only matters while the edited type is alphanumeric, which
                // mirrors the rule in the indexer.
                isModified |= _DataType == AttributeDefinitionType.AlphaNumeric && _Length != unitAttribute.Length;
            }

            if (Model is CatalogAttributeDefinition catalogAttribute)
            {
                isModified |= _DataType != AttributeDefinitionType.Catalog;
                isModified |= _DataType == AttributeDefinitionType.Catalog && _Catalog != catalogAttribute.Catalog;
            }

            // Assigning through the property lets an unchanged result pass without raising
            // StateChanged.
            SyncState = isModified ? DataChange.Modified : DataChange.None;
        }

        #endregion
    }
}
