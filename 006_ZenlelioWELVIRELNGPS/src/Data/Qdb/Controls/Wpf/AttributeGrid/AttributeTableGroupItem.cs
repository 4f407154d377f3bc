/*
 * A header row that stands for a group of rows in the attribute table. It implements the attribute
 * value provider interface with fixed answers: no attribute item, null for every key, an
 * AddedOrChanged sync state, read-only, not selectable, and a match for every filter. It keeps two
 * lists, Children and DirectChildren, which callers fill. Its label is singular or plural
 * depending on how many non-group children it has. Expanded raises a property change through the
 * MvvmLight Set helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeTableGroupItem : ViewModelBase, IAttributeValueProviderViewModel
    {
        #region Events

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<AttributeValueChangedEventArgs> ValueChanged;

        #endregion

        /// <summary>
        /// Groups start expanded.
        /// </summary>
        private bool _Expanded = true;

        #region Constructors

        /// <summary>
        /// Both child lists start empty; this class never adds to them.
        /// </summary>
        public AttributeTableGroupItem(object source, Entity entity, string name, int level)
        {
            Source = source;
            Name = name;
            Level = level;
            Type = entity;

            Children = new List<IAttributeValueProviderViewModel>();
            DirectChildren = new List<IAttributeValueProviderViewModel>();
        }

        #endregion

        #region Members

        public IAttributeItem AttributeItem
        {
            get { return null; }
        }

        public DataChange SyncState
        {
            get { return DataChange.AddedOrChanged; }
        }

        public AttributeValueViewModel this[ushort key]
        {
            get { return null; }
        }

        public Entity Type { get; }
        public bool IsReadOnly => true;

        public DataChange this[string propertyName]
        {
            get { return DataChange.AddedOrChanged; }
        }

        public List<IAttributeValueProviderViewModel> Children { get; }
        public List<IAttributeValueProviderViewModel> DirectChildren { get; }
        /// <summary>
        /// Nested group headers are not counted, so three rows plus one subgroup give an ItemsCount
        /// of 3.
        /// </summary>
        public int ItemsCount => Children.Count(c => !(c is AttributeTableGroupItem));

        public object Source { get; }
        public string Name { get; }
        public int Level { get; }
        /// <summary>
        /// The plural form is requested unless there is exactly one item, so a group with zero
        /// items also gets the plural label.
        /// </summary>
        public string Label => EntityHelper.GetLabel(Type, ItemsCount != 1);

        public bool Expanded
        {
            get { return _Expanded; }
            set { Set(ref _Expanded, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always true, so filtering never hides a group header.
        /// </summary>
        public bool Contains(string filter, CultureInfo culture, bool checkName = true)
        {
            return true;
        }

        /// <summary>
        /// Always true for every regex, so the header stays visible whatever the search.
        /// </summary>
        public bool Matches(Regex regex, bool checkName = true)
        {
            return true;
        }
        /// <summary>
        /// Returns null rather than a subscription object.
        /// </summary>
        public IDisposable Subscribe(IObserver<object> observer)
        {
            return null;
        }

        /// <summary>
        /// Raises Initialized. Nothing in this class raises ValueChanged.
        /// </summary>
        protected virtual void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }
        
        public bool IsSelectable => false;

        #endregion
    }
}
