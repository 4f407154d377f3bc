/*
 * Sorts measurement views by one measurement attribute, chosen by the numeric Key, which starts as
 * the measurement time. Update remembers the part bound to the current data source when there is
 * exactly one. CalcValue then reads the attribute from that part, or falls back to the part of the
 * view's last measurement. Key and the inherited SortOrder are persisted through Serialize and
 * Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;
using WellKnownKeys = Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownKeys;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement
{
    public class MeasurementAttributeComparer : MeasurementComparer
    {
        /// <summary>
        /// Used only in Update, to turn the single bound part path into an inspection plan entity.
        /// </summary>
        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

        /// <summary>
        /// Uuid of the single bound part, set by Update. It is null when the binding has no part or
        /// several parts, or when the part cannot be resolved. It takes part in Equals, so two
        /// comparers with the same Key but different bound parts are not equal.
        /// </summary>
        private Guid? _PartUuid;

        public MeasurementAttributeComparer(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            _InspectionPlanLookupService = inspectionPlanLookupService;
            Key = WellKnownKeys.Measurement.Time;
        }

        public int Key { get; set; }

        public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            string mid;

            // The configuration's attribute name is used only when the key is defined there as a
            // measurement attribute. Otherwise the raw number, e.g. "4", fills the localized
            // label.
            if (inspectionPlanLookupService?.Configuration != null && DataService.Rest.ConfigurationExtensions.IsMeasurementKey(inspectionPlanLookupService.Configuration, (ushort)Key))
                mid = inspectionPlanLookupService.Configuration.GetName((ushort)Key);
            else
                mid = Key.ToString();

            return ResourceHelper.Format<MeasurementComparer>("MeasurementAttributeComparer", mid);
        }

        public override void Update(IDataBindingSource dataBindingSource)
        {
            // Cleared first so a part from an earlier binding never survives a change of source or
            // a null source.
            _PartUuid = null;

            if (dataBindingSource != null)
            {
                IList<PathInformation> partPaths = dataBindingSource.GetPartPathsFromDataBinding();

                // With zero or several parts there is no preferred part, so CalcValue falls back
                // to each view's last measurement.
                if (partPaths.Count == 1)
                {
                    IInspectionPlanEntity partEntity = _InspectionPlanLookupService.GetEntity(partPaths[0]);

                    if (partEntity != null)
                        _PartUuid = partEntity.Uuid;
                }
            }
        }

        protected override object CalcValue(IMeasurementView view)
        {
            if (view == null)
                return null;

            object value = null;
            Guid? mostRecentPartUuid = _PartUuid;

            // Traced: if bound part P has a measurement in the view, P's attribute is read. If P
            // is absent or nothing is bound, the last measurement's part is used. With no bound
            // part and an empty view, nothing is read and the value stays null.
            if (mostRecentPartUuid == null || !view.Measurements.Select(m => m.PartUUID).Contains(mostRecentPartUuid.Value))
            {
                GroupedMeasurement lastMeasurement = view.Measurements.LastOrDefault();

                if (lastMeasurement != null)
                    mostRecentPartUuid = lastMeasurement.PartUUID;
            }

            if (mostRecentPartUuid != null)
            {
                value = view.GetMeasurementAttribute((ushort)Key, mostRecentPartUuid.Value);
                // A catalog entry with key 0 counts as no value, so such views sort together with
                // the views that have no value.
                if (value is CatalogEntry catalogEntry && catalogEntry.Key == 0)
                    value = null;
            }

            return value;
        }

        public override bool Equals(object obj)
        {
            MeasurementAttributeComparer other = obj as MeasurementAttributeComparer;

            if (other == null)
                return false;

            return base.Equals(obj) && Key == other.Key && Equals(_PartUuid, other._PartUuid);
        }

        /// <summary>
        /// Only Key is hashed. Equals compares Key and more, so equal comparers still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteIntegerElement("Key", Key);
        }

        /// <summary>
        /// Called once per child node; true means the node was consumed. The base handles SortOrder
        /// first, then this method handles Key.
        /// </summary>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
                return true;

            if (node.Name == "Key")
            {
                Key = node.ReadIntegerElement();
                return true;
            }

            return false;
        }
    }
}
