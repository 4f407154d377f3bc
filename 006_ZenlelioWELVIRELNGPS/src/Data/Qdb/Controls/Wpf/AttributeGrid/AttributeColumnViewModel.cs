/*
 * Describes one attribute column for the grid's view model. The header, name and description come
 * from the attribute definition. The value filter is made lazily by a factory keyed on the
 * attribute key. GetDataType and GetDataColumn translate the attribute into a typed System.Data
 * column.
 */
using System;
using System.Data;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeColumnViewModel : DataGridColumnViewModel
    {
        private IValueFilterViewModel _Filter;
        private ICommand _Command;
        private Func<object, ICommand> _CommandExtractor;

        /// <summary>
        /// The header falls back to the attribute description. Name is the key as text, and
        /// Description prefixes the key with K, so key 1001 described as Part gives Name "1001" and
        /// Description "K1001 Part".
        /// </summary>
        public AttributeColumnViewModel(AbstractAttributeDefinition attributeDefinition, string path = ".", bool isReadOnly = false, string groupName = null, Func<object, IAttributeValueProviderViewModel> extractor = null, Func<ushort, IValueFilterViewModel> valueFilterFactory = null, string header = null)
            : base(header ?? attributeDefinition.Description, isReadOnly, groupName)
        {
            this.ValueFilterFactory = valueFilterFactory;
            this.AttributeDefinition = attributeDefinition;
            this.Path = path;
            this.Extractor = extractor;
            Name = attributeDefinition.Key.ToString();
            Description = $"K{attributeDefinition.Key} {attributeDefinition.Description}";
        }

        public ICommand Command
        {
            get => this._Command;
            set => this.Set(ref this._Command, value);
        }

        public Func<object, ICommand> CommandExtractor
        {
            get => this._CommandExtractor;
            set => this.Set(ref this._CommandExtractor, value);
        }

        /// <summary>
        /// Created from the factory on first read and then reused until RefreshFilter or the setter
        /// replaces it; with no factory it stays null unless set directly.
        /// </summary>
        public IValueFilterViewModel Filter
        {
            get
            {
                if (this._Filter == null && this.ValueFilterFactory != null)
                {
                    this._Filter = this.ValueFilterFactory(this.AttributeDefinition.Key);
                }
                return this._Filter;
            }
            set => this.Set(ref this._Filter, value);
        }

        public Func<ushort, IValueFilterViewModel> ValueFilterFactory { get; set; }

        public AbstractAttributeDefinition AttributeDefinition { get; set; }

        public string Path { get; }

        public Func<object, IAttributeValueProviderViewModel> Extractor { get; }

        /// <summary>
        /// Builds a fresh filter through the setter, which discards the old filter and any state it
        /// held; with no factory, the current filter is kept.
        /// </summary>
        public void RefreshFilter()
        {
            if (this.ValueFilterFactory != null)
            {
                this.Filter = this.ValueFilterFactory(this.AttributeDefinition.Key);
            }
        }

        /// <summary>
        /// Only the concrete AttributeDefinition carries a type. Other definitions and unknown
        /// types map to string; for example, Float gives double and DateTime gives DateTime.
        /// </summary>
        public Type GetDataType()
        {
            if (this.AttributeDefinition is AttributeDefinition att)
            {
                switch (att.Type)
                {
                    case AttributeType.AlphaNumeric:
                        return typeof(string);
                    case AttributeType.Integer:
                        return typeof(int);
                    case AttributeType.Float:
                        return typeof(double);
                    case AttributeType.DateTime:
                        return typeof(DateTime);
                    default:
                        return typeof(string);
                }
            }
            return typeof(string);
        }

        /// <summary>
        /// The column name uses the same "K{key} {description}" form as Description, so two
        /// attributes with the same key and description would produce duplicate names, which a
        /// DataTable rejects.
        /// </summary>
        public DataColumn GetDataColumn()
        {
            return new DataColumn($"K{AttributeDefinition.Key} {AttributeDefinition.Description}", this.GetDataType());
        }
    }

}
