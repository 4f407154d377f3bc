/*
 * Wraps a private List of patch-work properties behind a small set of list operations. Its
 * attribute tells the property grid to edit it through the list property view model.
 */
using System.Collections;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
    [EditorProperty(PresenterType = typeof(AdditionalAuditPatchWorkPropertyListPropertyViewModel))]
    public class AdditionalAuditPatchWorkPropertyList : IEnumerable<AdditionalAuditPatchWorkProperty> {
        public AdditionalAuditPatchWorkPropertyList() {
        }

        /// <summary>
        /// Copies the given items into the inner list; null gives an empty list.
        /// </summary>
        public AdditionalAuditPatchWorkPropertyList(IEnumerable<AdditionalAuditPatchWorkProperty> properties) {
            if (properties != null) {
                this._List.AddRange(properties);
            }
        }

        public int Count => this._List.Count;

        public void Add(AdditionalAuditPatchWorkProperty property) {
            this._List.Add(property);
        }

        public void Insert(int index, AdditionalAuditPatchWorkProperty property) {
            this._List.Insert(index, property);
        }

        /// <summary>
        /// Matches by reference, since the item class does not override Equals. Only the first
        /// occurrence is removed, and a missing item is ignored.
        /// </summary>
        public void Remove(AdditionalAuditPatchWorkProperty property) {
            this._List.Remove(property);
        }

        /// <summary>
        /// Index rules are those of List&lt;T&gt;: an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveAt(int index) {
            this._List.RemoveAt(index);
        }

        public int IndexOf(AdditionalAuditPatchWorkProperty property) {
            return this._List.IndexOf(property);
        }

        public void Clear() {
            this._List.Clear();
        }

        public IEnumerator<AdditionalAuditPatchWorkProperty> GetEnumerator() {
            return this._List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this._List.GetEnumerator();
        }

        private readonly List<AdditionalAuditPatchWorkProperty> _List = new List<AdditionalAuditPatchWorkProperty>();
    }
}
