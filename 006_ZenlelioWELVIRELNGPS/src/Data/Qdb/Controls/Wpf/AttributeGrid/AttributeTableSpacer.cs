/*
 * A filler row in the attribute table that carries only an entity type. Every member of the
 * provider interface gives a fixed answer: no attribute item, null for every key, an
 * AddedOrChanged sync state, read-only, not selectable, and a match for every filter, so the
 * spacer always survives filtering.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeTableSpacer : ViewModelBase, IAttributeValueProviderViewModel
    {
        public AttributeTableSpacer(Entity entity)
        {
            Type = entity;
        }

        public IAttributeItem AttributeItem
        {
            get { return null; }
        }

        public DataChange this[string propertyName]
        {
            get { return DataChange.AddedOrChanged; }
        }

        protected virtual void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<AttributeValueChangedEventArgs> ValueChanged;
        public DataChange SyncState
        {
            get { return DataChange.AddedOrChanged; }
        }

        public AttributeValueViewModel this[ushort key]
        {
            get { return null; }
        }

        public Entity Type { get; }
        /// <summary>
        /// Has no setter and is never assigned, so it is always null.
        /// </summary>
        public string Name { get; }

        public bool IsReadOnly => true;

        /// <summary>
        /// Always true, so a text filter never removes the spacer.
        /// </summary>
        public bool Contains(string filter, CultureInfo culture, bool checkName = true)
        {
            return true;
        }

        public bool Matches(Regex regex, bool checkName = true)
        {
            return true;
        }

        public bool IsSelectable => false;
    }
}
