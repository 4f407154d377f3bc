/*
 * Sorts measurement views by a value attribute, chosen by Key, of the measured values that belong
 * to the inspection plan entities bound to the current data source. Update fetches those entities
 * from the data binding service. CalcValue takes the attribute from the first value found across
 * them, in entity order. Key and SortOrder are persisted; the entity list is runtime state only,
 * but it takes part in Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement
{
    public class MeasurementValueAttributeComparer : MeasurementComparer
    {
        private readonly IDataBindingService _DataBindingService;
        /// <summary>
        /// Starts empty, so before Update runs, CalcValue finds no values and returns the default
        /// of FirstOrDefault.
        /// </summary>
        private IReadOnlyList<IInspectionPlanEntity> _Entities;

        public MeasurementValueAttributeComparer(IDataBindingService dataBindingService)
        {
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _Entities = new List<IInspectionPlanEntity>();
        }

        public int Key { get; set; }

        public override string GetName(IInspectionPlanLookupService inspectionPlanLookupService)
        {
            string mid;

            // Unlike the measurement attribute comparer, the configuration name is used here only
            // for keys it defines as value attributes.
            if (inspectionPlanLookupService?.Configuration != null && DataService.Rest.ConfigurationExtensions.IsValueKey(inspectionPlanLookupService.Configuration, (ushort)Key))
                mid = inspectionPlanLookupService.Configuration.GetName((ushort)Key);
            else
                mid = Key.ToString();

            return ResourceHelper.Format<MeasurementComparer>("MeasurementValueAttributeComparer", mid);
        }

        protected override object CalcValue(IMeasurementView view)
        {
            if (view == null)
                return null;

            // Walks the entities in the order Update returned them and flattens each one's values
            // in the view. It skips null values and returns the Key attribute of the first
            // remaining value. A view with no value for any bound entity yields the default of
            // FirstOrDefault.
            return _Entities.SelectMany(entity => view[entity.Uuid]).FilterNull().Select(value => value.GetValue((ushort)Key)).FirstOrDefault();
        }

        public override void Update(IDataBindingSource dataBindingSource)
        {
            // The returned list replaces the previous one entirely; the false argument is passed
            // through unchanged.
            _Entities = _DataBindingService.GetEntities(dataBindingSource, false);
        }

        public override bool Equals(object obj)
        {
            MeasurementValueAttributeComparer other = obj as MeasurementValueAttributeComparer;

            // Entity lists must match element by element and in order, so the same entities in a
            // different order make two comparers unequal.
            return other != null && base.Equals(obj) && Key == other.Key && _Entities.SequenceEqual(other._Entities);
        }
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteIntegerElement("Key", Key);
        }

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
