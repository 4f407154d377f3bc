using JetBrains.Annotations;
using System;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Represents an equatable entry of a catalog
    /// </summary>
    public class EquatableCatalogEntryViewModel : ViewModelBase<CatalogEntry>, IEquatable<EquatableCatalogEntryViewModel>, IEquatable<string>, IEquatable<short>
    {
        private readonly Configuration _Configuration;

        /// <inheritdoc />
        public EquatableCatalogEntryViewModel([NotNull] CatalogEntry model, Configuration configuration) : base(model)
        {
            _Configuration = configuration;
            if (model == null)
            {
                // The base constructor has already received the model before this check runs.
                throw new ArgumentNullException(nameof(model));
            }
        }

        /// <summary>
        /// key of the inner catalog entry
        /// </summary>
        public short Key
        {
            get { return Model.Key; }
        }

        /// <summary>
        /// Returns the catalogue attribute value of a key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value</returns>
        public string this[ushort key]
        {
            get { return Model.GetAttributeValue(key); }
        }

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            EquatableCatalogEntryViewModel otherCatalogEntry = other as EquatableCatalogEntryViewModel;
            if (otherCatalogEntry != null)
            {
                return Model.Key == otherCatalogEntry.Model.Key;
            }

            if (other is string otherName)
            {
                // Strings are compared with the entry's display text, not its key.
                return Model.ToString() == otherName;
            }

            // A boxed short compares by key; any other type or null gives false.
            short? otherInt16 = other as short?;
            return Model.Key == otherInt16;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash is derived from the key, matching Equals for entries of this type.
            return Model.Key.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Model.ToString();
        }

        /// <inheritdoc />
        public bool Equals(EquatableCatalogEntryViewModel other)
        {
            // A null other gives false because the key is compared with a null short.
            return Model.Key == other?.Model.Key;
        }

        /// <inheritdoc />
        public bool Equals(short other)
        {
            return Model.Key == other;
        }

        /// <inheritdoc />
        public bool Equals(string other)
        {
            return Model.ToString() == other;
        }
    }
}
